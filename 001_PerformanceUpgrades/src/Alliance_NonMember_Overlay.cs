/*
 * Shows an overlay to a player without an alliance, switching between a join tab, a create tab and
 * a join-details view by opening, replacing and closing named windows on the Screen layer.
 * SetupWindow wires the two tab buttons, opens the join tab, subscribes to stack-change and
 * window-open events and opens the background, and TeardownWindow reverses each step. SetState
 * picks the window call from the old and new states and then records the new one. Open events for
 * the create and join windows trigger intro popups, and those windows report back through OnSelect
 * and OnJoinAlliance.
 */
using UnityEngine;

public class Alliance_NonMember_Overlay : Window
{
    private enum ScreenState
    {
        JOIN = 0,
        CREATE = 1,
        /// <summary>
        /// JOIN_DETAILS is opened on top of the AllianceJoin window, so leaving it must also deal
        /// with the join window below.
        /// </summary>
        JOIN_DETAILS = 2
    }
    private ScreenState _tabState = ScreenState.JOIN;
    private SelectableTab _joinTab;
    private SelectableTab _createTab;

    private bool _isInitialized = false;
    /// <summary>
    /// An instance field, so the create-crew intro shows at most once for each overlay instance.
    /// </summary>
    private bool _createCrewIntroShown = false;

    /// <summary>
    /// Filled in by OnSelect just before SetState opens the details view, which copies it into the
    /// details window's init data.
    /// </summary>
    private AllianceCardItem.ItemData _selectedAllianceCardItemData;

    private Alliance_Screen Parent
    {
        get
        {
            WindowManager.WindowInfo info = WindowManager.Instance.GetWindow(FastWindowLayer.Screen, "Alliance_Screen");
            Alliance_Screen parent = null;
            if(info != null)
            {
                parent = info.window as Alliance_Screen;
            }
            return parent;

        }
    }

    protected override void SetupWindow()
    {
        GameObject tab = EB.Util.GetObjectExactMatch(gameObject, "JoinCrew_Tab");
        _joinTab = EB.Util.FindComponent<SelectableTab>(tab);
        GameObject button = EB.Util.FindComponent<BoxCollider>(tab).gameObject;
        UIEventListener.Get(button).onClick += delegate(GameObject go)
        {
            EB.Debug.LogWarning("JoinCrew clicked");
            SetState(ScreenState.JOIN);
        };

        tab = EB.Util.GetObjectExactMatch(gameObject, "CreateCrew_Tab");
        _createTab = EB.Util.FindComponent<SelectableTab>(tab);
        button = EB.Util.FindComponent<BoxCollider>(tab).gameObject;
        UIEventListener.Get(button).onClick += delegate(GameObject go)
        {
            EB.Debug.LogWarning("CreateCrew clicked");
            SetState(ScreenState.CREATE);
        };

        // _tabState already equals JOIN here, but _isInitialized is still false, so SetState's
        // guard lets the call through and it reaches the Open branch.
        SetState(ScreenState.JOIN);
        WindowManager.Instance.StackChangeNotification += OnStackChange;
        WindowManager.Instance.WindowOpenNotification += OnWindowOpened;

        WindowManager.Instance.Open(FastWindowLayer.Background, "Alliance_NonMember_Background");

        _isInitialized = true;
    }

    protected override void OnIntroTransitionComplete()
    {
        base.OnIntroTransitionComplete();
    }

    protected override void TeardownWindow()
    {
        // In JOIN_DETAILS both the details window and the AllianceJoin beneath it are open, so
        // both are closed.
        switch (_tabState)
        {
            case ScreenState.CREATE:
                WindowManager.Instance.Close(FastWindowLayer.Screen, "AllianceCreate");
                break;
            case ScreenState.JOIN:
                WindowManager.Instance.Close(FastWindowLayer.Screen, "AllianceJoin");
                break;
            case ScreenState.JOIN_DETAILS:
                WindowManager.Instance.Close(FastWindowLayer.Screen, "AllianceJoinDetails");
                WindowManager.Instance.Close(FastWindowLayer.Screen, "AllianceJoin");
                break;
        }

        WindowManager.Instance.StackChangeNotification -= OnStackChange;
        WindowManager.Instance.WindowOpenNotification -= OnWindowOpened;

        WindowManager.Instance.Close(FastWindowLayer.Background, "Alliance_NonMember_Background");
    }

    /// <summary>
    /// Back from details returns to the join list; from either tab it asks the parent screen to
    /// close, and does nothing if no parent is found.
    /// </summary>
    public override void OnBackClicked()
    {
        if(_tabState == ScreenState.JOIN_DETAILS)
        {
            SetState(ScreenState.JOIN);
        }
        else
        {
            Alliance_Screen parent = Parent;
            if(parent != null)
            {
                parent.CloseAllianceScreen();
            }
        }
    }

    /// <summary>
    /// Runs only when the state changes, or on the first call before setup ends. _tabState is
    /// assigned after the switch, so the nested switches still compare against the previous state.
    /// </summary>
    private void SetState(ScreenState state)
    {
        if (_joinTab == null || _createTab == null)
        {
            EB.Debug.LogError("Something is null...");
            return;
        }

        if (!_isInitialized || state != _tabState)
        {
            switch (state)
            {
                case ScreenState.JOIN:
                    _joinTab.SetSelected(true);
                    _createTab.SetSelected(false);
                    AllianceJoin.InitInfo joinInitData = new AllianceJoin.InitInfo();
                    joinInitData.selectCallback = OnSelect;
                    WindowManager.WindowInitInfo joinInit = new WindowManager.WindowInitInfo();
                    joinInit.data = joinInitData;
                    // From details only the details window is closed, which uncovers the
                    // AllianceJoin kept beneath it; from create the window is replaced.
                    switch (_tabState)
                    {
                        case ScreenState.CREATE:
                            WindowManager.Instance.Replace(FastWindowLayer.Screen, "AllianceJoin", joinInit);
                            break;
                        case ScreenState.JOIN_DETAILS:
                            WindowManager.Instance.Close(FastWindowLayer.Screen, "AllianceJoinDetails");
                            break;
                        default:
                            WindowManager.Instance.Open(FastWindowLayer.Screen, "AllianceJoin", joinInit);
                            break;
                    }
                    break;
                case ScreenState.CREATE:
                    _joinTab.SetSelected(false);
                    _createTab.SetSelected(true);
                    AllianceCreate.InitInfo createInitData = new AllianceCreate.InitInfo();
                    createInitData.allianceCallback = OnJoinAlliance;
                    WindowManager.WindowInitInfo createInit = new WindowManager.WindowInitInfo();
                    createInit.data = createInitData;
                    // From details, the callback passed through Wrap also closes the AllianceJoin
                    // that sat under the details window.
                    switch (_tabState)
                    {
                        case ScreenState.JOIN_DETAILS:
                            WindowManager.Instance.Replace(FastWindowLayer.Screen, "AllianceCreate", createInit, this.Wrap(delegate(WindowManager.WindowInfo obj)
                            {
                                WindowManager.Instance.Close(FastWindowLayer.Screen, "AllianceJoin");
                            }));
                            break;
                        case ScreenState.JOIN:
                            WindowManager.Instance.Replace(FastWindowLayer.Screen, "AllianceCreate", createInit);
                            break;
                        default:
                            WindowManager.Instance.Open(FastWindowLayer.Screen, "AllianceCreate", createInit);
                            break;
                    }
                    break;
                case ScreenState.JOIN_DETAILS:
                    // The join tab stays highlighted while the details view is shown.
                    _joinTab.SetSelected(true);
                    _createTab.SetSelected(false);
                    AllianceJoinDetails.InitInfo detailsInitData = new AllianceJoinDetails.InitInfo();
                    detailsInitData.allianceCallback = OnJoinAlliance;
                    detailsInitData.selectedAllianceData = _selectedAllianceCardItemData;
                    WindowManager.WindowInitInfo detailsInit = new WindowManager.WindowInitInfo();
                    detailsInit.data = detailsInitData;
                    WindowManager.Instance.Open(FastWindowLayer.Screen, "AllianceJoinDetails", detailsInit);
                    break;
            }
            _tabState = state;
        }
    }

    /// <summary>
    /// Hides the create window with a "HideForPopup" message, opens the intro popup and un-hides it
    /// in the popup's callback. If the create window is not found, the popup still opens but
    /// nothing is hidden or restored. The flag is set afterwards, so later opens skip the intro.
    /// </summary>
    void OnCreateCrewOpened()
    {
        if (!_createCrewIntroShown)
        {
            WindowManager.WindowInfo winInfo = WindowManager.Instance.GetWindow(FastWindowLayer.Screen, "AllianceCreate");
            if (winInfo != null)
            {
                winInfo.window.SendMessage("HideForPopup", true);
            }

            WindowManager.Instance.Open(FastWindowLayer.Popup, "CreateCrewIntro_Popup", null, this.Wrap(delegate(WindowManager.WindowInfo info)
            {
                if (winInfo != null)
                {
                    winInfo.window.SendMessage("HideForPopup", false);
                }
            }));

            _createCrewIntroShown = true;
        }
    }

    /// <summary>
    /// Reads the integer stat stored under "alj"; at zero the first-time popup is shown with the
    /// join window hidden until the popup's callback, otherwise the other intro popup opens without
    /// hiding anything. Unlike the create intro there is no flag, so this runs on every
    /// AllianceJoin open event; without a hub or stats manager it does nothing.
    /// </summary>
    void OnJoinCrewOpened()
    {
        if (EB.Sparx.Hub.Instance != null && EB.Sparx.Hub.Instance.StatsManager != null)
        {
            int joinedAllianceCount = EB.Sparx.Hub.Instance.StatsManager.GetIntValue("alj");
            if (joinedAllianceCount == 0)
            {
                WindowManager.WindowInfo winInfo = WindowManager.Instance.GetWindow(FastWindowLayer.Screen, "AllianceJoin");
                if (winInfo != null)
                {
                    winInfo.window.SendMessage("HideForPopup", true);
                }

                WindowManager.Instance.Open(FastWindowLayer.Popup, "FirstTimeCrewIntro_Popup", null, this.Wrap(delegate(WindowManager.WindowInfo info)
                {
                    if (winInfo != null)
                    {
                        winInfo.window.SendMessage("HideForPopup", false);
                    }
                }));
            }
            else
            {
                WindowManager.Instance.Open(FastWindowLayer.Popup, "JoinCrewIntro_Popup");
            }
        }
    }

    /// <summary>
    /// The data must be stored before SetState, because the JOIN_DETAILS branch reads the field
    /// into the details window's init data.
    /// </summary>
    void OnSelect(AllianceCardItem.ItemData data)
    {
        _selectedAllianceCardItemData = data;
        SetState(ScreenState.JOIN_DETAILS);
    }

    /// <summary>
    /// Given to both the create and details windows; the parent screen is told the status changed,
    /// and nothing happens without a parent.
    /// </summary>
    void OnJoinAlliance()
    {
        Alliance_Screen parent = Parent;
        if(parent != null)
        {
            parent.OnAllianceStatusChanged();
        }
    }

    /// <summary>
    /// Hides the overlay unless one of its three windows tops the Screen layer; other layers or an
    /// empty Screen layer leave visibility as it is.
    /// </summary>
    public void OnStackChange(WindowManager.WindowLayer layer)
    {
        // Let's show only when alliance scren is back on top
        if (layer == FastWindowLayer.Screen)
        {
            WindowManager.WindowInfo info = WindowManager.Instance.Peek(FastWindowLayer.Screen);
            if (info != null)
            {
                if (info.name != "AllianceCreate" &&
                    info.name != "AllianceJoin" &&
                    info.name != "AllianceJoinDetails")
                {
                    NGUITools.SetActive(gameObject, false);
                }
                else
                {
                    NGUITools.SetActive(gameObject, true);
                }
            }
        }
    }

    /// <summary>
    /// Open events for other window names are ignored.
    /// </summary>
    void OnWindowOpened(WindowManager.WindowInfo info)
    {
        if (info.name == "AllianceCreate")
        {
            OnCreateCrewOpened();
        }
        else if (info.name == "AllianceJoin")
        {
            OnJoinCrewOpened();
        }
    }

}
