/*
 * Trigger volume that records whether the player's car, or any other collider, has entered it. It
 * draws itself as a red box in the Scene view.
 */
using UnityEngine;

public class AiDriftGateExit : MonoBehaviour {
	
	[HideInInspector]
	public AiSpline _aiSpline;
	public float _splineTime;
	bool _playerHasExited;
	bool _opponentHasExited;
	
	void OnTriggerEnter(Collider other)
	{
		if(other.gameObject == RaceManager.Instance.PlayerCarGameObject)
		{
			if(!_playerHasExited)	
				_playerHasExited = true;
		}
		else
		{
			// Any collider other than the player's car counts as an opponent.
			if(!_opponentHasExited)
				_opponentHasExited = true;
		}
	}
	
	void OnDrawGizmos()
	{
		BoxCollider box = GetComponent<BoxCollider>();
		Gizmos.color = Color.red;
		// The matrix places the box in the object's local space, so it follows the object's
		// position, rotation and scale.
		Gizmos.matrix = this.transform.localToWorldMatrix;
		if(box != null)
			Gizmos.DrawCube (new Vector3(box.center.x, box.center.y, box.center.z), new Vector3(box.size.x,box.size.y,box.size.z));
		else
			Gizmos.DrawCube (Vector3.zero, new Vector3(10,10,1));
		Gizmos.color = Color.white;
	}
}
