using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The loading screen window. It holds one LoadingScreen_Context per kind of loading screen (set up
/// and hidden when the window is made) and shows the one chosen; it can be removed once that
/// context allows it.
/// </summary>
public class Loading_Screen : Window
{
    readonly Dictionary<LoadingScreenManager.LoadingContext, LoadingScreen_Context> _contexts = new Dictionary<LoadingScreenManager.LoadingContext, LoadingScreen_Context>();
    LoadingScreenManager.LoadingContext _current = LoadingScreenManager.LoadingContext.FRONTEND;
    bool _hasCurrent;

    public LoadingScreenManager.LoadingContext CurrentContext
    {
        get { return _current; }
    }

    void Awake()
    {
        foreach (LoadingScreen_Context context in GetComponentsInChildren<LoadingScreen_Context>(true))
        {
            LoadingScreenManager.LoadingContext kind;
            if (KindOf(context, out kind))
            {
                _contexts[kind] = context;
                context.SetupContext();
            }
        }
    }

    static bool KindOf(LoadingScreen_Context context, out LoadingScreenManager.LoadingContext kind)
    {
        kind = LoadingScreenManager.LoadingContext.BLANK;
        if (context is FrontEndLoading_Context)
        {
            kind = LoadingScreenManager.LoadingContext.FRONTEND;
        }
        else if (context is FTELoading_Context)
        {
            kind = LoadingScreenManager.LoadingContext.FTE;
        }
        else if (context is RaceLoading_Context)
        {
            kind = LoadingScreenManager.LoadingContext.RACE;
        }
        else if (context is SplashLoading_Context)
        {
            kind = LoadingScreenManager.LoadingContext.SPLASH;
        }
        else
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Makes the context the current one (hiding the one before it) and shows it if asked.
    /// </summary>
    public void SetLoadingContext(LoadingScreenManager.LoadingContext context, bool show)
    {
        LoadingScreen_Context previous = CurrentContextObject();
        _current = context;
        _hasCurrent = true;
        LoadingScreen_Context next = CurrentContextObject();
        if (previous != null && previous != next)
        {
            previous.Hide(false);
        }
        if (next != null)
        {
            next.WindowInfo = windowInfo;
            if (show)
            {
                next.Show();
            }
        }
    }

    /// <summary>
    /// Hides the current context (with its closing sequence).
    /// </summary>
    public void HideContext()
    {
        LoadingScreen_Context current = CurrentContextObject();
        if (current != null)
        {
            current.Hide(true);
        }
    }

    public void HideContext(LoadingScreenManager.LoadingContext context)
    {
        LoadingScreen_Context found;
        if (_contexts.TryGetValue(context, out found))
        {
            found.Hide(true);
        }
    }

    public bool CanHideLoadingScreen()
    {
        LoadingScreen_Context current = CurrentContextObject();
        return current == null || current.CanRemove;
    }

    public void OnLoadingEvent()
    {
        LoadingScreen_Context current = CurrentContextObject();
        if (current != null)
        {
            current.OnLoadingEvent();
        }
    }

    LoadingScreen_Context CurrentContextObject()
    {
        LoadingScreen_Context found;
        return _hasCurrent && _contexts.TryGetValue(_current, out found) ? found : null;
    }
}
