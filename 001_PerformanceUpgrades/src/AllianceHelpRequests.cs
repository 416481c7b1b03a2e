/*
 * Shows the alliance help requests as a scrolling list inside the alliance member overlay and
 * keeps that list current. SetupWindow finds the parent tab window and fills the DynamicScrollView
 * from the invites manager's requests, keeping only those in the "help" category. It also
 * subscribes to the invite added, updated and removed events, and TeardownWindow removes those
 * same subscriptions. Each of those events, and each item click, goes through Refresh, which
 * rebuilds the whole list and recreates the scroll view. A "no requests" label is shown whenever
 * the list is empty.
 */
using EB.Sparx;
using FF7;
using System.Collections.Generic;
using UnityEngine;

//  AllianceHelpRequests
// ---------------------------------------------
public class AllianceHelpRequests : Window
{
    /// <summary>
    /// Parent tab window that back navigation is forwarded to; it stays null when the member
    /// overlay is not open.
    /// </summary>
    private Window 				_allianceTabs;
    private UIPanel             _requestListScrollViewPanel;
    private DynamicScrollView	_dynamicScrollView;

    private GameObject          _noRequestObj;

    protected override void SetupWindow( )
    {
        // Get parent
        WindowManager.WindowInfo windowInfo = WindowManager.Instance.GetWindow( FastWindowLayer.Overlay, "Alliance_Member_Overlay");
        if( windowInfo != null )
        {
            _allianceTabs = windowInfo.window;
        }

        // Initialize request scroll view
        GameObject scrollView = EB.Util.GetObjectExactMatch( this.gameObject, "DynamicScrollView" );
        _dynamicScrollView = EB.Util.FindComponent<DynamicScrollView>( scrollView );
        _requestListScrollViewPanel = EB.Util.FindComponent<UIPanel>( scrollView );

        // itemData and assignItemData are both set before Initialize, so the scroll view has its
        // rows and the callback that binds each pooled item when it builds.
        _dynamicScrollView.itemData = GetRequestData( );
        _dynamicScrollView.assignItemData = EB.SafeAction.Wrap<GameObjectItemPool.Item>( this, HandleRequestItemDataAssignment );
        _dynamicScrollView.Initialize( );

        _noRequestObj = EB.Util.GetObjectExactMatch( this.gameObject, "NoRequestLabel" );
        // The label is active only when there are no help requests; for example, zero "help"
        // invites shows it.
        NGUITools.SetActive( _noRequestObj, _dynamicScrollView.itemData.Count == 0 );

        // The same handlers are removed in TeardownWindow. Each handler ignores the invite it
        // receives and rebuilds the entire list.
        Hub.Instance.InvitesManager.OnInviteRemoved += OnInviteRemoved;
        Hub.Instance.InvitesManager.OnInviteUpdated += OnInviteUpdated;
        Hub.Instance.InvitesManager.OnInviteAdded += OnInviteAdded;
    }

    protected override void TeardownWindow()
    {
        Hub.Instance.InvitesManager.OnInviteRemoved -= OnInviteRemoved;
        Hub.Instance.InvitesManager.OnInviteUpdated -= OnInviteUpdated;
        Hub.Instance.InvitesManager.OnInviteAdded -= OnInviteAdded;
        base.TeardownWindow();
    }


    /// <summary>
    /// Back is delegated to the tab container; when that container wasn't found, back does nothing
    /// here.
    /// </summary>
    public override void OnBackClicked( )
    {
        if( _allianceTabs != null )
        {
            _allianceTabs.OnBackClicked( );
        }
    }

    /// <summary>
    /// Shows a non-empty error string through the window manager; on success it does nothing.
    /// </summary>
    void OnInvite( string err, InvitesManager inviteMan )
    {
        if (!string.IsNullOrEmpty(err))
        {
            WindowManager.Instance.ShowError(err);
        }
    }

    /// <summary>
    /// On success it broadcasts UpdateNotification to all windows and then rebuilds the list; on
    /// error it only shows the error.
    /// </summary>
    void OnLastInvite(string err, InvitesManager inviteMan)
    {
        if (!string.IsNullOrEmpty(err))
        {
            WindowManager.Instance.ShowError(err);
        }
        else
        {
            WindowManager.Instance.BroadcastToWindows("UpdateNotification");
            Refresh();
        }
    }

    /// <summary>
    /// Rebuilds from current invite data instead of patching single rows, so any add, update or
    /// removal is reflected, and the empty label is re-evaluated afterwards.
    /// </summary>
    public void Refresh() 
    {
        _dynamicScrollView.itemData = GetRequestData();
        _dynamicScrollView.RecreateScrollView(false);

        NGUITools.SetActive( _noRequestObj, _dynamicScrollView.itemData.Count == 0 );
    }

    /// <summary>
    /// Keeps invites in the manager's order and wraps only those whose category equals "help"
    /// exactly (a case-sensitive compare). If none match, it returns an empty list.
    /// </summary>
    List<AllianceHelpRequestItem.ItemData> GetRequestData()
    {
        List< AllianceHelpRequestItem.ItemData > itemData = new List<AllianceHelpRequestItem.ItemData>();

        List<Invite> requests = Hub.Instance.InvitesManager.requests;
        foreach (Invite invite in requests)
        {
            if ( invite.category == "help" )
            {
                AllianceHelpRequestItem.ItemData data = new AllianceHelpRequestItem.ItemData();

                data.Invite = invite;

                itemData.Add(data);
            }
        }

        return itemData;
    }

     /// <summary>
     /// Called by the scroll view for each pooled row it binds. Rows are reused, so the data and
     /// click callback are reassigned every time.
     /// </summary>
     void HandleRequestItemDataAssignment( GameObjectItemPool.Item item )
    {
        AllianceHelpRequestItem scrollItem = EB.Util.FindComponent<AllianceHelpRequestItem>(item.gameObject);

        AllianceHelpRequestItem.ItemData itemData = item.data as AllianceHelpRequestItem.ItemData;

        scrollItem.SetData( itemData );
        scrollItem.OnClickCallback = EB.SafeAction.Wrap( this, ( ) => 
            {
                // trigger remove of red dot on alliance_member
                WindowManager.Instance.BroadcastToWindows("UpdateNotification");

                // trigger removal of request from list
                Refresh();
            }
        );
    }

    void OnInviteRemoved( Invite invite )
    {
        Refresh();
    }

    void OnInviteUpdated( Invite invite )
    {
        Refresh();
    }

    void OnInviteAdded( Invite invite )
    {
        Refresh();
    }

}
