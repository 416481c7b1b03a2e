/*
 * Rim part prefab adding a blur object and a GameObject array.
 */
using UnityEngine;

public class RimCarVuPartPrefab : CarVuPartPrefab 
{
	public GameObject _blurGameObject;
	public GameObject[] _vuRimMaterialList;
}
