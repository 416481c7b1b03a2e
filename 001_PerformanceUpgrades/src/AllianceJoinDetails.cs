/*
 * Shows the details screen for an alliance the player is not in. It fills the card, tag, region
 * and emblem from the InitInfo passed in by the opener. It then asks the server for the alliance's
 * details and, on success, builds a member list grouped by rank for a DynamicScrollView. The join
 * button either confirms and calls JoinAlliance for a public alliance or sends a join request for
 * a private one. A busy blocker is added before the details and join calls and removed at the
 * start of their callbacks, and back presses are forwarded to the Alliance_NonMember_Overlay
 * window when it is open.
 */
using System.Collections.Generic;
using UnityEngine;
using SparxHub = EB.Sparx.Hub;
using AlliancesManager = EB.Sparx.AlliancesManager;

public class AllianceJoinDetails : Window
{
    /// <summary>
    /// Data the opener supplies through windowInfo.initData.data; allianceCallback runs only after
    /// a successful join.
    /// </summary>
    public class InitInfo
    {
        public AllianceCardItem.ItemData    selectedAllianceData;
        public EB.Action                    allianceCallback;
    }

    #region Private vars

    /// <summary>
    /// Set in SetupWindow; every later method reaches the selected alliance through it.
    /// </summary>
    private InitInfo                        _initInfo;

    //  Reference back to the tabs window so we can call back functions
    private Window                          _allianceTabs;

    private AllianceCardItem                _detailsAllianceCardItem;
    private UIPanel                         _memberListScrollViewPanel;
    private AllianceEmblem                  _emblem;

    #endregion

    public AllianceJoinDetails()
    {
    }

    //  Called from the base class window
    protected override void SetupWindow()
    {
        // Grab reference to the "Alliance_NonMember_Overlay" so we can call its BackClicked function
        var alliancesOverlayInfo = WindowManager.Instance.GetWindow( FastWindowLayer.Overlay, "Alliance_NonMember_Overlay" );
        // When the overlay is not found, _allianceTabs stays null and OnBackClicked does nothing.
        if( alliancesOverlayInfo != null )
        {
            _allianceTabs = alliancesOverlayInfo.window;
        }

        // Must run before Initialize, which reads the selected alliance from _initInfo.
        _initInfo = this.windowInfo.initData.data as InitInfo;

        Initialize();
    }

    #region Overriden functions - Window

    public override void OnBackClicked()
    {
        if( _allianceTabs != null ) {
            _allianceTabs.OnBackClicked();
        }
    }

    #endregion

    //  Hook up the card and grab gameobject references 
    private void Initialize()
    {
        #region Card -- extension of AllianceListItem without the buttons

        // Alliance Card
        _detailsAllianceCardItem = EB.Util.FindComponent<AllianceCardItem>( gameObject );
        // The card is filled only when both the component and the selected alliance data exist.
        if( _detailsAllianceCardItem != null && _initInfo.selectedAllianceData != null )
        {
            _detailsAllianceCardItem.SetData( _initInfo.selectedAllianceData );
        }


        // Join Details (moved from Alliance list screen)
        GameObject joinButton = EB.Util.GetObjectExactMatch(gameObject, "Join_Button");
        SharedComponentButtonInputHandler controllerInputHandler = EB.Util.FindComponent<SharedComponentButtonInputHandler>(joinButton);
        var boxCollider = EB.Util.FindComponent<BoxCollider>(joinButton);
        // The click handler goes on the object that carries the BoxCollider, the object that
        // receives the click events.
        GameObject go = boxCollider.gameObject;
        UIEventListener.Get(go).onClick += (GameObject go2) =>
            {
                // Public alliances are joined after a Yes/No confirm, where index 0 is Yes,
                // matching the order of the button array; private ones get a join request instead.
                if( _initInfo.selectedAllianceData.alliance.IsPublic() )
                {
                    Generic_Popup.Open( "ID_UI_CREW_JOIN", "ID_UI_CREW_JOIN_CONFIRM", true, new string[] {"ID_UI_YES", "ID_UI_NO"}, EB.SafeAction.Wrap(this, (int btnIdx) => {
                            if( btnIdx == 0 ) {
                                this.OnJoin();
                            }
                        })
                    );
                }
                else
                {
                    //  Attempt to REQUEST to join (is private)
                    SparxHub.Instance.AlliancesManager.RequestJoinAlliance(_initInfo.selectedAllianceData.alliance.aid, EB.SafeAction.Wrap<string, string, EB.Sparx.AlliancesDB>(this, this.OnRequest));
                }
            };

        // Gameobject containing all of season details
        GameObject seasonDetails = EB.Util.GetObjectExactMatch(gameObject, "SeasonDetails");

        EB.UIUtils.SetLabelContents(gameObject, "TagLabel" , _initInfo.selectedAllianceData.alliance.tag, true);

        //  Last week results :  data doesn't currently exist so fill with dummy data
        EB.UIUtils.SetLabelContents(seasonDetails, "FinishedLabel" , UnityEngine.Random.Range(1, 1000).ToString(), true);
        EB.UIUtils.SetLabelContents(seasonDetails, "RateLabel" , UnityEngine.Random.Range(0, 10000).ToString(), true);
        //  Country Region
        EB.UIUtils.SetLabelContents(gameObject, "Region" , _initInfo.selectedAllianceData.alliance.localizedCountry, true);

        // Setup Emblem
        _emblem = EB.Util.FindComponent<AllianceEmblem>(gameObject);
        AllianceEmblemHelper.Recipe recipe = new AllianceEmblemHelper.Recipe( _initInfo.selectedAllianceData.alliance.data );
        _emblem.Initialize( recipe, -1 );

        #endregion

        #region Membership List

        // Input stays blocked until OnAllianceDetails removes this blocker, which it does on both
        // success and error.
        BusyBlockerManager.Instance.AddBlocker(FastBlockerFlag.ServerTransaction, null);
        // The db passed back is not used; the member list is read later from
        // selectedAllianceData.alliance.members.
        SparxHub.Instance.AlliancesManager.GetAllianceDetails( _initInfo.selectedAllianceData.alliance.aid, EB.SafeAction.Wrap<string, EB.Sparx.AlliancesDB>(this, this.OnAllianceDetails) );
        #endregion
    }

    /// <summary>
    /// Called after details have been pulled
    /// </summary>
    /// <param name="err"></param>
    /// <param name="db"></param>
    private void OnAllianceDetails( string err, EB.Sparx.AlliancesDB db )
    {
        // Removed before the error check so the blocker clears whether or not the call failed.
        BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.ServerTransaction, null);
        if( string.IsNullOrEmpty( err ) )
        {
            InitializeMembers();
        }
        else
        {
            WindowManager.Instance.ShowError( err, null );
        }
    }


    /// <summary>
    /// Called when the server has replied to a request to join
    /// </summary>
    /// <param name="err">server error</param>
    /// <param name="locErr">the localized version of the error</param>
    /// <param name="db"></param>
    private void OnRequest( string err, string locErr, EB.Sparx.AlliancesDB db )
    {
        // Success needs both strings empty; on failure the localized text is shown if present,
        // otherwise the raw server error.
        if (string.IsNullOrEmpty(err) && string.IsNullOrEmpty(locErr))
        {
            Generic_Popup.Open("ID_UI_CREW_REQUEST_TITLE", "ID_UI_CREW_REQUEST_BODY", true, new string[] { "ID_UI_COMMON_OK" }, null);
        }
        else
        {
            WindowManager.Instance.ShowError( string.IsNullOrEmpty(locErr) ? err : locErr, null );
        }
    }

    /// <summary>
    /// Hook up vars for the dynamic scrolling list
    /// </summary>
    private void InitializeMembers()
    {
        var go = EB.Util.GetObjectExactMatch(gameObject, "DynamicScrollView");
        var _dynamicScrollView = EB.Util.FindComponent<DynamicScrollView>(go);
        _memberListScrollViewPanel = EB.Util.FindComponent<UIPanel>(go);
        // The item data and the assignment callback are both set before the scroll view's
        // Initialize is called.
        _dynamicScrollView.itemData = GetAllianceMemberData();
        _dynamicScrollView.assignItemData = EB.SafeAction.Wrap<GameObjectItemPool.Item>(this, this.HandleMemberItemDataAssignment);
        _dynamicScrollView.Initialize();
    }

    /// <summary>
    /// Build the list of members so the dynamic scroller can handle display
    /// </summary>
    /// <returns></returns>
    private List<AllianceMemberListItem.ItemData> GetAllianceMemberData()
    {
        // Builds a flat list: for each rank, a header entry (IsPlayer false), then that rank's
        // members. Example: ranks admin and member, with A at member and B at admin, gives [admin
        // header, B, member header, A].
        List<AllianceMemberListItem.ItemData> retList = new List<AllianceMemberListItem.ItemData>();

        List<EB.Sparx.AllianceMember> allianceMembers   = _initInfo.selectedAllianceData.alliance.members;
        // This is the manager's own config list, so the Sort below reorders it in place and the
        // new order persists for other readers.
        List<EB.Sparx.AllianceRank> ranks               = SparxHub.Instance.AlliancesManager.DB.config.ranks;

        // Sort such that admin is first in list
        ranks.Sort( AllianceMembers.SortRank );

        foreach( EB.Sparx.AllianceRank alliRank in ranks )
        {
            //  Seperator (label) entry for the rank
            AllianceMemberListItem.ItemData rankHeader;
            rankHeader = new AllianceMemberListItem.ItemData();
            rankHeader.IsPlayer     = false;
            rankHeader.RankName     = alliRank.name;
            retList.Add( rankHeader );
            //  Player Entries for the rank
            foreach( EB.Sparx.AllianceMember alliMember in allianceMembers )
            {
                // Members whose rank matches no configured rank name are not listed, while a rank
                // with no members still gets its header.
                if( alliMember.rank == alliRank.name )
                {
                    AllianceMemberListItem.ItemData membersEntry;
                    membersEntry = new AllianceMemberListItem.ItemData();
                    membersEntry.IsPlayer                                       = true;
                    membersEntry.PointRate                                      = UnityEngine.Random.Range( 10, 1000 );                         // Consider moving (changes constantly)
                    // Time elapsed since last login; AllianceMemberListItem.SetData reads this
                    // value as seconds.
                    membersEntry.LastTime                                       = EB.Time.Now - alliMember.lastLogin;
                    // Both flags are false, so rows on this screen show no edit state.
                    membersEntry.CanEdit                                        = false;
                    membersEntry.IsEditing                                      = false;
                    membersEntry.AllianceMember                                 = alliMember;
                    retList.Add( membersEntry );
                }
            }
        }
        return retList;
    }

    /// <summary>
    /// Assignment callback for the scroll view: binds the pooled row's data to its
    /// AllianceMemberListItem and sets the row's click and options callbacks.
    /// </summary>
    private void HandleMemberItemDataAssignment( GameObjectItemPool.Item item )
    {
        var itemComponent = EB.Util.FindComponent<AllianceMemberListItem>(item.gameObject);
        var memberData = item.data as AllianceMemberListItem.ItemData;
        itemComponent.SetData(memberData);
        itemComponent.OnClickCallback = EB.SafeAction.Wrap(this, () =>
            {
                Debug.LogWarning("Clicking doesn't do anything right now");
            });
        // Assigned with =, replacing any options handler left from an earlier use of the same row.
        itemComponent.OnOptionsCallback = OpenActionPanel;
    }

    private void OpenActionPanel( AllianceMemberListItem.ItemData itemData, Transform itemTrans )
    {
        // The player-actions tooltip opens only when it is not already in the tooltip stack, so
        // repeated taps don't open more copies.
        if (!WindowManager.Instance.IsInStack(FastWindowLayer.Tooltip, "ChatActionsPanel_ToolTip"))
        {
            Chat.ChatPlayerActions.Open(itemData.AllianceMember.uid, itemTrans, null);
        }
        else
        {
            Debug.Log("Tooltip already open");
        }
    }

    /// <summary>
    /// user clicked join button
    /// </summary>
    private void OnJoin()
    {
        // The blocker is removed at the start of the JoinAlliance callback, whatever the result.
        BusyBlockerManager.Instance.AddBlocker(FastBlockerFlag.ServerTransaction, null);

        //  Server side aid 
        SparxHub.Instance.AlliancesManager.JoinAlliance( _initInfo.selectedAllianceData.alliance.aid, EB.SafeAction.Wrap(this, (string err, EB.Sparx.AlliancesDB db) => {

            BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.ServerTransaction, null);

            if( string.IsNullOrEmpty( err ) )
            {
                if( _initInfo != null && _initInfo.allianceCallback != null ) {
                    _initInfo.allianceCallback();
                } else {
                    Debug.LogError("Callback not set");
                }
            }
            else
            {
                // Display error
                string locError;
                // alreadyInAlliance goes through the shared server-error localizer; other errors
                // look up ID_ERROR_ALLIANCE_ plus the upper-cased error (for example "full" looks
                // up ID_ERROR_ALLIANCE_FULL), falling back to the raw error text when no string
                // exists.
                if (err.Equals( "alreadyInAlliance" ))
                {
                    locError = FastUtils.LocalizeServerError(err);
                }
                else
                {
                    var lookupstring = "ID_ERROR_ALLIANCE_" + err.ToUpper();
                    if (!EB.Localizer.GetString(lookupstring, out locError))
                    {
                        locError = err;
                    }
                }
                WindowManager.Instance.ShowError( locError, null );
            }
        }));
    }
}
