using UnityEngine;

/// <summary>
/// Measures frame rate; while a race runs it captures the race's average frames per second.
/// </summary>
public class FPSHUD : MonoBehaviour
{
    private static FPSHUD _instance;

    private bool _capturing;
    private int _raceFrames;
    private float _raceTime;

    public static FPSHUD Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GameObject("FPSHUD").AddComponent<FPSHUD>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Starting a capture forgets the previous race's frames.
    /// </summary>
    public void ToggleCaptureAverageRaceFps(bool capture)
    {
        if (capture)
        {
            _raceFrames = 0;
            _raceTime = 0f;
        }
        else if (_capturing && _raceTime > 0f)
        {
            EB.Debug.Log("Average race FPS: " + (_raceFrames / _raceTime).ToString("0.0"));
        }
        _capturing = capture;
    }

    private void Update()
    {
        if (_capturing)
        {
            _raceFrames++;
            _raceTime += Time.unscaledDeltaTime;
        }
    }
}
