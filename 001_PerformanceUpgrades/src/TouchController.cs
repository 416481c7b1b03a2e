/*
 * Each frame Update looks only at the first touch and turns its phases into edge events. TouchDown
 * and the side's TouchDown event fire once when tracking starts, and the side's Hold event fires
 * every frame the touch continues. TouchUp fires once when the touch ends or all touches lift.
 * _currentlyTouching keeps these edges from repeating.
 */
using UnityEngine;

/// <summary>
/// The race scene's touch input: reports a touch going down (where, and on which half of the
/// screen), being held on a half each frame, and coming up.
/// </summary>
public class TouchController : MonoBehaviour
{
    public static TouchController Instance { get; private set; }

    public event EB.Action<Vector2> TouchDown;
    public event EB.Action TouchUp;
    public event EB.Action TouchDownLeftSide;
    public event EB.Action TouchDownRightSide;
    public event EB.Action HoldDownLeftSide;
    public event EB.Action HoldDownRightSide;

    private bool _currentlyTouching;
    private Vector2 _currentTouchPosition;

    public bool CurrentlyTouching
    {
        get { return _currentlyTouching; }
    }

    public Vector2 CurrentTouchPosition
    {
        get { return _currentTouchPosition; }
    }

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void Update()
    {
        // Fingers that vanish without an Ended phase being seen still produce one TouchUp.
        if (Input.touchCount == 0)
        {
            if (_currentlyTouching)
            {
                _currentlyTouching = false;
                if (TouchUp != null)
                {
                    TouchUp();
                }
            }
            return;
        }

        Touch touch = Input.GetTouch(0);
        _currentTouchPosition = touch.position;
        // The side is taken every frame, so a finger sliding across the middle switches which Hold
        // event fires.
        bool leftSide = touch.position.x < Screen.width * 0.5f;

        // Returning here means no hold event fires on the ending frame.
        if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
        {
            if (_currentlyTouching)
            {
                _currentlyTouching = false;
                if (TouchUp != null)
                {
                    TouchUp();
                }
            }
            return;
        }

        // A touch counts as down on the first frame it is seen in any phase but Ended or Canceled,
        // not only on Began.
        if (!_currentlyTouching)
        {
            _currentlyTouching = true;
            if (TouchDown != null)
            {
                TouchDown(touch.position);
            }
            EB.Action side = leftSide ? TouchDownLeftSide : TouchDownRightSide;
            if (side != null)
            {
                side();
            }
        }

        EB.Action hold = leftSide ? HoldDownLeftSide : HoldDownRightSide;
        if (hold != null)
        {
            hold();
        }
    }
}
