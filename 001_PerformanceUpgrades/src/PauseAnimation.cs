/*
 * Freezes every legacy Animation under this GameObject when the global pause runs, and restores
 * the saved speeds on resume. Start registers it with PauseManager and OnDestroy removes it.
 */
using UnityEngine;
using System.Collections.Generic;

public class PauseAnimation : MonoBehaviour, IPausable
{
    private bool _isPaused;
    List<float> _savedSpeeds;
    Animation[] _anims;

    void Start ()
    {
        Register();
        _savedSpeeds = new List<float>();
    }
    
    void OnDestroy ()
    {
        Unregister();
    }

    public void Pause ()
    {
        // Repeated pauses are ignored so the saved speeds are not overwritten with zeros.
        if (_isPaused == false)
        {
            // Speeds are stored flat in animation-then-state order. Resume walks the same _anims
            // array in that order, so index i lines up only while the animation states are
            // unchanged between the two calls.
            _savedSpeeds.Clear();
            _anims = GetComponentsInChildren<Animation>();
            foreach (Animation anim in _anims)
            {
                foreach (AnimationState state in anim)
                {
                    _savedSpeeds.Add(state.speed);
                    state.speed = 0f;
                }
            }
            _isPaused = true;
        }
    }

    public void Resume ()
    {
        if (_isPaused == true)
        {
            int i = 0;
            foreach (Animation anim in _anims)
            {
                foreach (AnimationState state in anim)
                {
                    state.speed = _savedSpeeds[i];
                    i++;
                }
            }
            _isPaused = false;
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
