/*
 * When the player's root object enters this trigger, it either resets the police car behaviors or
 * applies _behavior to them through the traffic manager, depending on _resetBehaviors. Nothing
 * happens when TrackGenerator has no traffic manager.
 */
using UnityEngine;

public class SetPoliceCarBehavior : MonoBehaviour
{
    public AiTrafficVehicle.PoliceCarBehavior _behavior;
    public bool _resetBehaviors;

    private void OnTriggerEnter(Collider col)
    {
        if (col.transform.root.CompareTag("Player")) {
            TrafficManager trafficManager = TrackGenerator.Instance._trafficManager;
            if (trafficManager != null) {
                if (_resetBehaviors) {
                    trafficManager.ResetPoliceCarBehaviors();
                } else {
                    trafficManager.SetAllPoliceCarBehavior(_behavior);
                }
            }
        }
    }
}
