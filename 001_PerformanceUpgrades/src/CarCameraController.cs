/*
 * Makes this object follow the assigned object's world position and rotation each frame, doing
 * nothing while no object is assigned. The object comes from OnPlayerReady or the Inspector.
 */
using UnityEngine;

public class CarCameraController : MonoBehaviour
{
	#region STATE
	public GameObject _locator_camera_drift_left;
	#endregion

	#region METHODS
	void Start()
	{
	}

	void Update()
	{
		if (_locator_camera_drift_left == null)
		{
			return;
		}

		this.transform.position = _locator_camera_drift_left.transform.position;
		this.transform.rotation = _locator_camera_drift_left.transform.rotation;
	}

	void OnPlayerReady(GameObject player)
	{
		_locator_camera_drift_left = player;
	}
	#endregion
}
