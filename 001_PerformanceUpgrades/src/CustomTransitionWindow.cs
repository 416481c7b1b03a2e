using UnityEngine;

/// <summary>
/// A window whose next intro or outro can be set by name ("InFromLeft", "OutToBottom" …), by itself
/// or by the window that opens it. A name is used once. FSB_Show as a transition fades the full
/// screen blocker in, FSB_Hide fades it out.
/// </summary>
public class CustomTransitionWindow : Window
{
    public enum TransitionDirection
    {
        In,
        Out
    }

    public const string FSB_Show = "FSB_Show";
    public const string FSB_Hide = "FSB_Hide";
    const float FullScreenBlockerFadeTime = 0.1f;

    string _nextIn;
    string _nextOut;

    public void SetNextTransitionName(TransitionDirection direction, string transitionName)
    {
        if (direction == TransitionDirection.In)
        {
            _nextIn = transitionName;
        }
        else
        {
            _nextOut = transitionName;
        }
    }

    public void ClearNextTransitionName(TransitionDirection direction)
    {
        SetNextTransitionName(direction, null);
    }

    /// <summary>
    /// Sets the next transition of the window below this one on its layer (the one that comes back
    /// when this one closes).
    /// </summary>
    public void SetNextTransitionNameForPreviousWindow(TransitionDirection direction, string transitionName)
    {
        if (windowManager == null || windowInfo == null)
        {
            return;
        }
        EB.Collections.Stack<WindowManager.WindowInfo> stack = windowManager.GetStack(windowInfo.layer);
        int index = stack.IndexOf(windowInfo);
        CustomTransitionWindow previous = index > 0 ? stack[index - 1].window as CustomTransitionWindow : null;
        if (previous != null)
        {
            previous.SetNextTransitionName(direction, transitionName);
        }
    }

    protected override void PlayTransition(bool intro, EB.Action done)
    {
        string transitionName = intro ? _nextIn : _nextOut;
        if (string.IsNullOrEmpty(transitionName))
        {
            base.PlayTransition(intro, done);
            return;
        }
        ClearNextTransitionName(intro ? TransitionDirection.In : TransitionDirection.Out);
        if (transitionName == FSB_Show)
        {
            FullScreenBlocker.Show(FullScreenBlockerFadeTime, done);
        }
        else if (transitionName == FSB_Hide)
        {
            FullScreenBlocker.Hide(FullScreenBlockerFadeTime, done);
        }
        else
        {
            PlayNamedTransition(transitionName, done);
        }
    }
}
