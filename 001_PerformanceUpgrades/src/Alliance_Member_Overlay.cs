/*
 * Shows an overlay to a player who belongs to the current alliance, switching among info, members
 * and help tabs and two options panels by opening, replacing and closing named windows on the
 * Screen layer. SetupWindow wires the tab clicks, picks the starting tab, subscribes to
 * window-stack and invite events and opens the background, and TeardownWindow undoes these steps.
 * SetState is the single path between tabs; it chooses the window call from the pair of old and
 * new states. _tabState records which windows are open, so teardown and Back can close the right
 * ones.
 */
using UnityEngine;


public class Alliance_Member_Overlay : Window
{
	/// <summary>
	/// OPTIONS_MEMBER and OPTIONS_LEADER are opened on top of the AllianceInfo window, so leaving
	/// either one must also account for the info window beneath.
	/// </summary>
	private enum ScreenState
    {
        INFO = 0,
        MEMBERS = 1,
        HELP = 2,
        OPTIONS_MEMBER = 3,
        OPTIONS_LEADER = 4
    }
    private ScreenState _tabState = ScreenState.INFO;
    private SelectableTab _myCrewTab;
    private SelectableTab _membersTab;
    private SelectableTab _helpCrewTab;
    private GameObject _helpNotification;

    private EB.Sparx.Alliance _alliance;

    /// <summary>
    /// Stays false until SetupWindow finishes, which lets the first SetState call run even when the
    /// requested state equals the starting INFO value.
    /// </summary>
    private bool _isInitialized = false;

    /// <summary>
    /// Looks up the enclosing Alliance_Screen each time it is read and yields null when that window
    /// is missing or is of another type, so every caller checks for null.
    /// </summary>
    private Alliance_Screen Parent
    {
        get
        {
            WindowManager.WindowInfo info = WindowManager.Instance.GetWindow(FastWindowLayer.Screen, "Alliance_Screen");
            Alliance_Screen parent = null;
            if (info != null)
            {
                parent = info.window as Alliance_Screen;
            }
            return parent;

        }
    }

    protected override void SetupWindow()
	{
        // With no current alliance the overlay hands off to OnLeave and returns before wiring
        // tabs, subscribing to events or setting _isInitialized.
        _alliance = EB.Sparx.Hub.Instance.AlliancesManager.DB.currentAlliance;
        if(_alliance == null)
        {
            OnLeave();
            return;
        }

        // Assign tab components and hook up to tab clicks       
		GameObject tab = EB.Util.GetObjectExactMatch(gameObject, "MyCrew_Tab");
        _myCrewTab = EB.Util.FindComponent<SelectableTab>(tab);
		GameObject button = EB.Util.FindComponent<BoxCollider>(tab).gameObject;
        UIEventListener.Get(button).onClick+= delegate(GameObject go)
        {
            SetState(ScreenState.INFO);
        };

        tab = EB.Util.GetObjectExactMatch(gameObject, "Members_Tab");
        _membersTab = EB.Util.FindComponent<SelectableTab>(tab);
        button = EB.Util.FindComponent<BoxCollider>(tab).gameObject;
        UIEventListener.Get(button).onClick+= delegate(GameObject go)
        {
            SetState(ScreenState.MEMBERS);
        };

        tab = EB.Util.GetObjectExactMatch(gameObject, "HelpCrew_Tab");
        // The help tab is looked up even when crew help is turned off, because SetState
        // null-checks all three tabs and the badge object lives under this tab.
        _helpCrewTab = EB.Util.FindComponent<SelectableTab>(tab);
        if(Tuning.Instance.EnableCrewHelp)
        {
            button = EB.Util.FindComponent<BoxCollider>(tab).gameObject;
            UIEventListener.Get(button).onClick+= delegate(GameObject go)
            {
                SetState(ScreenState.HELP);
            };
        }
        else
        {
            _helpCrewTab.SetEnabled(false);
        }

        _helpNotification = EB.Util.GetObjectExactMatch(tab, "Notification");


        // Pending help entries make help the opening tab instead of info.
        if(HasHelpNotification())
        {
            SetState(ScreenState.HELP);
        }
        else
        {
            SetState(ScreenState.INFO);
        }
        // Each subscription here is removed in TeardownWindow; a handler added without its
        // matching removal would leave the manager holding a delegate to this overlay after it
        // closes.
        WindowManager.Instance.StackChangeNotification += OnStackChange;
        WindowManager.Instance.Open(FastWindowLayer.Background, "Alliance_Member_Background");

        EB.Sparx.InvitesManager invitesManager = EB.Sparx.Hub.Instance.InvitesManager;
        invitesManager.OnInviteAccepted += UpdateInvite;
        invitesManager.OnInviteRejected += UpdateInvite;
        invitesManager.OnInviteRemoved += UpdateInvite;
        invitesManager.OnInviteUpdated += UpdateInvite;
        invitesManager.OnInviteAdded += UpdateInvite;
        UpdateNotification();
        _isInitialized = true;
    }



    protected override void TeardownWindow()
	{
        // Closes whatever the current state left open; the options states sit over AllianceInfo,
        // so both windows are closed for them.
        switch(_tabState)
        {
            case ScreenState.INFO:
                WindowManager.Instance.Close(FastWindowLayer.Screen, "AllianceInfo");
                break;
            case ScreenState.MEMBERS:
                WindowManager.Instance.Close(FastWindowLayer.Screen, "AllianceMembers");
                break;
            case ScreenState.HELP:
                WindowManager.Instance.Close(FastWindowLayer.Screen, "AllianceHelpRequests");
                break;
            case ScreenState.OPTIONS_MEMBER:
                WindowManager.Instance.Close(FastWindowLayer.Screen, "AllianceOptionsMember");
                WindowManager.Instance.Close(FastWindowLayer.Screen, "AllianceInfo");
                break;
            case ScreenState.OPTIONS_LEADER:
                WindowManager.Instance.Close(FastWindowLayer.Screen, "AllianceOptionsLeader");
                WindowManager.Instance.Close(FastWindowLayer.Screen, "AllianceInfo");
                break;
        }

        WindowManager.Instance.StackChangeNotification -= OnStackChange;

        EB.Sparx.InvitesManager invitesManager = EB.Sparx.Hub.Instance.InvitesManager;
        invitesManager.OnInviteAccepted -= UpdateInvite;
        invitesManager.OnInviteRejected -= UpdateInvite;
        invitesManager.OnInviteRemoved -= UpdateInvite;
        invitesManager.OnInviteUpdated -= UpdateInvite;
        invitesManager.OnInviteAdded -= UpdateInvite;

        WindowManager.Instance.Close(FastWindowLayer.Background, "Alliance_Member_Background");
    }

    /// <summary>
    /// Back from an options panel returns to the info tab; from any other tab it asks the parent
    /// screen to close, and does nothing if no parent is found.
    /// </summary>
    public override void OnBackClicked()
    {
        if(_tabState == ScreenState.OPTIONS_MEMBER || _tabState == ScreenState.OPTIONS_LEADER)
        {
            SetState(ScreenState.INFO);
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
    /// Runs when the state changes, or on the first call before setup ends; repeating the current
    /// state later does nothing. Tab highlights are set first, then a nested switch on the old
    /// _tabState picks the window call, and _tabState is assigned last so that switch still sees
    /// the previous value.
    /// </summary>
    private void SetState(ScreenState state)
    {
		if (_myCrewTab == null || _membersTab == null || _helpCrewTab == null)
		{
			EB.Debug.LogError("Something is null...");
			return;
		}

        if (!_isInitialized || state != _tabState)
        {
            _myCrewTab.SetSelected((state == ScreenState.INFO) || ((state == ScreenState.OPTIONS_MEMBER) || (state == ScreenState.OPTIONS_LEADER)));
            _membersTab.SetSelected(state == ScreenState.MEMBERS);
            _helpCrewTab.SetSelected(state == ScreenState.HELP);

            switch(state)
            {
                case ScreenState.INFO:
                    AllianceInfo.InitInfo infoInitData = new AllianceInfo.InitInfo();
                    // The info window calls OnOptions through this callback to open the panel that
                    // matches the local member's entitlements.
                    infoInitData.selectCallback = OnOptions;
                    WindowManager.WindowInitInfo infoInit = new WindowManager.WindowInitInfo();
                    infoInit.data = infoInitData;
                    // Returning from options only closes the options window, leaving the
                    // AllianceInfo beneath it; from members or help the current window is
                    // replaced; the default branch covers the first call, when no tab window is
                    // open yet.
                    switch(_tabState)
                    {
                        case ScreenState.OPTIONS_MEMBER:
                            WindowManager.Instance.Close(FastWindowLayer.Screen, "AllianceOptionsMember");
                            break;
                        case ScreenState.OPTIONS_LEADER:
                            WindowManager.Instance.Close(FastWindowLayer.Screen, "AllianceOptionsLeader");
                            break;
                        case ScreenState.MEMBERS:
                            WindowManager.Instance.Replace(FastWindowLayer.Screen, "AllianceInfo", infoInit);
                            break;
                        case ScreenState.HELP:
                            WindowManager.Instance.Replace(FastWindowLayer.Screen, "AllianceInfo", infoInit);
                            break;
                        default:
                            WindowManager.Instance.Open(FastWindowLayer.Screen, "AllianceInfo", infoInit);
                            break;
                    }
                    break;
                // Options panels are opened over AllianceInfo rather than replacing it, and report
                // leaving through OnLeave.
                case ScreenState.OPTIONS_MEMBER:
                    AllianceOptionsMember.InitInfo memberInitData = new AllianceOptionsMember.InitInfo();
                    memberInitData.leaveCallback = OnLeave;
                    WindowManager.WindowInitInfo memberInit = new WindowManager.WindowInitInfo();
                    memberInit.data = memberInitData;
                    WindowManager.Instance.Open(FastWindowLayer.Screen, "AllianceOptionsMember", memberInit);
                    break;
                case ScreenState.OPTIONS_LEADER:
                    AllianceOptionsLeader.InitInfo leaderInitData = new AllianceOptionsLeader.InitInfo();
                    leaderInitData.leaveCallback = OnLeave;
                    WindowManager.WindowInitInfo leaderInit = new WindowManager.WindowInitInfo();
                    leaderInit.data = leaderInitData;
                    WindowManager.Instance.Open(FastWindowLayer.Screen, "AllianceOptionsLeader", leaderInit);
                    break;
                case ScreenState.MEMBERS:
                    // From an options state the callback also closes the AllianceInfo left
                    // beneath; for example INFO, then OPTIONS_LEADER, then MEMBERS issues a
                    // Replace for AllianceMembers followed by a Close of AllianceInfo.
                    switch(_tabState)
                    {
                        case ScreenState.INFO:
                            WindowManager.Instance.Replace(FastWindowLayer.Screen, "AllianceMembers");
                            break;
                        case ScreenState.OPTIONS_MEMBER:
                            WindowManager.Instance.Replace(FastWindowLayer.Screen, "AllianceMembers", null, delegate(WindowManager.WindowInfo obj)
                            {
                                WindowManager.Instance.Close(FastWindowLayer.Screen, "AllianceInfo");
                            });
                            break;
                        case ScreenState.OPTIONS_LEADER:
                            WindowManager.Instance.Replace(FastWindowLayer.Screen, "AllianceMembers", null, delegate(WindowManager.WindowInfo obj)
                            {
                                WindowManager.Instance.Close(FastWindowLayer.Screen, "AllianceInfo");
                            });
                            break;
                        case ScreenState.HELP:
                            WindowManager.Instance.Replace(FastWindowLayer.Screen, "AllianceMembers");
                            break;
                    }
                    break;

                case ScreenState.HELP:
                    switch(_tabState)
                    {
                        case ScreenState.INFO:
                            // During SetupWindow no info window has been opened yet, so there is
                            // nothing to replace and the help window is opened instead.
                            if(_isInitialized)
                            {
                                WindowManager.Instance.Replace(FastWindowLayer.Screen, "AllianceHelpRequests");
                            }
                            else
                            {
                                WindowManager.Instance.Open(FastWindowLayer.Screen, "AllianceHelpRequests");
                            }
                            break;
                        case ScreenState.OPTIONS_MEMBER:
                            WindowManager.Instance.Replace(FastWindowLayer.Screen, "AllianceHelpRequests", null, delegate(WindowManager.WindowInfo obj)
                            {
                                WindowManager.Instance.Close(FastWindowLayer.Screen, "AllianceInfo");
                            });
                            break;
                        case ScreenState.OPTIONS_LEADER:
                            WindowManager.Instance.Replace(FastWindowLayer.Screen, "AllianceHelpRequests", null, delegate(WindowManager.WindowInfo obj)
                            {
                                WindowManager.Instance.Close(FastWindowLayer.Screen, "AllianceInfo");
                            });
                            break;
                        case ScreenState.MEMBERS:
                            WindowManager.Instance.Replace(FastWindowLayer.Screen, "AllianceHelpRequests");
                            break;
                        default:
                            WindowManager.Instance.Open(FastWindowLayer.Screen, "AllianceHelpRequests");
                            break;
                    }
                    break;
            }
            EB.Debug.Log("tab state is: " + _tabState);

            _tabState = state;
        }
    }

    /// <summary>
    /// Picks the leader panel when the local member holds either the "change_msg" or "change_pub"
    /// entitlement, otherwise the member panel; without an alliance or local member nothing
    /// happens.
    /// </summary>
    private void OnOptions()
    {
        if(_alliance != null && _alliance.GetLocalMember() != null)
        {
            if(_alliance.GetLocalMember().HasEntitlement("change_msg") || _alliance.GetLocalMember().HasEntitlement("change_pub"))
            {
                SetState(ScreenState.OPTIONS_LEADER);
            }
            else
            {
                SetState(ScreenState.OPTIONS_MEMBER);
            }
        }
    }

    /// <summary>
    /// Called when setup finds no alliance and when an options panel reports leaving; the parent
    /// screen is told the status changed and every window gets the "OnLeaveCrew" broadcast.
    /// </summary>
    void OnLeave()
    {
        Alliance_Screen parent = Parent;
        if(parent != null)
        {
            parent.OnAllianceStatusChanged();
        }

        WindowManager.Instance.BroadcastToWindows("OnLeaveCrew", null);
    }


    /// <summary>
    /// Hides the whole overlay while some other window tops the Screen layer and shows it again
    /// once one of its five tab windows is on top; events for other layers, or an empty Screen
    /// layer, leave visibility unchanged.
    /// </summary>
    public void OnStackChange(WindowManager.WindowLayer layer)
    {
        // Let's show only when alliance scren is back on top
        if (layer == FastWindowLayer.Screen)
        {
            WindowManager.WindowInfo info = WindowManager.Instance.Peek(FastWindowLayer.Screen);
            if (info != null)
            {
                if (info.name != "AllianceHelpRequests" &&
                    info.name != "AllianceInfo" &&
                    info.name != "AllianceMembers" &&
                    info.name != "AllianceOptionsLeader" &&
                    info.name != "AllianceOptionsMember"
                    )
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
    /// Every invite event is handled the same way: the badge is recounted from the full lists
    /// rather than adjusted by the one invite passed in.
    /// </summary>
    void UpdateInvite(EB.Sparx.Invite invite)
    {
        UpdateNotification();
    }

    /// <summary>
    /// Counts entries whose category is "help" across both the invites and requests lists; for
    /// example two help invites plus one help request give a label of 3 and a visible badge, while
    /// a count of zero hides it.
    /// </summary>
    void UpdateNotification()
    {
        int invitesCount = 0;

        EB.Sparx.InvitesManager invitesManager = EB.Sparx.Hub.Instance.InvitesManager;
        foreach (EB.Sparx.Invite invite in invitesManager.invites)
        {
            if (invite.category == "help")
            {
                invitesCount++;
            }
        }

        foreach (EB.Sparx.Invite invite in invitesManager.requests)
        {
            if (invite.category == "help")
            {
                invitesCount++;
            }
        }

        EB.UIUtils.SetLabelContents(_helpNotification, "NotificationLabel", invitesCount, true);
        NGUITools.SetActive(_helpNotification, invitesCount > 0);
    }

    /// <summary>
    /// The "UpdateNotification" broadcast triggers a recount, and every event, that one included,
    /// is still passed on to the base handler.
    /// </summary>
    public override void HandleBroadcastEvent(string eventName, object parameter)
    {
        if(eventName == "UpdateNotification")
        {
            UpdateNotification();
        }
        base.HandleBroadcastEvent(eventName, parameter);
    }

    /// <summary>
    /// Uses the same test as UpdateNotification but stops at the first "help" entry in either list;
    /// it only decides the opening tab.
    /// </summary>
    bool HasHelpNotification()
    {
        EB.Sparx.InvitesManager invitesManager = EB.Sparx.Hub.Instance.InvitesManager;
        foreach (EB.Sparx.Invite invite in invitesManager.invites)
        {
            if (invite.category == "help")
            {
                return true;
            }
        }

        foreach (EB.Sparx.Invite invite in invitesManager.requests)
        {
            if (invite.category == "help")
            {
                return true;
            }
        }

        return false;
    }

}
