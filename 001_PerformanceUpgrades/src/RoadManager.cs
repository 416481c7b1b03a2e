/*
 * Component that runs in the editor as well as in play mode, keeps references to shared road
 * settings and asset sets, and exposes itself through a static Instance.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RoadManager : MonoBehaviour {
	public RoadBuilder SelectedRoad;

	[HideInInspector]
	public RoadGeneralSettings _roadGeneralSettings;
	[HideInInspector]
	public RoadArtSettings _roadArtSettings;
	[HideInInspector]
	public BuildingSet _buildingSet;
	[HideInInspector]
	public PropSet _propSet;
	[HideInInspector]
	public bool Locked;
	public int index;

	private static RoadManager _instance;
    public static RoadManager Instance {
        get {
            return _instance;
        }
    }

    /// <summary>
    /// Every enable overwrites _instance, so with several managers the last one enabled wins.
    /// </summary>
    void OnEnable() {
        _instance = this;
    }
}
