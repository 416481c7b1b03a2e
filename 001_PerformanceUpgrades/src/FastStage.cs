using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The stage a reveal sequence plays on (gacha prizes, collections): it plays, pauses, continues
/// and stops the animations of the stage's objects together.
/// </summary>
public class FastStage : MonoBehaviour
{
    // The animations Pause held, for Continue.
    private readonly List<AnimationState> _paused = new List<AnimationState>();

    /// <summary>Plays every animation on the stage, from its start when fromStart is set.</summary>
    public void Play(bool fromStart)
    {
        foreach (Animation animation in GetComponentsInChildren<Animation>(true))
        {
            if (fromStart)
            {
                foreach (AnimationState state in animation)
                {
                    state.time = 0f;
                }
            }
            animation.Play();
        }
    }

    /// <summary>Holds every playing animation where it is, until Continue.</summary>
    public void Pause()
    {
        foreach (Animation animation in GetComponentsInChildren<Animation>(true))
        {
            foreach (AnimationState state in animation)
            {
                if (state.enabled)
                {
                    state.enabled = false;
                    _paused.Add(state);
                }
            }
        }
    }

    public void Continue()
    {
        foreach (AnimationState state in _paused)
        {
            state.enabled = true;
        }
        _paused.Clear();
    }

    /// <summary>The stage's timeline events (its clip's events: show_ui, take_screenshot, ...) go to the open windows, whose reveal steps wait for them.</summary>
    public void BroadcastToWindows(string eventName)
    {
        WindowManager.Instance.BroadcastToWindows(eventName);
    }

    public void Stop()
    {
        _paused.Clear();
        foreach (Animation animation in GetComponentsInChildren<Animation>(true))
        {
            animation.Stop();
        }
    }
}
