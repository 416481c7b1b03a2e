/*
 * Sets the transform's localScale from startPoint to endPoint, using a Stopped, WaitingToMove,
 * Moving state machine. It raises the same start and complete events as the other Lerp components.
 */
using UnityEngine;

public class LerpScaleAnimation : MonoBehaviour
{
    public enum State
    {
        Stopped,
        WaitingToMove,
        Moving
    }

    public bool turnOffForLowQualityDevices = false;
    
    public float timeToBeginAnimation = 0.0f;

    public float animationDuration;

    public Vector3 startPoint = Vector3.zero;
    public Vector3 endPoint = Vector3.zero;

    private float progress = 0.0f;
    private State state = State.Stopped;
    private bool disabledForPerformance = false;

    public event EB.Action animationComplete;
    public event EB.Action animationStart;

    /// <summary>
    /// Nothing in this class clears this flag, so every run skips both the delay and the
    /// interpolation. The first Update after BeginAnimation fires animationStart, and the next one
    /// sets endPoint and fires animationComplete.
    /// </summary>
    void Awake()
    {
        disabledForPerformance = true;
    }

    /// <summary>
    /// Resets progress, so calling it again restarts from the waiting state. This class has no stop
    /// method.
    /// </summary>
    public void BeginAnimation()
    {
        progress = 0.0f;
        state = State.WaitingToMove;
    }

    public void Update()
    {
        switch (state)
        {
            case State.Stopped:
                return;
            case State.WaitingToMove:
                progress += Time.deltaTime;
                if (progress >= timeToBeginAnimation || disabledForPerformance)
                {
                    // Do animation start event
                    if(animationStart!=null)
                        animationStart();

                    state = State.Moving;
                    progress = 0.0f;
                }
                break;
            case State.Moving:
                progress += Time.deltaTime;

                Vector3 newPoint;
                if (progress >= animationDuration || disabledForPerformance)
                {
                    state = State.Stopped;
                    progress = 0.0f;
                    newPoint = endPoint;
                    transform.localScale = newPoint;
                    
                    // Do animation complete event
                    if(animationComplete != null)
                        animationComplete();
                }
                else
                {
                    newPoint = Vector3.Lerp(startPoint, endPoint, progress / animationDuration);
                    transform.localScale = newPoint;
                }
                break;
        }
    }
}
