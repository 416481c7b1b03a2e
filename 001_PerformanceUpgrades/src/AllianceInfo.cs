/*
 * Shows the current alliance's details, its activity log and a crew battle countdown banner inside
 * the alliance member overlay. SetupWindow reads InitInfo from the window's init data, registers
 * for chat updates and wires the options button to InitInfo.selectCallback. It then fills the
 * card, the activity log and the banner in that order, and assigns AlliancesManager's member and
 * alliance delegates. TeardownWindow unregisters from chat and sets those delegates back to null.
 * Chat updates and alliance events rebuild the log, and Update re-ticks the banner countdown once
 * EB.Time.Now has advanced.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using FF7;
using EB.Sparx;
using Chat;

//  AllianceInfo
// ---------------------------------------------
public class AllianceInfo : Window, EB.Sparx.ChatListener
{
    /// <summary>
    /// Set only when the init data carries an InitInfo; while it is null, the options button does
    /// nothing.
    /// </summary>
    private AllianceInfo.InitInfo _initInfo;
    private Window                _allianceTabs;
    private AllianceCardItem      _detailsAllianceCardItem;
    private DynamicScrollView     _dynamicScrollView;
    private ChatRoom              _chatRoom;
    private UIScrollView          _uiScrollView;


    // banner
    private int             _bannerDisplayTime;
    /// <summary>
    /// Time of the last banner refresh; Update compares against it to throttle refreshes.
    /// </summary>
    private int             _lastBannerUpdateTime;

    private GameObject      _bannerDescriptionLabel;
    private GameObject      _bannerTimerLabel;


    //
    public class InitInfo
    {
        public EB.Action selectCallback;
    }

    /// <summary>
    /// The banner labels are looked up here, before SetupWindow calls InitializeBanner, which uses
    /// them.
    /// </summary>
    void Awake()
    {
        // get all needed variables
        GameObject bannerAd = EB.Util.GetObjectExactMatch(gameObject, "CrewBattleAd");
        _bannerDescriptionLabel = EB.Util.GetObjectExactMatch(bannerAd, "DescriptionLabel");
        _bannerTimerLabel = EB.Util.GetObjectExactMatch(bannerAd, "TimerLabel");
    }

    protected override void SetupWindow( )
    {
        // extact init info
        if( this.windowInfo != null && 
            this.windowInfo.initData != null &&
            this.windowInfo.initData.data != null )
        {
            // If the data is some other type, the 'as' cast leaves _initInfo null rather than
            // throwing.
            _initInfo = this.windowInfo.initData.data as InitInfo;
        }
        else
        {
            // Without init data, the top bar overlay is opened and this window is closed; setup
            // still continues below.
            WindowManager.Instance.Open( FastWindowLayer.Overlay, "TopBar_Overlay", null, null, false );
            CloseWindow( );
        }

        if( Chat.ChatListener.Instance != null )
        {
            // Registration is conditional, and TeardownWindow unregisters under the same check.
            Chat.ChatListener.Instance.Register(this);
        }

        // Scroll view that UpdateAutoScroll resets to the top-left.
        _uiScrollView = EB.Util.FindComponent<UIScrollView>(gameObject);

        // extract Parent tabs
        WindowManager.WindowInfo windowInfo = WindowManager.Instance.GetWindow( FastWindowLayer.Overlay, "Alliance_Member_Overlay");
        if( windowInfo != null )
        {
            _allianceTabs = windowInfo.window;
        }

        // Find Components
        _detailsAllianceCardItem = EB.Util.FindComponent<AllianceCardItem>( gameObject );
        GameObject optionsBtn = EB.Util.GetObjectExactMatch(this.gameObject, "Options_Button");
        if( optionsBtn != null )
        {
            // Clicks are taken from the object that carries the BoxCollider found for the button.
            GameObject box = EB.Util.FindComponent<BoxCollider>( optionsBtn ).gameObject;

            UIEventListener listener = UIEventListener.Get(box);
            if( listener != null )
            {
                listener.onClick += (GameObject go) => 
                { 
                    if( _initInfo != null ) { _initInfo.selectCallback.Invoke(); }
                };
            }
        }

        // Order matters here: InitializeAllianceData sets _chatRoom, which GetActivityData inside
        // InitializeActivityLog reads.
        InitializeAllianceData( );
        InitializeActivityLog( );
        InitializeBanner( );

        // Plain assignment replaces any handler set before, and TeardownWindow sets each one back
        // to null. Member events and local-user events all end in AllianceUpdateHandler.
        Hub.Instance.AlliancesManager.OnMemberKicked = new AlliancesManager.AllianceEventDel( AllianceUpdateHandler );
        Hub.Instance.AlliancesManager.OnMemberJoined = new AlliancesManager.AllianceEventDel( AllianceUpdateHandler );
        Hub.Instance.AlliancesManager.OnMemberLeft = new AlliancesManager.AllianceEventDel( AllianceUpdateHandler );
        Hub.Instance.AlliancesManager.OnLocalUserAllianceUpdated = new AlliancesManager.AllianceLocalUserEventDel( LocalAllianceUpdateHandler );
        Hub.Instance.AlliancesManager.OnMemberUpdated = new AlliancesManager.AllianceEventDel( AllianceUpdateHandler );
    }


    protected override void TeardownWindow()
    {
        if( Chat.ChatListener.Instance != null )
        {
            Chat.ChatListener.Instance.Unregister(this);
        }

        // Remove delegates
        Hub.Instance.AlliancesManager.OnMemberKicked = null;
        Hub.Instance.AlliancesManager.OnMemberJoined = null;
        Hub.Instance.AlliancesManager.OnMemberLeft = null;
        Hub.Instance.AlliancesManager.OnMemberUpdated = null;
        Hub.Instance.AlliancesManager.OnLocalUserAllianceUpdated = null;

        base.TeardownWindow();
    }

    public override void OnBackClicked( )
    {
        if( _allianceTabs != null )
        {
            _allianceTabs.OnBackClicked( );
        }
    }

    /// <summary>
    /// On re-entry, only the alliance card and chat room are reloaded; the activity log is not
    /// rebuilt here.
    /// </summary>
    public override void WindowReEntry( )
    {
        InitializeAllianceData( );
        base.WindowReEntry( );
    }


    //
    // private
    //

    void InitializeAllianceData( )
    {
        // When the DB or the current alliance is missing, the card keeps its previous data; a
        // missing alliance is logged as an error.
        AlliancesDB db = Hub.Instance.AlliancesManager.DB;
        
        if( db != null )
        {
            EB.Sparx.Alliance alliance = Hub.Instance.AlliancesManager.DB.currentAlliance;
            if( alliance != null )
            {
                AllianceCardItem.ItemData data = new AllianceCardItem.ItemData( );

                data.alliance = alliance;
                data.division = 0;
                // Falls back to 0 when the alliance config is absent.
                data.MaxMembers = db.config != null ? db.config.membership_max : 0;

                EB.UIUtils.SetLabelContents( this.gameObject, "Region", alliance.localizedCountry, true );

                _detailsAllianceCardItem.SetData( data );
                _detailsAllianceCardItem.SetEnabled( false );

                GameObject seasonDetails = EB.Util.GetObjectExactMatch(this.gameObject, "SeasonDetails");

                EB.UIUtils.SetLabelContents(this.gameObject, "TagLabel", alliance.tag, true);
                EB.UIUtils.SetLabelContents(seasonDetails, "FinishedLabel", UnityEngine.Random.Range(1, 1000).ToString(), true);
                EB.UIUtils.SetLabelContents(seasonDetails, "RateLabel", UnityEngine.Random.Range(0, 10000).ToString(), true);
                EB.UIUtils.SetLabelContents(this.gameObject, "MessageLabel", alliance.msg, false);

                // The room is looked up by the alliance's activity room name. If it is null,
                // GetActivityData yields an empty log.
                _chatRoom = Hub.Instance.ChatManager.GetRoomByFriendlyName(alliance.GetActivityRoomName());
            }
            else
            {
                Debug.LogError("Not in an alliance" );
            }
        }
    }

    /// <summary>
    /// Rebinds the data and callback and calls Initialize every time, because AllianceUpdateHandler
    /// calls it again on member changes. It then resets the scroll position.
    /// </summary>
    void InitializeActivityLog( )
    {
        GameObject scrollView = EB.Util.GetObjectExactMatch( this.gameObject, "DynamicScrollView" );
        _dynamicScrollView = EB.Util.FindComponent<DynamicScrollView>( scrollView );

        _dynamicScrollView.itemData = GetActivityData();
        _dynamicScrollView.assignItemData = EB.SafeAction.Wrap<GameObjectItemPool.Item>( this, HandleActivityDataAssignment );
        _dynamicScrollView.Initialize( );

        UpdateAutoScroll();
    }

    /// <summary>
    /// Wraps each chat item in room order, then reverses the list so the last item in the room list
    /// comes first. It returns an empty list when the room or its list is null.
    /// </summary>
    List<Chat.ChatItem.ItemData> GetActivityData()
    {
        List< Chat.ChatItem.ItemData > itemData = new List<Chat.ChatItem.ItemData>();

        if (_chatRoom != null && _chatRoom.list != null)
        {
            foreach( EB.Sparx.ChatItem item in _chatRoom.list)
            {
                Chat.ChatItem.ItemData data = new Chat.ChatItem.ItemData();

                data.data = item;

                itemData.Add(data);
            }
        }

        // Example: room items [a, b, c] become rows [c, b, a].
        itemData.Reverse();

        return itemData;
    }

    void HandleActivityDataAssignment( GameObjectItemPool.Item item )
    {
        Chat.ChatItem scrollItem = EB.Util.FindComponent<Chat.ChatItem>(item.gameObject);
        Chat.ChatItem.ItemData itemData = item.data as Chat.ChatItem.ItemData;

        scrollItem.SetData( itemData );
        scrollItem.OnClickCallback = OnActivityClicked;
        scrollItem.OnOptionsCallback = OpenActionPanel;
    }

    /// <summary>
    /// Acts only on items whose eventName attribute contains "car-acquired". It opens the car popup
    /// with a localization id built from the name attribute; for example, name "x" gives
    /// "car_attribute_x".
    /// </summary>
    void OnActivityClicked( Chat.ChatItem.ItemData data, Chat.ChatItem item  )
    {
        string eventName = EB.Dot.String( "eventName", data.data.attributes, string.Empty );

        if( !string.IsNullOrEmpty(eventName) && eventName.Contains( "car-acquired" ) )
        {
            string carName = EB.Dot.String( "name", data.data.attributes, string.Empty );

            string carLocalizedStringId = "car_attribute_" + carName;

            string sourceTemplate = data.data.filtered;

            CrewViewCar_Popup.Open(  carLocalizedStringId, data.data.callToActionUrl, sourceTemplate );
        }
    }

    /// <summary>
    /// Opens the chat actions tooltip only when one is not already on the tooltip layer stack, so
    /// repeated option taps don't stack panels.
    /// </summary>
    private void OpenActionPanel(Chat.ChatItem.ItemData itemData, Transform chatItemTrans) 
    {
        if (!WindowManager.Instance.IsInStack(FastWindowLayer.Tooltip, "ChatActionsPanel_ToolTip"))
        {
            Chat.ChatPlayerActions.Open(itemData.data, chatItemTrans, false, false, null, null);
        }
        else
        {
            Debug.Log("Tooltip already open");
        }
    }

    
    /// <summary>
    /// A lighter refresh than InitializeActivityLog: it swaps the data and recreates the view
    /// without rebinding callbacks or resetting the scroll. It is skipped if the log was never
    /// initialized.
    /// </summary>
    void RefreshActivityLog( )
    {
        if( _dynamicScrollView != null )
        {
            _dynamicScrollView.itemData = GetActivityData();
            _dynamicScrollView.RecreateScrollView(false);
        }
    }

    void UpdateAutoScroll( )
    {
        // reset the scroll position
        _uiScrollView.contentPivot = UIWidget.Pivot.TopLeft;
        _uiScrollView.ResetPosition( );
    }

    /// <summary>
    /// Shows both labels when DoInitBanner finds an upcoming or running event; otherwise it hides
    /// them and stores -1. Either way it then writes the timer text.
    /// </summary>
    void InitializeBanner()
    {
        List<FF7.CrewBattleEvent> events = FF7.CrewBattleEvent.GetMainEvents(true);

        if (DoInitBanner(events))
        {
            _bannerDescriptionLabel.SetActive(true);
            _bannerTimerLabel.SetActive(true);
        }
        else
        {
            _bannerDescriptionLabel.SetActive(false);
            _bannerTimerLabel.SetActive(false);
            _bannerDisplayTime = -1;
        }

        UpdateBannerTime();
    }

    /// <summary>
    /// Looks at the first event. If it hasn't started, the banner counts down to its start; if it
    /// is running, to its end; if it has ended, it is removed from the passed list and the next
    /// event is tried. Example with Now=100: Start 150 gives target 150 "starts in"; Start 50 and
    /// End 200 gives 200 "ends in"; End 90 drops the event. Returns false once the list is empty.
    /// </summary>
    bool DoInitBanner(List<FF7.CrewBattleEvent> events)
    {
        if (events.Count > 0)
        {
            int endTime = events[0].End - EB.Time.Now;
            int startTimeTime = events[0].Start - EB.Time.Now;

            if (startTimeTime > 0)
            {
                _bannerDisplayTime = events[0].Start;
                EB.UIUtils.SetLabelContents(_bannerDescriptionLabel, "DescriptionLabel", "ID_UI_CREW_BATTLE_STARTS_IN", true);
                return true;
            }
            else
            {
                if (endTime > 0)
                {
                    _bannerDisplayTime = events[0].End;
                    EB.UIUtils.SetLabelContents(_bannerDescriptionLabel, "DescriptionLabel", "ID_UI_CREW_BATTLE_ENDS_IN", true);
                    return true;
                }
                else  // remove it, then use recursion to check the next entry
                {
                    events.Remove(events[0]);
                    return DoInitBanner(events);
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Writes the remaining time while it is zero or more; once it is negative, stores -1 so Update
    /// reselects an event. The check time is recorded either way. Example: target 160 at Now 100
    /// shows 60, formatted.
    /// </summary>
    void UpdateBannerTime()
    {
        int duration = _bannerDisplayTime - EB.Time.Now;
        if (duration >= 0)
        {
            EB.UIUtils.SetLabelContents(_bannerTimerLabel, "TimerLabel", FastUtils.FormatDuration(duration, true, true), true);
        }
        else
        {
            _bannerDisplayTime = -1;
        }

        _lastBannerUpdateTime = EB.Time.Now;
    }

    /// <summary>
    /// Banner work runs only once EB.Time.Now is at least 1 past the last check. While no event is
    /// shown, each such tick calls InitializeBanner again.
    /// </summary>
    void Update()
    {
        // check if I need to update event string
        if (EB.Time.Now - _lastBannerUpdateTime >= 1)
        {
            UpdateBannerTime();

            if (_bannerDisplayTime < 0)
            {
                InitializeBanner();
            }
        }
    }


    //
    // Delegates
    //

    void LocalAllianceUpdateHandler( EB.Sparx.Alliance alliance )
    {
        // Passes a null member; AllianceUpdateHandler uses neither argument.
        AllianceUpdateHandler( null, alliance );
    }

    /// <summary>
    /// Any member or alliance change reloads the card and fully reinitializes the activity log.
    /// </summary>
    void AllianceUpdateHandler( EB.Sparx.AllianceMember member, EB.Sparx.Alliance alliance )
    {
        InitializeAllianceData( );
        InitializeActivityLog();
    }


    //
    // Chatlistener
    //

    public void OnChatEnabled( bool enabled ) { }
    public void OnConnected( ) { RefreshActivityLog( ); }
    public void OnDisconnected( string error ) { }

    /// <summary>
    /// Only updates on the current alliance activity channel refresh the log; other channels are
    /// ignored.
    /// </summary>
    public void OnUpdated( string channel ) 
    {
        if( _chatRoom != null && channel == _chatRoom.name)
        {
            RefreshActivityLog();
        }
    }

    /// <summary>
    /// Joining any channel refreshes the log, not only the alliance room.
    /// </summary>
    public void OnJoin( string channel ) { RefreshActivityLog( ); }
    public void OnLeave( string channel ) { }
}
