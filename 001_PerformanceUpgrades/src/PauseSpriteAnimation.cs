/*
 * Forwards PauseManager pause and resume calls to the SpriteAnimation on this object, registering
 * on Start and unregistering on OnDestroy.
 */
using UnityEngine;

public class PauseSpriteAnimation : MonoBehaviour, IPausable
{
    private SpriteAnimation _spriteAnimation;

    void Start()
    {
        // Registration comes before the lookup below, so a call arriving in between finds the
        // field null and is ignored.
        Register();
        _spriteAnimation = GetComponent<SpriteAnimation>();
    }

    void OnDestroy()
    {
        Unregister();
    }

    public void Pause()
    {
        if (_spriteAnimation != null)
            _spriteAnimation.TogglePause(true);
    }

    public void Resume()
    {
        if (_spriteAnimation != null)
            _spriteAnimation.TogglePause(false);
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
