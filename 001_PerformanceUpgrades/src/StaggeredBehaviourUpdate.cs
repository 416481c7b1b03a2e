using UnityEngine;

/// <summary>
/// A behaviour whose per-frame work is spread over frames: StaggeredUpdate and
/// StaggeredLateUpdate run every (skip + 1)th frame, or never, from a start offset, with the time
/// since their last run. DoContinuousUpdates makes both run every frame for a while.
/// </summary>
public abstract class StaggeredBehaviourUpdate : MonoBehaviour
{
    public enum eFrameUpdate
    {
        Never = -1,
        Skip1Frame = 1,
    }

    public enum eFrameLateUpdate
    {
        Never = -1,
    }

    public enum eStartFrameOffset
    {
        None = 0,
        Offset1Frame = 1,
    }

    private readonly int _updateSkip;
    private readonly int _lateUpdateSkip;
    private int _updateFrame;
    private int _lateUpdateFrame;
    private float _updateTime;
    private float _lateUpdateTime;
    private int _continuousFrames;

    protected StaggeredBehaviourUpdate(eFrameUpdate frameUpdate, eFrameLateUpdate frameLateUpdate, eStartFrameOffset startFrameOffset)
    {
        _updateSkip = (int)frameUpdate;
        _lateUpdateSkip = (int)frameLateUpdate;
        _updateFrame = -(int)startFrameOffset;
        _lateUpdateFrame = -(int)startFrameOffset;
    }

    protected abstract void StaggeredUpdate(float deltaTime);

    protected abstract void StaggeredLateUpdate(float deltaTime);

    /// <summary>
    /// Runs both updates every frame for the next frames frames.
    /// </summary>
    protected void DoContinuousUpdates(int frames)
    {
        _continuousFrames = Mathf.Max(_continuousFrames, frames);
    }

    private void Update()
    {
        _updateTime += Time.deltaTime;
        if (Due(ref _updateFrame, _updateSkip))
        {
            StaggeredUpdate(_updateTime);
            _updateTime = 0f;
        }
    }

    private void LateUpdate()
    {
        _lateUpdateTime += Time.deltaTime;
        if (Due(ref _lateUpdateFrame, _lateUpdateSkip))
        {
            StaggeredLateUpdate(_lateUpdateTime);
            _lateUpdateTime = 0f;
        }
        if (_continuousFrames > 0)
        {
            _continuousFrames--;
        }
    }

    private bool Due(ref int frame, int skip)
    {
        if (_continuousFrames > 0)
        {
            return true;
        }
        if (skip < 0)
        {
            return false;
        }
        frame++;
        if (frame <= 0)
        {
            return false;
        }
        return (frame - 1) % (skip + 1) == 0;
    }
}
