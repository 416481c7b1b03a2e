/*
 * On start, turns the object to face the way opposite the "Main Camera" camera's yaw (its yaw plus
 * 180 degrees), leaving x and z rotation as they were.
 */
using UnityEngine;

public class RaceTransitionSnapRotation : MonoBehaviour {

    private Camera _cameraToLookAt;

	void Start () 
	{
        _cameraToLookAt = GameObject.Find("Main Camera").GetComponentInChildren<Camera>();
        transform.eulerAngles = new Vector3(transform.eulerAngles.x, _cameraToLookAt.transform.eulerAngles.y + 180, transform.eulerAngles.z);	
	}
}
