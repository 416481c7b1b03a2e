/*
 * Base part prefab that adds a reference to a default GameObject.
 */
using UnityEngine;

public class CarVuPartPrefab : CarVuPrefab 
{
    public GameObject _defaultGameObject;
}
