/*
 * Forwards PauseManager pause and resume calls to this object's UVScroll, registering on Start and
 * unregistering when destroyed.
 */
using UnityEngine;

public class PauseUVScroll : MonoBehaviour, IPausable
{
    private UVScroll _uvScroll;

    void Start()
    {
        Register();
        _uvScroll = GetComponent<UVScroll>();
    }

    void OnDestroy()
    {
        Unregister();
    }

    public void Pause()
    {
        if (_uvScroll != null)
            _uvScroll.TogglePause(true);
    }

    public void Resume()
    {
        // Resume passes false where Pause passes true, and it does nothing if Start found no
        // UVScroll.
        if (_uvScroll != null)
            _uvScroll.TogglePause(false);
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
