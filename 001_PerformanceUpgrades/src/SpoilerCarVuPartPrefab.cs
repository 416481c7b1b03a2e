/*
 * Spoiler part prefab adding an array of GameObjects for its materials.
 */
using UnityEngine;

public class SpoilerCarVuPartPrefab : CarVuPartPrefab 
{
    public GameObject[] _vuSpoilerMaterialList;
}
