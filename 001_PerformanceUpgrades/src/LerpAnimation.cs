/*
 * Moves the transform's localPosition from startPoint to endPoint after a delay, using a Stopped,
 * WaitingToMove, Moving state machine advanced by Time.deltaTime in Update. BeginAnimation
 * restarts from zero. animationStart fires when the delay ends, and animationComplete fires after
 * the position is set exactly to endPoint.
 */
using UnityEngine;

public class LerpAnimation : MonoBehaviour
{
    public enum State
    {
        Stopped,
        WaitingToMove,
        Moving
    }

    
    public float timeToBeginAnimation = 0.0f;

    public float animationDuration;

    public Vector3 startPoint = Vector3.zero;
    public Vector3 endPoint = Vector3.zero;

    /// <summary>
    /// Counts elapsed seconds within the current state and is reset on each state change.
    /// </summary>
    private float progress = 0.0f;
    private State state = State.Stopped;

    public event EB.Action animationComplete;
    public event EB.Action animationStart;

    public void BeginAnimation()
    {
        progress = 0.0f;
        state = State.WaitingToMove;
    }

    /// <summary>
    /// Leaves the transform where it is, and no event fires.
    /// </summary>
    public void StopAnimation()
    {
        state = State.Stopped;
    }

    public bool IsAnimating()
    {
        return state != State.Stopped;
    }

    /// <summary>
    /// Divides by animationDuration in any state, so during the delay it reports the delay time
    /// over the move duration.
    /// </summary>
    public float GetAnimationProgress()
    {
        return progress / animationDuration;
    }

    public void Update()
    {
        switch (state)
        {
            case State.Stopped:
                return;
            case State.WaitingToMove:
                progress += Time.deltaTime;
                if (progress >= timeToBeginAnimation)
                {
                    // Do animation start event
                    if(animationStart != null)
                        animationStart();

                    state = State.Moving;
                    progress = 0.0f;
                }
                break;
            case State.Moving:
                progress += Time.deltaTime;
                {
                    Vector3 newPoint;
                    if (progress >= animationDuration)
                    {
                        state = State.Stopped;
                        progress = 0.0f;
                        newPoint = endPoint;
                        transform.localPosition = newPoint;
                        
                        // Do animation complete event
                        if(animationComplete != null)
                            animationComplete();
                    }
                    else
                    {
                        // Example: a duration of 2 and a progress of 0.5 give a factor of 0.25, a
                        // quarter of the way from startPoint to endPoint.
                        newPoint = Vector3.Lerp(startPoint, endPoint, progress / animationDuration);
                        transform.localPosition = newPoint;
                    }
                }
                break;
        }
    }
}
