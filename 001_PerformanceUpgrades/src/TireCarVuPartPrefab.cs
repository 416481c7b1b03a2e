/*
 * Tire part prefab holding a default material and a blur material.
 */
using UnityEngine;

public class TireCarVuPartPrefab : CarVuPartPrefab
{
    public Material _defaultMaterial;
    public Material _blurMaterial;
}
