/*
 * Renders one row of an alliance member list, which is either a rank header or a player entry
 * depending on ItemData.IsPlayer. Awake waits for the UI dependencies, then Init finds the
 * highlight and selected objects and wires the click handler. SetData fills the labels, switches
 * between the PlayerInfo and PlayerRank groups, and for headers builds a rank tooltip from the
 * configured entitlements. As a ControllerInputHandler, the row shows focus and selection and
 * treats Select input as a click, while clicks and the options button go out through callbacks set
 * by the owner.
 */
using System.Collections.Generic;
using SparxHub = EB.Sparx.Hub;

using UnityEngine;

public class AllianceMemberListItem : MonoBehaviour, ControllerInputHandler
{
    /// <summary>
    /// Shared by header and player rows: headers use RankName, while player rows mainly use
    /// AllianceMember, PointRate and LastTime; the edit subclass passes the three server-reply
    /// actions to its promote, demote and kick calls.
    /// </summary>
    public class ItemData
    {
        public bool                                     IsPlayer;
        public string                                   RankName;    
        public int                                      PointRate;
        public int                                      LastTime;
        public bool                                     CanEdit;
        public bool                                     IsEditing;
        public EB.Sparx.AllianceMember                  AllianceMember;
        public EB.Action<string, string, EB.Sparx.AlliancesDB>          OnPromote;
        public EB.Action<string, string, EB.Sparx.AlliancesDB>          OnDemote;
        public EB.Action<string, string, EB.Sparx.AlliancesDB>          OnKick;

        public override string ToString()
        {
            // Format index 4 puts the member name first in the text even though it is the last
            // argument.
            return string.Format("(PlayerName = '{4}' RankName='{0}' PointRate='{1}' lastTime='{2}' canEdit='{3}')", RankName, PointRate, LastTime, CanEdit, AllianceMember.name) ;
        }
    }

    public List<UIDependency>                   _dependencies;           // Used for waiting for fonts, textures etc to be assigned

    public EB.Action                            OnClickCallback;
    public EB.Action<ItemData, Transform>       OnOptionsCallback;

    protected ItemData                          _itemData;

    /// <summary>
    /// In this class it is only stored and returned for the ControllerInputHandler interface.
    /// </summary>
    private bool                                _isEnabled          = true;

    private GameObject                          _highlight;
    private GameObject                          _selected;

    private ToolTip_Widget                      _toolTip;

    #region Unity Lifecycle

    void Awake()
    {
        // Init runs only once the dependencies are ready, so _highlight, _selected and the click
        // hook stay unset until then, which is why SetFocus and SetSelected check for null.
        _dependencies = EB.UIUtils.GetUIDependencies( this );
        EB.UIUtils.WaitForUIDependencies( EB.SafeAction.Wrap(this, this.OnUIDependenciesReady), _dependencies);
    }

    #endregion

    private void OnUIDependenciesReady()
    {
        Init();
    }

    protected virtual void Init()
    {
        _highlight          = EB.Util.GetObjectExactMatch( this.gameObject, "Highlight" );
        _selected           = EB.Util.GetObjectExactMatch( this.gameObject, "Selected" );

        // The click listener lives under the InputHandler child; without it the row still renders
        // but a tap never raises OnClickCallback.
        UIEventListener button = EB.Util.FindComponentUnder<UIEventListener>( this.gameObject, "InputHandler" );
        if( button != null ) {
            button.onClick += this.OnClick;
        }
    }

    public virtual void SetData( ItemData itemData )
    {
        _itemData                       = itemData;


        // Header rows carry no AllianceMember, so the name and street-cred labels are skipped for
        // them.
        if (itemData.AllianceMember != null)
        {
            //  Player FriendName
            EB.UIUtils.SetLabelContents(this.gameObject, "PlayerNameLabel", itemData.AllianceMember.name, true);

            //  Player StreetCred
            int streetCred = 0;
            string StreetCred = "stc";
            // Street cred stays 0 when stats are null or lack the "stc" key.
            if (itemData.AllianceMember.stats != null && itemData.AllianceMember.stats.ContainsKey(StreetCred))
            {
                streetCred = itemData.AllianceMember.stats[StreetCred].intValue;
            }
            EB.UIUtils.SetLabelContents(this.gameObject, "StreetCredLabel", streetCred, true);
        }

        //  Player Title
        string tagLine = string.Empty;
        // tagLine is always empty here, so the label is cleared and the divider below is hidden.
        EB.UIUtils.SetLabelContents(this.gameObject, "tag", tagLine, true);

        GameObject titleArea = EB.Util.GetObjectExactMatch(this.gameObject, "Title");
        NGUITools.SetActive(titleArea, false); // tag now shows up in player info
        //  turn off depending on tagline
        GameObject divider = EB.Util.GetObjectExactMatch(this.gameObject, "dot_divider");
        if (divider != null) //  to be safe
        {
            NGUITools.SetActive(divider, !string.IsNullOrEmpty(tagLine));
        }


        //  Player rank text
        if( !string.IsNullOrEmpty(itemData.RankName) )
        {
            // The rank label is a localization id built from the upper-cased rank name, for
            // example "officer" becomes ID_UI_CREW_RANK_OFFICER.
            EB.UIUtils.SetLabelContents(this.gameObject, "PlayerRankLabel", "ID_UI_CREW_RANK_" + itemData.RankName.ToUpper(), true);
        }
        //  Player rate text
        EB.UIUtils.SetLabelContents(this.gameObject, "RateLabel", itemData.PointRate, true);

        // Player last online
        int timeInSeconds = itemData.LastTime;
        string lastOnlineString = EB.Localizer.FormatTime(timeInSeconds, false, true);
        // Under 60 seconds shows as online, under an hour wraps FormatTime's text in the
        // short-minutes string, and an hour or more keeps FormatTime's text. Example: 45 gives
        // ID_UI_CREW_ONLINE, 600 gives the minutes format, and 7200 gives the plain FormatTime
        // output.
        if (timeInSeconds < 60)
        {
            lastOnlineString = "ID_UI_CREW_ONLINE";
        }
        else if (timeInSeconds < 3600)
        {
            lastOnlineString = EB.Localizer.Format("ID_UI_DURATION_MINUTES_SHORT", lastOnlineString);
        }
        EB.UIUtils.SetLabelContents(this.gameObject, "LastOnlineLabel", lastOnlineString, true);

        var playerInfo = EB.Util.GetObjectExactMatch(gameObject, "PlayerInfo");
        NGUITools.SetActive(playerInfo, _itemData.IsPlayer);

        var playerRank = EB.Util.GetObjectExactMatch(gameObject, "PlayerRank");
		NGUITools.SetActive(playerRank, !_itemData.IsPlayer);

        var options = EB.Util.GetObjectExactMatch(gameObject, "OptionsCollider");
        if( options != null )
        {
            var go = EB.Util.FindComponent<BoxCollider>(options).gameObject;
            // Assigned with = so repeated SetData calls on a reused row keep a single handler; the
            // lambda reads _itemData when clicked, so it always passes the latest data.
            UIEventListener.Get(go).onClick = go2 =>
                {
                    if( this.OnOptionsCallback != null )
                    {
                        OnOptionsCallback(_itemData, options.transform);
                    }
                };
        }

        // For header rows, the tooltip's title names the rank, and its description lists each
        // entitlement that has a localized string, one per line, logging a warning for those
        // without one.
        if( !itemData.IsPlayer )
        {
            _toolTip = EB.Util.FindComponent<ToolTip_Widget>(playerRank);
            _toolTip._titleText = "ID_UI_CREW_RANK_" + itemData.RankName.ToUpper();
            string permissionString = string.Empty;

            List<EB.Sparx.AllianceRank> ranks = SparxHub.Instance.AlliancesManager.DB.config.ranks;
            foreach( EB.Sparx.AllianceRank alliRank in ranks )
            {
                // Stops at the first configured rank with this name; if none match, the
                // description keeps whatever value it had before.
                if( alliRank.name == itemData.RankName )
                {
                    string entitlementString = string.Empty;
                    foreach( string entitlement in alliRank.entitlements  )
                    {
                        string entitlement_locstring = "ID_UI_ENTITLEMENT_" + entitlement.ToUpper();
                        if (EB.Localizer.HasString(entitlement_locstring))
                        {
                            if (!string.IsNullOrEmpty(entitlementString))
                                entitlementString += "\n";
                            entitlementString += EB.Localizer.Format(entitlement_locstring, new object[] { });
                        }
                        else
                        {
                            Debug.LogWarning("No string for entitlement: " + entitlement);
                        }
                    }
                    Debug.LogWarning("Setting " + this.name + " permissions are: " + entitlementString);
                    _toolTip._descriptionText = entitlementString;
                    break;
                }
            }
        }
    }

    #region ControllerInputHandler

    public void SetFocus( bool isFocused )
    {
        if( _highlight != null )
        {
            _highlight.SetActive( isFocused );
        }
    }

    public void SetSelected( bool isSelected )
    {
        if( _selected  != null )
        {
            _selected.SetActive( isSelected );
        }
    }

    /// <summary>
    /// Only Select is consumed; other inputs return false so the caller can handle them.
    /// </summary>
    public bool HandleInput( FocusManager.UIInput input )
    {
        if( input == FocusManager.UIInput.Select )
        {
            this.OnClick(this.gameObject);
            return true;
        }
        return false;
    }

    public bool IsEnabled()
    {
        return _isEnabled;
    }

    public void SetEnabled( bool isEnabled )
    {
        _isEnabled = isEnabled;
    }

    /// <summary>
    /// Explicit interface implementation that returns the component's own GameObject.
    /// </summary>
    GameObject ControllerInputHandler.gameObject
    {
        get { return gameObject; }
    }

    #endregion

    private void OnClick( GameObject go )
    {
        if( OnClickCallback != null ) {
            OnClickCallback();
        }
    }
};
