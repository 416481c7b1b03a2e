/*
 * Pauses and resumes a LoopingScaleAnimation on the same GameObject when PauseManager broadcasts,
 * registering in Start and unregistering in OnDestroy; without that component both calls do
 * nothing.
 */
using UnityEngine;

public class PauseLoopingScaleAnimation : MonoBehaviour, IPausable
{
    LoopingScaleAnimation _loopingScaleAnimation;

    void Start ()
    {
        Register();
        _loopingScaleAnimation = GetComponent<LoopingScaleAnimation>();
    }

    void OnDestroy ()
    {
        Unregister();
    }

    public void Pause ()
    {
        if (_loopingScaleAnimation != null)
        {
            _loopingScaleAnimation.TogglePause(true);
        }
    }

    public void Resume ()
    {
        if (_loopingScaleAnimation != null)
        {
            _loopingScaleAnimation.TogglePause(false);
        }
    }

    public void Register ()
    {
        PauseManager.Register(this);
    }

    public void Unregister ()
    {
        PauseManager.Unregister(this);
    }
}
