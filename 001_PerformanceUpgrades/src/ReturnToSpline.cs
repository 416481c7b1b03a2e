using UnityEngine;

/// <summary>
/// Trigger that puts a player or AI car back onto a given spline and lane at this trigger's spline
/// time.
/// </summary>
public class ReturnToSpline : MonoBehaviour
{

	public AiSpline _splineToReturnTo;
	public int _laneToReturnTo;
	
	
	void OnTriggerEnter(Collider col)
	{
		EB.Debug.Log("ENTERING TRIGGER");
		
		if (col.transform.root.CompareTag("Player") || col.transform.root.CompareTag("AI"))
		{
			// The AiDriver is on the car: the collider's object or its nearest parent that has one.
			AiDriver driver = col.GetComponentInParent<AiDriver>();
			driver.InitializeSpline(_splineToReturnTo, _laneToReturnTo);
			driver.CurrentSplineTime = _splineToReturnTo.GetTimeAtPoint(transform.position, _laneToReturnTo);
		}

	}
	
}
