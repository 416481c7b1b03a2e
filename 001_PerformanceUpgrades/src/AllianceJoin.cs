/*
 * Lets a player without an alliance browse recommended alliances, search by name, pick one card
 * and confirm it through the caller's select callback. SetupWindow reads InitInfo from the init
 * data and finds the parent non-member tab window. Initialize then wires the search field and the
 * search and select buttons, and requests recommended alliances behind a server busy blocker. Both
 * server replies remove the blocker and pass through OnAlliancesFound into InitializeScrollView,
 * which rebuilds the list and preselects the first card. The select button is enabled only after a
 * card is picked, and a transition shows it only while the join intro popup is absent.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using FF7;
using EB.Sparx;

//  AllianceJoin
// ---------------------------------------------
public class AllianceJoin : Window
{
    public class InitInfo
    {
        /// <summary>
        /// Called by the select button with the currently selected card data.
        /// </summary>
        public EB.Action<AllianceCardItem.ItemData> selectCallback;
    }

    AllianceJoin.InitInfo           _initInfo;
    private SharedComponentButtonInputHandler _selectBtn;
    private SharedComponentButtonInputHandler _searchBtn;
    private AutoKeyboardInput       _searchField;

    private DynamicScrollView	    _dynamicScrollView;
    private UIPanel                 _scrollViewPanel;
    /// <summary>
    /// Last clicked card and its data; ResetSelection clears both before each search.
    /// </summary>
    private AllianceCardItem        _selectedAllianceCardItem;
    private AllianceCardItem.ItemData     _selectedAllianceCardItemData;

    private Window 				    _allianceTabs;
    
    private GameObject              _noSearchResultsObj;
    /// <summary>
    /// Last transition played by ShowSelectCrewButton; TeardownWindow jumps it to its end.
    /// </summary>
    private UITransition.Transition _trans = null;

    protected override void SetupWindow( )
    {
        // windowInfo and its initData are dereferenced without checks, so both must be set when
        // this window opens.
        _initInfo = this.windowInfo.initData.data as AllianceJoin.InitInfo;

        // Get parent
        WindowManager.WindowInfo windowInfo = WindowManager.Instance.GetWindow(FastWindowLayer.Overlay, "Alliance_NonMember_Overlay");
        if (windowInfo != null)
        {
            _allianceTabs = windowInfo.window;
        }

        Initialize();
    }

    /// <summary>
    /// Listens to stack changes from intro until outro, and checks once right away so the button
    /// state matches the current popup stack.
    /// </summary>
    protected override void OnIntroTransitionBegin()
    {
        base.OnIntroTransitionBegin();
        windowManager.StackChangeNotification += CheckForJoinIntro;
        CheckForJoinIntro(FastWindowLayer.Popup);
    }

    protected override void OnOutroTransitionBegin()
    {
        // disable the button here so it's hidden for the next intro
        ShowSelectCrewButton(false);

        // unregister here b/c any calls to CheckForJoinIntro will trigger the intro transition again
        windowManager.StackChangeNotification -= CheckForJoinIntro;
        
        base.OnOutroTransitionBegin();
    }

    /// <summary>
    /// Completes any button transition that is still running, so it does not keep playing after
    /// teardown.
    /// </summary>
    protected override void TeardownWindow()
    {
        // jump to end
        if (_trans != null)
        {
            _trans.JumpToEnd(true);
        }
    }

    public override void OnBackClicked( )
    {
        if( _allianceTabs != null )
        {
            _allianceTabs.OnBackClicked( );
        }
    }

    /// <summary>
    /// Reacts only to Popup layer changes. The button is shown when JoinCrewIntro_Popup is absent;
    /// for example, closing the intro popup triggers the show transition.
    /// </summary>
    public void CheckForJoinIntro(WindowManager.WindowLayer layer)
    {
        if (layer == FastWindowLayer.Popup)
        {
            WindowManager.WindowInfo intro = windowManager.GetWindow(FastWindowLayer.Popup, "JoinCrewIntro_Popup");

            //  only show select crew after the intro
            ShowSelectCrewButton(intro == null);
        }
    }


    /// <summary>
    /// Plays the named transition from the UITransition on this object, wrapped in a UiAnimation
    /// blocker with an empty completion action.
    /// </summary>
    void ShowSelectCrewButton(bool show)
    {
        string action = show ? "SHOW_JOIN_BUTTON" : "HIDE_JOIN_BUTTON";

        UITransition tran = EB.Util.FindComponent<UITransition>(this.gameObject);
        
        if (tran != null)
        {
            _trans = tran.GetTransition(action);

            if (_trans != null)
            {
                _trans.PlaySafe(BlockingUiAction.Wrap(this, FastBlockerFlag.UiAnimation, () => { }), false);
            }

        }
        else
        {
            Debug.LogError("Unable to find UITransition in AllianceJoin!!!");
        }
    }


    //
    // private
    //

    void Initialize()
    {
        // Find search bar and add start search delegate
        GameObject search = EB.Util.GetObjectExactMatch( gameObject, "SearchField" );
        _searchField = EB.Util.FindComponent<AutoKeyboardInput>( search );
        // Submitting the search field runs the same search as the search button.
        _searchField.OnSubmit += FindAlliances;

        // Find Select Cew button and add Select cew delegate
        GameObject selectBtnObj = EB.Util.GetObjectExactMatch( gameObject, "SelectCrew_Button" );
        _selectBtn = EB.Util.FindComponent<SharedComponentButtonInputHandler>(selectBtnObj);
        GameObject box = EB.Util.FindComponent<BoxCollider>(selectBtnObj).gameObject;
        // Hands the current selection to the caller's callback.
        UIEventListener.Get( box ).onClick += 
            (GameObject go) => { _initInfo.selectCallback( _selectedAllianceCardItemData ); };

        // Find Search button and add callback
        GameObject searchBtnObj = EB.Util.GetObjectExactMatch( gameObject, "Search_Button" );
        _searchBtn = EB.Util.FindComponent<SharedComponentButtonInputHandler>(searchBtnObj);
        box = EB.Util.FindComponent<BoxCollider>(searchBtnObj).gameObject;
        UIEventListener.Get(box).onClick += 
            (GameObject go) => 
        { 
            Debug.Log("Search!");
            if( _searchField != null )
            {
                FindAlliances( _searchField.Value );
            }
        };

        // Init
        GameObject scrollView = EB.Util.GetObjectExactMatch( gameObject, "DynamicScrollView" );
        _dynamicScrollView = EB.Util.FindComponent<DynamicScrollView>( scrollView );
        _scrollViewPanel = EB.Util.FindComponent<UIPanel>(scrollView);

        _noSearchResultsObj = EB.Util.GetObjectExactMatch( gameObject, "NoResults" );

        // ResetSelection must run after _selectBtn is found, because it disables that button.
        ResetSelection( );
        
        // Grab list of recommended alliances
        BusyBlockerManager.Instance.AddBlocker(FastBlockerFlag.ServerTransaction, null);
        Hub.Instance.AlliancesManager.FindRecommendedAlliances( EB.SafeAction.Wrap<string, AlliancesDB>( this, OnRecommendedAlliancesFound ) );
    }

    void ResetSelection( )
    {
        _selectedAllianceCardItem = null;
        _selectedAllianceCardItemData = null;
        _selectBtn.SetEnabled(false);
    }

    /// <summary>
    /// When config is present, it clears the selection and then picks a branch by query length. A
    /// query at least name_min_search_len long searches by name, an empty query reloads the
    /// recommendations, and anything in between shows a localized min-length error. Example with a
    /// minimum of 3: "ab" shows the error, "" reloads recommendations, and "abc" searches.
    /// </summary>
    void FindAlliances( string searchParam )
    {
        if( Hub.Instance.AlliancesManager.DB.config != null )
        {
            ResetSelection( );

            int searchMinLength = Hub.Instance.AlliancesManager.DB.config.name_min_search_len;
            if( searchParam.Length >= searchMinLength )
            {
                BusyBlockerManager.Instance.AddBlocker(FastBlockerFlag.ServerTransaction, null);
                Hub.Instance.AlliancesManager.FindAlliances( searchParam, string.Empty, null, false, 10, EB.SafeAction.Wrap<string, AlliancesDB>( this, OnSearchAlliances ) );
            }
            else if( searchParam.Length == 0 )
            {
                // An empty query returns to the recommended list.
                Hub.Instance.AlliancesManager.FindRecommendedAlliances( EB.SafeAction.Wrap<string, AlliancesDB>( this, OnRecommendedAlliancesFound ) );
            }
            else
            {
                WindowManager.Instance.ShowError( EB.Localizer.Format( "ID_ERROR_NAME_SEARCH_MIN_LEN", searchMinLength ) ); 
            }
        }
        else 
        {
            EB.Debug.LogError("Error, Alliance config is null");
        }
    }

    void OnSearchAlliances( string err, AlliancesDB db )
    {
        BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.ServerTransaction, null);

        OnAlliancesFound( err, db, false );
    }

    void OnRecommendedAlliancesFound( string err, AlliancesDB db )
    {
        BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.ServerTransaction, null);

        OnAlliancesFound( err, db, true );
    }

    /// <summary>
    /// isRecommended picks which DB result list to show. On error, the localized message is shown
    /// and the current list is left unchanged.
    /// </summary>
    void OnAlliancesFound( string err, AlliancesDB db, bool isRecommended )
    {
        if( string.IsNullOrEmpty(err) )
        {
            List<EB.Sparx.Alliance> alliances = isRecommended ? db.recommendedResults : db.searchResults;
            int maxMembers = ( db.config != null ? db.config.membership_max : 0 );
            InitializeScrollView( alliances, maxMembers );
        }
        else
        {
            WindowManager.Instance.ShowError( FastUtils.LocalizeServerError( err ) );
        }
    }

    /// <summary>
    /// After initializing, it pairs the first pooled object with the first data row and selects it,
    /// so a card is preselected. The no-results object is active only when the list is empty.
    /// </summary>
    void InitializeScrollView( List<EB.Sparx.Alliance> alliances, int maxMembers )
    {
        _dynamicScrollView.itemData = GetAllianceData( alliances, maxMembers );
        _dynamicScrollView.assignItemData = EB.SafeAction.Wrap<GameObjectItemPool.Item>( this, HandleCardItemDataAssignment );
        _dynamicScrollView.Initialize( );
        
        List<GameObject> items = _dynamicScrollView.itemPool.GetResources();
        if( items != null && items.Count > 0 && _dynamicScrollView.itemData.Count > 0)
        {
            GameObject gameObject = items[0];
            if (gameObject != null)
            {
                AllianceCardItem scrollItem = EB.Util.FindComponent<AllianceCardItem>(gameObject);
                AllianceCardItem.ItemData itemData = _dynamicScrollView.itemData[0] as AllianceCardItem.ItemData;
                
                if( scrollItem != null && itemData != null )
                {
                    OnCardClicked( scrollItem, itemData );
                }
            }
        }

        NGUITools.SetActive(_noSearchResultsObj, _dynamicScrollView.itemData.Count == 0);
    }

    /// <summary>
    /// Every card gets division 0 and the same maxMembers; a null list yields an empty result.
    /// </summary>
    List<AllianceCardItem.ItemData> GetAllianceData( List<EB.Sparx.Alliance> alliances, int maxMembers )
    {
        List< AllianceCardItem.ItemData > itemData = new List<AllianceCardItem.ItemData>();

        if( alliances != null )
        {
            foreach( EB.Sparx.Alliance alliance in alliances )
            {
                AllianceCardItem.ItemData data = new AllianceCardItem.ItemData();

                data.alliance = alliance;
                data.division = 0;
                data.MaxMembers = maxMembers;

                itemData.Add( data );
            }
        }

        return itemData;
    }

    /// <summary>
    /// Rows are pooled, so the data and click callback are rebound on every assignment, and
    /// singleFrameUpdate is set on the panel after each bind.
    /// </summary>
    void HandleCardItemDataAssignment( GameObjectItemPool.Item item )
    {
        AllianceCardItem scrollItem = EB.Util.FindComponent<AllianceCardItem>(item.gameObject);

        AllianceCardItem.ItemData itemData = item.data as AllianceCardItem.ItemData;

        scrollItem.SetData( itemData );
        scrollItem.OnClickCallback = EB.SafeAction.Wrap( this, ( ) => OnCardClicked( scrollItem, itemData ) );

        _scrollViewPanel.singleFrameUpdate = true;
    }

    /// <summary>
    /// Deselects the previous card only if it differs from the clicked one, so clicking the same
    /// card keeps it selected; it then enables the select button.
    /// </summary>
    void OnCardClicked( AllianceCardItem item, AllianceCardItem.ItemData data )
    {
        if( _selectedAllianceCardItem != null && _selectedAllianceCardItem != item )
        {
            _selectedAllianceCardItem.SetSelected(false);
        }

        _selectedAllianceCardItem = item;
        _selectedAllianceCardItemData = data;
        _selectedAllianceCardItem.SetSelected(true);

        _selectBtn.SetEnabled(true);
    }

    /// <summary>
    /// Hides the HideForPopup child while a popup is open and shows it again otherwise; it does
    /// nothing when that child is missing.
    /// </summary>
    public void HideForPopup(bool popupOpen)
    {
        GameObject hideObject = EB.Util.GetObjectExactMatch(gameObject, "HideForPopup");
        if (hideObject != null)
        {
            NGUITools.SetActive(hideObject, !popupOpen);
        }
    }
}
