/*
 * When the player enters this trigger, it either brakes and stops the traffic or reinitializes it,
 * depending on _action. After reinitializing, a positive _distanceToStartSpawning moves each
 * traffic vehicle forward along the spline by that distance.
 */
using UnityEngine;

public class ToggleTrafficSpawning : MonoBehaviour {
    public enum Action {
        STOP_AND_BRAKE_TRAFFIC,
        CONTINUE_SPAWNING_TRAFFIC
    };

    public Action _action;
    public float _distanceToStartSpawning;

    private void OnTriggerEnter(Collider col)
    {
        if (col.transform.root.CompareTag("Player")) {
            TrafficManager trafficManager = TrackGenerator.Instance._trafficManager;
            if (trafficManager != null) {
                if (_action == Action.STOP_AND_BRAKE_TRAFFIC) {
                    trafficManager.BrakeAndStopTraffic();
                }
                else {
                    trafficManager.InitializeTraffic(false, false);
                    if (_distanceToStartSpawning > 0 && TrackGenerator.Instance != null && TrackGenerator.Instance.Spline != null) {
                        // Converts the distance to spline time; e.g. 200 units on a 4000-unit
                        // spline adds 0.05 to each car's CurrentTime.
                        float offset = _distanceToStartSpawning / TrackGenerator.Instance.Spline.SplineLength;
                        foreach (AiTrafficVehicle vehicle in trafficManager.AiTrafficVehicles) {
                            vehicle.CurrentTime += offset;
                        }
                    }
                }
            }
        }
    }
}
