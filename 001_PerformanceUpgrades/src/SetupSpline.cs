/*
 * Finds the TrafficManager on the root object. InitializeTraffic looks again if needed, hands it
 * the player's driver and starts traffic; without a manager it does nothing.
 */
using UnityEngine;

public class SetupSpline : MonoBehaviour
{
	
	TrafficManager _trafficManager;
	
	// Use this for initialization
	void Start()
	{
		_trafficManager = transform.root.GetComponent<TrafficManager>();
	}
	
	// Update is called once per frame
	void Update()
	{
	}
	
	void OnTriggerEnter(Collider col)
	{
	}

	private void InitializeTraffic(AiDriver aiDriver)
	{
			if (_trafficManager == null)
			{
				_trafficManager = transform.root.GetComponent<TrafficManager>();
			}
			if (_trafficManager == null)
			{
				return;
			}
			
			_trafficManager._playerAiDriver = aiDriver;
			_trafficManager.InitializeTraffic(false, false);
	}
}
