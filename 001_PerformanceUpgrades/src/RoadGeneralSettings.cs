/*
 * Holds default road widths, heights and angles plus median, sidewalk, terrain and shared-material
 * toggles as public fields, all hidden from the Unity inspector, with no behaviour of its own.
 */
using UnityEngine;

public class RoadGeneralSettings : MonoBehaviour {

	[HideInInspector]
	public float DefaultRoadWidth = 20;
	[HideInInspector]
	public bool UseMedian;
	[HideInInspector]
	public float DefaultMedianWidth = 5;
	[HideInInspector]
	public float DefaultMedianHeight;
	[HideInInspector]
	public bool UseSidewalks = true;
	[HideInInspector]
	public float DefaultSidewalkWidth = 5;
	[HideInInspector]
	public float DefaultSidewalkHeight;
	[HideInInspector]
	public float DefaultSidewalkAngle;
	[HideInInspector]
	public bool UseTerrain = true;
	[HideInInspector]
	public float DefaultTerrainWidth = 10;
	[HideInInspector]
	public float DefaultTerrainHeight;
	[HideInInspector]
	public float DefaultTerrainAngle;
	[HideInInspector]
	public bool ShareRoadMaterial;
	/// <summary>
	/// SidewalkUStart and SidewalkUEnd start at zero, like every float here without an initializer,
	/// and every bool without one starts false.
	/// </summary>
	[HideInInspector]
	public float SidewalkUStart;
	[HideInInspector]
	public float SidewalkUEnd;
}
