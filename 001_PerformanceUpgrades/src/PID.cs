using UnityEngine;

/// <summary>
/// Proportional-derivative controller: turns an error (e.g. the steering angle to the spline) into
/// a correction. Kp and Kd are set by its owner unless the tuning panel is shown.
/// </summary>
public class PID : MonoBehaviour
{
    public string pidName;
    public float Kp;
    public float Kd;

    /// <summary>
    /// While the debug tuning panel is shown its gains are kept instead of the owner's.
    /// </summary>
    public bool ShowSliderPanel;

    private float _previousError;

    public float GetOutput(float error, float deltaTime)
    {
        float derivative = deltaTime > 0f ? (error - _previousError) / deltaTime : 0f;
        _previousError = error;
        return Kp * error + Kd * derivative;
    }
}
