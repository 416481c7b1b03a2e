/*
 * Gate marker that SetTime converts into a time along the track spline; it draws itself as a green
 * box.
 */
using UnityEngine;

public class AiDriftGateStart : MonoBehaviour {
	
	public float splineTime;
	[HideInInspector]
	public AiSpline _aiSpline;
	
	public void OnTriggerEnter(Collider c)
	{
		
	}
	public void SetTime()
	{
		// Falls back to the TrackGenerator's spline when none is assigned; with neither,
		// splineTime keeps its old value.
		if(_aiSpline == null)
			_aiSpline = TrackGenerator.Instance.Spline;
		if(_aiSpline != null)
			splineTime = _aiSpline.GetTimeAtPointWithThreshold(this.transform.position, 7f, false);
	}
	void OnDrawGizmos()
	{
		BoxCollider box = GetComponent<BoxCollider>();
		Gizmos.color = Color.green;
		Gizmos.matrix = this.transform.localToWorldMatrix;
		if(box != null)
			Gizmos.DrawCube (new Vector3(box.center.x, box.center.y, box.center.z), new Vector3(box.size.x,box.size.y,box.size.z));
		else
			Gizmos.DrawCube (Vector3.zero, new Vector3(10,10,1));
		Gizmos.color = Color.white;
	}
}
