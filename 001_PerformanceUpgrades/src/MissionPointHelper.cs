using System.Collections;
using UnityEngine;
using EB.Sparx;

/// <summary>
/// Shows the mission points the player earned on a screen. While the listener is on, the points of
/// the running solo and crew events are counted from the moment it was turned on; PlayMissionPoints
/// shows what was earned since then as "+N" at the position and after the delay set by SetParams,
/// under the screen that set them. The boot object adds it.
/// </summary>
public class MissionPointHelper : MonoBehaviour
{
    private const float ShowSeconds = 2f;

    private static MissionPointHelper _instance;

    private bool _listening;
    private int _countedPoints;
    private Vector3 _position;
    private float _delay;
    private GameObject _parent;

    public static MissionPointHelper Instance
    {
        get { return _instance; }
    }

    private void Awake()
    {
        _instance = this;
    }

    private void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    /// <summary>
    /// Turning the listener on starts counting from the points the player has now; turning it off
    /// drops a pending show.
    /// </summary>
    public void SetMissionPointListener(bool listen)
    {
        StopAllCoroutines();
        _listening = listen;
        if (listen)
        {
            _countedPoints = GetEventPoints();
        }
    }

    public void SetParams(Vector3 position, float delay, GameObject parent)
    {
        _position = position;
        _delay = delay;
        _parent = parent;
    }

    public void PlayMissionPoints()
    {
        if (!_listening || _parent == null)
        {
            return;
        }

        int points = GetEventPoints();
        int earned = points - _countedPoints;
        _countedPoints = points;
        if (earned > 0)
        {
            StartCoroutine(ShowPoints(earned, _parent, _position, _delay));
        }
    }

    private IEnumerator ShowPoints(int earned, GameObject parent, Vector3 position, float delay)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }
        if (parent == null)
        {
            yield break;
        }

        GameObject pointsObject = new GameObject("MissionPoints");
        pointsObject.transform.parent = parent.transform;
        pointsObject.transform.localPosition = position;
        UILabel label = pointsObject.AddComponent<UILabel>();
        label.text = "+" + earned;
        Destroy(pointsObject, ShowSeconds);
    }

    private static int GetEventPoints()
    {
        return GetReportedScore(TagMultiplierEvent.GetActiveEvent(false)) + GetReportedScore(TagMultiplierEvent.GetActiveEvent(true));
    }

    private static int GetReportedScore(TagMultiplierEvent ev)
    {
        return ev != null && ev.Report != null ? ev.Report.Score : 0;
    }
}
