/*
 * Holds a road's per-surface values: U and V scales for the road, median, and left and right
 * sidewalk and terrain; UV offsets for the side surfaces; and a render material and a physic
 * material for every surface except the median.
 */
using UnityEngine;

/// <summary>
/// Authoring data: a road's texture scaling and offsets, materials and physic materials, saved
/// from and loaded into a RoadBuilder.
/// </summary>
public class RoadArtSettings : MonoBehaviour
{
    /// <summary>
    /// Every surface defaults to a V scale of 5 against a U scale of magnitude 1.
    /// </summary>
    public float RoadTextureScalingU = 1.0f;
    public float RoadTextureScalingV = 5.0f;
    public float MedianTextureScalingU = 1.0f;
    public float MedianTextureScalingV = 5.0f;
    /// <summary>
    /// By default the left side's U scales are -1 and the right side's are 1, so the two sides
    /// differ in the sign of U.
    /// </summary>
    public float SidewalkTextureScalingULeft = -1.0f;
    public float SidewalkTextureScalingVLeft = 5.0f;
    public float SidewalkTextureUVOffsetLeft = 0.999f;
    public float SidewalkTextureScalingURight = 1.0f;
    public float SidewalkTextureScalingVRight = 5.0f;
    public float SidewalkTextureUVOffsetRight = 0.999f;
    public float TerrainTextureScalingULeft = -1.0f;
    public float TerrainTextureScalingVLeft = 5.0f;
    public float TerrainTextureUVOffsetLeft = 0.001f;
    public float TerrainTextureScalingURight = 1.0f;
    public float TerrainTextureScalingVRight = 5.0f;
    public float TerrainTextureUVOffsetRight = 0.001f;
    public Material _roadMaterial;
    public Material _sidewalkMaterialLeft;
    public Material _sidewalkMaterialRight;
    public Material _terrainMaterialLeft;
    public Material _terrainMaterialRight;
    public PhysicMaterial _roadPhysicMaterial;
    public PhysicMaterial _sidewalkPhysicMaterialLeft;
    public PhysicMaterial _sidewalkPhysicMaterialRight;
    public PhysicMaterial _terrainPhysicMaterialLeft;
    public PhysicMaterial _terrainPhysicMaterialRight;
}
