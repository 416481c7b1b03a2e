/*
 * Rotates the transform's localRotation from one orientation to another after a delay, using the
 * same Stopped, WaitingToMove, Moving state machine as the other Lerp components. The orientations
 * are stored as quaternions and blended with Quaternion.Lerp. startPoint and endPoint set and read
 * them as Euler angles.
 */
using UnityEngine;

public class LerpRotationAnimation : MonoBehaviour
{
    public enum State
    {
        Stopped,
        WaitingToMove,
        Moving
    }

    
    public float timeToBeginAnimation = 0.0f;

    public float animationDuration;

    Quaternion startPointQuat = new Quaternion();
    Quaternion endPointQuat = new Quaternion();

    /// <summary>
    /// The getter converts back from the stored quaternion, so it can return different but
    /// equivalent angles from those set; for example, -90 may read back as 270.
    /// </summary>
    public Vector3 startPoint
    {
        get { return startPointQuat.eulerAngles; }
        set { startPointQuat = new Quaternion(); startPointQuat.eulerAngles = value; }
    }
    public Vector3 endPoint
    {
        get { return endPointQuat.eulerAngles; }
        set { endPointQuat = new Quaternion(); endPointQuat.eulerAngles = value; }
    }

    private float progress = 0.0f;
    private State state = State.Stopped;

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

    /// <summary>
    /// While waiting, this also counts delay seconds, because both states share progress.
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
                    Quaternion newPoint;
                    if (progress >= animationDuration)
                    {
                        state = State.Stopped;
                        progress = 0.0f;
                        // The last frame applies the exact end orientation rather than an
                        // interpolated one, and animationComplete fires only after that.
                        newPoint = endPointQuat;
                        transform.localRotation = newPoint;
                        
                        // Do animation complete event
                        if(animationComplete != null)
                            animationComplete();
                    }
                    else
                    {
                        // Quaternion.Lerp blends the components and normalises the result, so
                        // every frame gets a valid rotation.
                        newPoint = Quaternion.Lerp(startPointQuat, endPointQuat, progress / animationDuration);
                        transform.localRotation = newPoint;
                    }
                }
                break;
        }
    }
}
