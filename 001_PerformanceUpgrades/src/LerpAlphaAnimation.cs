/*
 * Fades a UIWidget's alpha from startPoint to endPoint after a delay, using a small state machine
 * advanced in Update. BeginAnimation resets progress and enters WaitingToMove. Once
 * timeToBeginAnimation has passed, animationStart fires and Moving interpolates the alpha. When
 * animationDuration has elapsed, alpha is set to endPoint, the state returns to Stopped and
 * animationComplete fires.
 */
using UnityEngine;

public class LerpAlphaAnimation : MonoBehaviour
{
    public enum State
    {
        Stopped,
        WaitingToMove,
        Moving
    }

    
    public float timeToBeginAnimation = 0.0f;

    public float animationDuration;

    public float startPoint = 0.0f;
    public float endPoint = 1.0f;

    /// <summary>
    /// Counts seconds within the current state. It counts the delay during WaitingToMove and is
    /// reset on entering Moving, so GetAnimationProgress gives a fraction of the move only while
    /// moving.
    /// </summary>
    private float progress = 0.0f;
    private State state = State.Stopped;
    private UIWidget widget;

    public event EB.Action animationComplete;
    public event EB.Action animationStart;

    public void BeginAnimation()
    {
        progress = 0.0f;
        state = State.WaitingToMove;
    }

    public void StopAnimation()
    {
        state = State.Stopped;
    }

    public bool IsAnimating()
    {
        return state != State.Stopped;
    }

    public float GetAnimationProgress()
    {
        return progress / animationDuration;
    }

    void Awake()
    {
        // Found once here; Update assumes the widget exists.
        widget = EB.Util.FindComponent<UIWidget>(gameObject);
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
                    float newPoint;
                    // With animationDuration zero, the first Moving frame takes this branch and
                    // alpha jumps straight to endPoint.
                    if (progress >= animationDuration)
                    {
                        state = State.Stopped;
                        progress = 0.0f;
                        newPoint = endPoint;
                        widget.alpha = newPoint;
                        
                        // Do animation complete event
                        if(animationComplete != null)
                            animationComplete();
                    }
                    else
                    {
                        newPoint = Mathf.Lerp(startPoint, endPoint, progress / animationDuration);
                        widget.alpha = newPoint;
                    }
                }
                break;
        }
    }
}
