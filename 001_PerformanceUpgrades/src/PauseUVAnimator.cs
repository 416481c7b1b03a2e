/*
 * Forwards PauseManager pause and resume calls to this object's UVAnimator through TogglePause,
 * with registration lasting from Start to OnDestroy.
 */
using UnityEngine;

public class PauseUVAnimator : MonoBehaviour, IPausable
{
    private UVAnimator _uvAnimator;

    void Start()
    {
        Register();
        _uvAnimator = GetComponent<UVAnimator>();
    }

    void OnDestroy()
    {
        Unregister();
    }

    public void Pause()
    {
        // If no UVAnimator was found, both Pause and Resume do nothing.
        if (_uvAnimator != null)
            _uvAnimator.TogglePause(true);
    }

    public void Resume()
    {
        if (_uvAnimator != null)
            _uvAnimator.TogglePause(false);
    }

    public void Register()
    {
        PauseManager.Register(this);
    }

    public void Unregister()
    {
        PauseManager.Unregister(this);
    }
}
