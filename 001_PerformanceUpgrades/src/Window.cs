using UnityEngine;

/// <summary>
/// Base of every window the WindowManager opens. The manager drives the lifecycle:
/// InitializeEndPointCalls (by default OnEndPointCallsReady at once), SetupWindow, WindowReady, then
/// the intro transition (OnIntroTransitionBegin/Complete). SetupWindow moves on when it returns (a
/// third of the windows never call its base); the other steps only when the subclass calls the base
/// method (base.WindowReady, OnEndPointCallsReady), at once or later. Closing runs
/// OnOutroTransitionBegin, the outro, OnOutroTransitionComplete, then TeardownWindow; the manager
/// then calls the close callbacks, and on the next frame fires CLOSED and destroys the object.
/// </summary>
public class Window : MonoBehaviour
{
    public enum State
    {
        Closed,
        Initializing,
        Setup,
        Loading = Setup,
        Open,
        Ready = Open,
        READY_FOR_USE = Open,
        Active = Open,
        Closing
    }

    enum Step
    {
        None,
        EndPointCalls,
        Setup,
        Ready,
        Done
    }

    public WindowManager.WindowInfo windowInfo;
    protected WindowManager windowManager;

    // Played instead of the window's own transitions when set; each calls its second argument when done.
    public EB.Action<WindowManager.WindowInfo, EB.Action> introTransition;
    public EB.Action<WindowManager.WindowInfo, EB.Action> outroTransition;

    State _state = State.Closed;
    Step _step = Step.None;
    bool _inStep;
    bool _stepFinished;
    bool _covered;
    bool _outroDue;
    bool _setUp;

    public State state
    {
        get { return _state; }
    }

    /// <summary>
    /// Data the window keeps from one opening to the next (kept by the manager under the window's name).
    /// </summary>
    protected object windowData
    {
        get { return windowManager != null && windowInfo != null ? windowManager.GetWindowData(windowInfo.name) : null; }
        set
        {
            if (windowManager != null && windowInfo != null)
            {
                windowManager.SetWindowData(windowInfo.name, value);
            }
        }
    }

    #region Lifecycle overrides
    protected virtual void InitializeEndPointCalls()
    {
        OnEndPointCallsReady();
    }

    protected virtual void OnEndPointCallsReady()
    {
        FinishStep(Step.EndPointCalls);
    }

    // The setup step moves on when the override returns; the base has nothing to add.
    protected virtual void SetupWindow()
    {
    }

    protected virtual void WindowReady()
    {
        FinishStep(Step.Ready);
    }

    /// <summary>
    /// The window is the top one again after the one above it closed; the base plays the intro.
    /// </summary>
    public virtual void WindowReEntry()
    {
        PlayIntro();
    }

    protected virtual void TeardownWindow()
    {
    }

    protected virtual void OnIntroTransitionBegin()
    {
    }

    protected virtual void OnIntroTransitionComplete()
    {
    }

    protected virtual void OnOutroTransitionBegin()
    {
    }

    protected virtual void OnOutroTransitionComplete()
    {
    }

    public virtual void OnPreloadComplete()
    {
    }

    public virtual void HandleBroadcastEvent(string eventName, object parameter)
    {
    }

    public virtual void OnBackClicked()
    {
        CloseWindow();
    }

    public virtual bool CanGoBack()
    {
        return _state == State.Open;
    }
    #endregion

    public void CloseWindow()
    {
        if (windowManager != null && windowInfo != null)
        {
            windowManager.Close(windowInfo, true, null);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void CloseWindow(WindowManager.WindowInitInfo closingData)
    {
        if (windowInfo != null)
        {
            windowInfo.closingData = closingData;
        }
        CloseWindow();
    }

    /// <summary>
    /// The callback, dropped once this window is destroyed (as EB.SafeAction.Wrap).
    /// </summary>
    protected EB.Action<T> Wrap<T>(EB.Action<T> action)
    {
        return EB.SafeAction.Wrap(this, action);
    }

    /// <summary>
    /// Plays the intro (intro true) or outro and calls done when it has finished. The base plays
    /// introTransition/outroTransition if set, else the window's own In/Out transition.
    /// </summary>
    protected virtual void PlayTransition(bool intro, EB.Action done)
    {
        EB.Action<WindowManager.WindowInfo, EB.Action> custom = intro ? introTransition : outroTransition;
        if (custom != null)
        {
            custom(windowInfo, done);
            return;
        }
        PlayNamedTransition(intro ? "In" : "Out", done);
    }

    /// <summary>
    /// Plays the transition of that name of the UITransition on the window's object and calls done
    /// when it has finished (at once when there is none).
    /// </summary>
    protected void PlayNamedTransition(string transitionName, EB.Action done)
    {
        UITransition transition = GetComponent<UITransition>();
        if (transition != null)
        {
            transition.PlayTransitionByName(transitionName, done);
        }
        else
        {
            done();
        }
    }

    #region Driven by the WindowManager
    internal void Attach(WindowManager.WindowInfo info, WindowManager manager)
    {
        windowInfo = info;
        windowManager = manager;
        _state = State.Initializing;
    }

    internal void Begin()
    {
        windowInfo.Fire(WindowManager.WindowInfo.Event.INITIALIZED);
        RunStep(Step.EndPointCalls);
    }

    void RunStep(Step step)
    {
        if (_state == State.Closing || _state == State.Closed)
        {
            return;
        }
        _step = step;
        if (step == Step.Done)
        {
            _state = State.Open;
            windowInfo.Fire(WindowManager.WindowInfo.Event.WINDOW_READY);
            if (_covered)
            {
                // Opened under another window: it shows (with its intro) when it comes back to the top.
                Opened();
            }
            else
            {
                PlayIntro();
            }
            return;
        }
        _stepFinished = false;
        _inStep = true;
        switch (step)
        {
            case Step.EndPointCalls:
                InitializeEndPointCalls();
                break;
            case Step.Setup:
                _state = State.Setup;
                _setUp = true;
                SetupWindow();
                _stepFinished = true;
                break;
            case Step.Ready:
                WindowReady();
                break;
        }
        _inStep = false;
        if (_stepFinished)
        {
            RunStep(step + 1);
        }
    }

    // A base step method was called: move on now, or once the override that called it returns.
    void FinishStep(Step step)
    {
        if (_step != step)
        {
            return;
        }
        if (_inStep)
        {
            _stepFinished = true;
        }
        else
        {
            RunStep(step + 1);
        }
    }

    void PlayIntro()
    {
        OnIntroTransitionBegin();
        PlayTransition(true, delegate()
        {
            if (_state == State.Closing || _state == State.Closed || this == null)
            {
                return;
            }
            OnIntroTransitionComplete();
            Opened();
        });
    }

    void Opened()
    {
        if (windowInfo.state == WindowManager.WindowInfo.State.Opening)
        {
            windowInfo.state = WindowManager.WindowInfo.State.Opened;
            windowInfo.Fire(WindowManager.WindowInfo.Event.OPENED);
        }
    }

    // Another window opened above this one on an exclusive layer: outro, then hidden. The outro starts on the next
    // frame, once the step that opened the window above is over (a popup that hid this window's layer shows it again
    // as it closes), so the window is still active while it plays.
    internal void Cover()
    {
        if (_covered)
        {
            return;
        }
        _covered = true;
        if (_state != State.Open)
        {
            gameObject.SetActive(false);
            return;
        }
        _outroDue = true;
        windowManager.StartCoroutine(CoverOutro());
    }

    System.Collections.IEnumerator CoverOutro()
    {
        yield return null;
        if (this == null || !_outroDue || _state != State.Open)
        {
            yield break;
        }
        _outroDue = false;
        OnOutroTransitionBegin();
        PlayTransition(false, delegate()
        {
            if (this == null)
            {
                return;
            }
            OnOutroTransitionComplete();
            if (_covered)
            {
                gameObject.SetActive(false);
            }
        });
    }

    // The window above this one closed: shown again, WindowReEntry; OPENED fires again once its intro has played. Before
    // its outro started, the window never left.
    internal void Uncover()
    {
        if (!_covered)
        {
            return;
        }
        _covered = false;
        if (_outroDue)
        {
            _outroDue = false;
            return;
        }
        gameObject.SetActive(true);
        if (_state == State.Open)
        {
            windowInfo.state = WindowManager.WindowInfo.State.Opening;
            WindowReEntry();
        }
    }

    // Closed before SetupWindow ran, a window has nothing to take down. A window that never showed (closed before it
    // opened, or covered before it opened) or had its outro when it was covered is only taken down.
    internal void Close(EB.Action closed)
    {
        bool visible = _state == State.Open && !_covered && gameObject.activeInHierarchy;
        bool outro = _state == State.Open && !_covered || _outroDue;
        _state = State.Closing;
        if (!_setUp)
        {
            _state = State.Closed;
            closed();
            return;
        }
        if (outro)
        {
            OnOutroTransitionBegin();
        }
        EB.Action finish = delegate()
        {
            if (outro)
            {
                OnOutroTransitionComplete();
            }
            TeardownWindow();
            _state = State.Closed;
            closed();
        };
        if (visible)
        {
            PlayTransition(false, finish);
        }
        else
        {
            finish();
        }
    }
    #endregion
}
