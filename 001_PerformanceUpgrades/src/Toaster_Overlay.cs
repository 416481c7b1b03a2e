/*
 * Overlay window that hosts every Toast under it and expands or collapses them as a group using
 * Show, Hide and Bounce transitions. An overall badge sums the guide widgets' badge counts. Awake
 * wires the expand button's click and drag, subscribes to window-stack changes and calls Init,
 * which initializes each toast and points its OnToastChanged at RefreshToaster. Each frame, Update
 * ticks the toasts while the overlay is enabled and refreshes when the static NeedsRefresh is set.
 * Being enabled follows the top Screen window's name and OverrideShouldShow.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using EB.Sparx;

public class Toaster_Overlay : Window
{
    // Variables
    public List<string> ShowOnScreens = new List<string>();
    public List<string> CollapseOnScreens = new List<string>();
    public int ShowForSeconds = 3;

    public GameObject OverallBadge = null;

    private bool _initialized = false;
    private bool _toastShowing = false;
    /// <summary>
    /// Static, so the last expand or collapse choice made through ToggleShowing or DragToggle is
    /// shared by all overlay instances.
    /// </summary>
    public static bool UserCollapsed = false;
    private List<Toast> _toasts = new List<Toast>();
    private bool _enabled = true;
    private bool _expandButtonEnabled = true;
    /// <summary>
    /// Guards Refresh so a RefreshToaster call during a running refresh returns at once instead of
    /// interleaving with it.
    /// </summary>
    private bool _refreshing = false;

    private GameObject _transitionObj;

    private UITransition.Transition _show = null;
    private UITransition.Transition _hide = null;
    private UITransition.Transition _bounce = null;

    void Awake()
    {
        GameObject expandBtn = EB.Util.GetObjectExactMatch(gameObject, "ExpandButton");
        if (expandBtn != null)
        {
            GameObject expandCollider = EB.Util.FindComponentUnder<BoxCollider>(expandBtn, "ExpandBG").gameObject;
            if (expandCollider != null)
            {
                UIEventListener.Get(expandCollider).onClick += ToggleShowing;
                UIEventListener.Get(expandCollider).onDrag += DragToggle;
            }
        }

        if (OverallBadge != null)
        {
            NGUITools.SetActive(OverallBadge, false);
        }

        _transitionObj = EB.Util.GetObjectExactMatch(gameObject, "Transition");

        UITransition transitionHandler = EB.Util.FindComponent<UITransition>(gameObject);
        if (transitionHandler != null)
        {
            _show = transitionHandler.GetTransition("Show");
            _hide = transitionHandler.GetTransition("Hide");
            _bounce = transitionHandler.GetTransition("Bounce");
        }

        WindowManager.Instance.StackChangeNotification += OnStackChanged;

        Init();
    }

    void Update()
    {
        if (_initialized && _enabled)
        {
            foreach (Toast toast in _toasts)
            {
                toast.UpdateToast();
            }
        }

        // NeedsRefresh is static, so other code can request a refresh; clearing it before
        // refreshing makes one request yield one refresh.
        if (NeedsRefresh)
        {
            NeedsRefresh = false;
            RefreshToaster();
        }
    }

    private void OnDestroy()
    {
        GameObject expandBtn = EB.Util.GetObjectExactMatch(gameObject, "ExpandButton");
        if (expandBtn != null)
        {
            UIEventListener.Get(expandBtn).onClick -= ToggleShowing;
        }

        WindowManager.Instance.StackChangeNotification -= OnStackChanged;
    }

    protected override void SetupWindow()
    {
        // The window closes itself while a sequential tutorial at or below the tuning index is
        // running, or when no showable toast has been shown.
        if (!ShouldShowToaster || !_toastShowing)
        {
            base.CloseWindow();
        }

        else
        {
            base.SetupWindow();

            if (windowInfo.initData != null)
            {
                ToasterInit toasterInitData = windowInfo.initData.data as ToasterInit;
                if (toasterInitData != null)
                {
                    // JumpToEnd snaps straight to the expanded or collapsed pose without
                    // animating, and the badge appears only in the collapsed state.
                    if (toasterInitData.ExpandedOnOpen)
                    {
                        ShowToasts(true);
                        _show.JumpToEnd(false);
                        _toasterState = ToasterState.SHOWING;
                        ToggleBadge(false);
                    }
                    else
                    {
                        ShowToasts(false);
                        _hide.JumpToEnd(false);
                        _toasterState = ToasterState.HIDDEN;
                        ToggleBadge(true);
                    }
                }
            }
        }
    }

    public static bool OverrideShouldShow = false;
    public static void Show(bool shouldShow)
    {
        // Show the toaster
        WindowManager.WindowInfo o = WindowManager.Instance.GetWindow(FastWindowLayer.Overlay, "Toaster_Overlay");
        if (o != null)
        {
            Toaster_Overlay toaster = EB.Util.FindComponent<Toaster_Overlay>(o.screenObject);
            if (toaster != null)
            {
                toaster.ShowToaster(shouldShow);
            }
        }
    }

    private enum ToasterState
    {
        HIDDEN,
        SHOWING,
    }
    /// <summary>
    /// HIDDEN is set as soon as a collapse starts, so the Hide callback can tell whether an expand
    /// happened while it was playing.
    /// </summary>
    private ToasterState _toasterState = ToasterState.SHOWING;

    public void Init()
    {
        _toasts.Clear();
        _toasts.AddRange(EB.Util.FindAllComponents<Toast>(this.gameObject));

        foreach (Toast toast in _toasts)
        {
            toast.Init();
            toast.OnToastChanged = RefreshToaster;
            // Every toast starts hidden immediately; when _enabled, ShowToasts below then shows
            // those whose CanShow is true.
            toast.Show(false, true);
        }

        _toasterState = ToasterState.SHOWING;

        if (_enabled)
        {
            SetEnabled(true);
            ShowToasts(_enabled);
            // Runs the stack check now rather than waiting for the next stack change; it may
            // disable the overlay for the current screen.
            OnStackChanged(FastWindowLayer.Screen);

            // need to reposition based on what toasts are showing
            EB.Coroutines.NextFrame(EB.SafeAction.Wrap(this, () =>
            {
                AlignUIElements align = EB.Util.FindComponentUnder<AlignUIElements>(this.gameObject, "ButtonAlign");
                if (align != null)
                {
                    align.Reposition();
                }
            }));
        }

        _initialized = true;
    }

    private void OnStackChanged(WindowManager.WindowLayer layer)
    {
        if (layer == FastWindowLayer.Screen)
        {
            bool showSelf = false;

            EB.Collections.Stack<WindowManager.WindowInfo> stack = WindowManager.Instance.GetStack(FastWindowLayer.Screen);
            if (stack.Count > 0)
            {
                WindowManager.WindowInfo windowInfo = stack.Peek();

                // A top screen named in either list turns the overlay on. An empty Screen stack or
                // an unlisted screen turns it off unless OverrideShouldShow is set.
                if (ShowOnScreens.Contains(windowInfo.name))
                {
                    showSelf = true;
                }
                else if (CollapseOnScreens.Contains(windowInfo.name))
                {
                    showSelf = true;
                }
            }

            if (OverrideShouldShow)
            {
                showSelf = true;
            }

            if (_enabled != showSelf)
            {
                SetEnabled(showSelf);
            }
        }
    }

    public void SetEnabled(bool enabled)
    {
        foreach (Toast toast in _toasts)
        {
            toast.SetButtonEnabled(enabled);
        }

        // The transition object changes only on a real change of state, while every toast's button
        // flag is updated on each call.
        if (!enabled && _enabled)
        {
            _transitionObj.SetActive(false);
        }
        else if (enabled && !_enabled)
        {
            _transitionObj.SetActive(true);
        }

        _enabled = enabled;
    }

    public void EnableExpandButton(bool enabled)
    {
        _expandButtonEnabled = enabled;
    }

    public void ShowToaster(bool show)
    {
        if (show)
        {
            // Expanding needs a Show transition, a state other than SHOWING and an enabled expand
            // button. The bounce is snapped to its end, and the toasts are activated before the
            // slide starts.
            if (_show != null && _toasterState != ToasterState.SHOWING && _expandButtonEnabled)
            {
                if (_bounce != null)
                {
                    _bounce.JumpToEnd(false);
                }

                ShowToasts(true);
                _show.Play(null);
                _toasterState = ToasterState.SHOWING;
                ToggleBadge(false);
            }
        }
        else
        {
            if (_hide != null)
            {
                // Already collapsed, so the hide pose is snapped without playing it again.
                if (_toasterState != ToasterState.SHOWING)
                {
                    _hide.JumpToEnd(false);
                }
                else
                {
                    // Toasts are deactivated and the badge shown only after the slide finishes, so
                    // they stay visible during the animation.
                    _hide.Play(EB.SafeAction.Wrap(this, () =>
                    {
                        // if the toaster wasn't showned again...
                        if (_toasterState != ToasterState.SHOWING)
                        {
                            ShowToasts(false);
                            ToggleBadge(true);
                        }
                    }));
                }

                _toasterState = ToasterState.HIDDEN;
            }
        }
    }

    public void RefreshToaster()
    {
        StartCoroutine(Refresh());
    }

    public void ToggleShowing(GameObject go = null)
    {
        if (!_expandButtonEnabled)
        {
            return;
        }

        if (_toasterState == ToasterState.HIDDEN)
        {
            UserCollapsed = false;
            ShowToaster(true);
        }
        else
        {
            UserCollapsed = true;
            ShowToaster(false);
        }
    }

    public void DragToggle(GameObject go, Vector2 delta)
    {
        if (!_expandButtonEnabled)
        {
            return;
        }

        // Example with threshold 5: when collapsed, a delta.x of -6 gives -1 and expands, while -4
        // gives 1 and does nothing. When expanded, a delta.x of 6 gives 1 and collapses.
        float threshold = 5f;
        if (_toasterState == ToasterState.HIDDEN && delta.x + threshold < 0)
        {
            UserCollapsed = false;
            ShowToaster(true);
        }
        else if (_toasterState == ToasterState.SHOWING && delta.x - threshold > 0)
        {
            UserCollapsed = true;
            ShowToaster(false);
        }
    }

    void ShowToasts(bool show)
    {
        foreach (Toast toast in _toasts)
        {
            // SetupWindow and Refresh read _toastShowing to decide whether the overlay is worth
            // keeping open.
            if (toast.CanShow && show)
            {
                _toastShowing = true;
            }

            // this.enabled is the MonoBehaviour's own enabled flag, not the _enabled field kept by
            // SetEnabled.
            toast.Show(toast.CanShow && this.enabled && show);
        }
    }

    IEnumerator Refresh()
    {
        if (!_refreshing)
        {
            _refreshing = true;

            // The previous state is restored at the end, so refreshing an expanded toaster
            // collapses, rebuilds and expands it again.
            ToasterState prevState = _toasterState;
            ShowToaster(false);

            foreach (Toast toast in _toasts)
            {
                // Re-running Init makes each toast read the current top recommendation and
                // recompute CanShow before it is shown again.
                toast.Init();
            }

            while (_hide.IsPlaying)
            {
                yield return null;
            }

            // refresh=true forces a recount even when a count is cached, and plays the bounce if
            // the total grew.
            ToggleBadge(true, true);

            yield return 0; // so ToggleBadge has a frame to update before we hide the overall toaster

            // With no toast ever shown, the overlay disables itself instead of expanding.
            if (!_toastShowing)
            {
                SetEnabled(false);
            }
            else
            {
                ShowToaster(prevState == ToasterState.SHOWING);
            }

            // _refreshing stays set until the expand animation ends, so requests made during it
            // are dropped.
            while (_show.IsPlaying)
            {
                yield return null;
            }

            _refreshing = false;
        }
    }

    public static bool NeedsRefresh = false;

    public class ToasterInit
    {
        public bool ExpandedOnOpen = true;
    }

    private bool ShouldShowToaster
    {
        get
        {
            TutorialManager.Tutorial currentTutorial = TutorialManager.Instance.GetCurrentRunningTutorial(TutorialManager.TUTORIAL_TYPE.SEQUENTIAL);
            // Example: with a tuning index of 3, a running sequential tutorial in group 3 hides
            // the toaster and one in group 4 allows it.
            bool canShowToaster = (currentTutorial == null || currentTutorial.TutorialGroupId > Tuning.Instance.TopbarToasterOfferTutorialShowIndex);

            return canShowToaster;
        }
    }

    private int _totalBadgeCount = 0;

    private void ToggleBadge(bool show, bool refresh = false)
    {
        if (OverallBadge != null)
        {
            // The sum is recomputed only when showing with no positive cached count, or on
            // refresh; otherwise the cached total decides visibility. Example: a cached 2
            // recounted on refresh as 3 updates the label and bounces, while going from 3 to 2
            // does not bounce.
            if ((_totalBadgeCount <= 0 && show) || refresh)
            {
                int prevTotalCount = _totalBadgeCount;
                _totalBadgeCount = 0;
                foreach (UserGuideDisplayWidget toast in EB.Util.FindAllComponents<UserGuideDisplayWidget>(this.gameObject))
                {
                    _totalBadgeCount += toast.BadgeCount;
                }

                UILabel badgeCount = EB.Util.FindComponent<UILabel>(OverallBadge);
                if (badgeCount != null)
                {
                    badgeCount.text = _totalBadgeCount.ToString();
                }
                if (prevTotalCount < _totalBadgeCount && _bounce != null && refresh)
                {
                    _bounce.Play(null);
                }
            }

            // The badge stays hidden at zero, and whenever show is false, whatever the count.
            if (_totalBadgeCount <= 0 || !show)
            {
                NGUITools.SetActive(OverallBadge, false);
            }
            else
            {
                NGUITools.SetActive(OverallBadge, true);
            }
        }
    }

    // We add this so we can conditionally hide the toaster in broadcastevent
    public void HandleBroadcastEvent(string eventName, object parameter)
    {
        // Forwards to every toast; the base Toast ignores events, so only overriding subclasses
        // react.
        foreach (Toast toast in _toasts)
        {
            toast.HandleBroadcastEvent(eventName, parameter);
        }
    }
}
