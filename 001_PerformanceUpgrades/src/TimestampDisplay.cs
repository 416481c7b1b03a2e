using UnityEngine;

/// <summary>
/// Counts down to a server timestamp (seconds, as EB.Time.Now): its label shows the time left,
/// updated every frame.
/// </summary>
public class TimestampDisplay : MonoBehaviour
{
    public int Timestamp;

    UILabel _label;

    /// <summary>
    /// Seconds left until the timestamp, never below zero.
    /// </summary>
    public int TimeRemaining
    {
        get { return Mathf.Max(Timestamp - EB.Time.Now, 0); }
    }

    void Update()
    {
        if (_label == null)
        {
            _label = GetComponentInChildren<UILabel>();
        }
        if (_label != null)
        {
            _label.text = EB.Localizer.FormatTime(TimeRemaining);
        }
    }
}
