using UnityEngine;
using SparxHub = EB.Sparx.Hub;

/// <summary>
/// This is an extensable class for two reasons
/// 
///  1   Compond buttons need more fine graned control with when to show and when not to show
///  
///  2   Visability of buttons have to be relevent to the power of the person doing the action so that needs to be here too
///  
/// </summary>
public class AllianceMemberListItemEdit : AllianceMemberListItem
{
    private EB.Sparx.AlliancesManager _alliancesManager;
    private AlignUIElements           _alignLeft;
    private AlignUIElements           _alignRight;

    private System.Collections.Generic.List<GameObject>        _showOnEdit         = new System.Collections.Generic.List<GameObject>();
    private System.Collections.Generic.List<GameObject>        _hideOnEdit         = new System.Collections.Generic.List<GameObject>();
    
    // Init finds the edit buttons and align groups and assigns the button callbacks
    protected override void Init()
    {
        _alliancesManager = SparxHub.Instance.AlliancesManager;
        // The manager is cached before base.Init so it is ready if the base class calls back into
        // overrides.
        base.Init();

        InitEditLists();

        //  Hook up edit option buttons callbacks
        _alignLeft = EB.Util.FindComponent<AlignUIElements>(this.gameObject, "AlignLeft");
        _alignRight = EB.Util.FindComponent<AlignUIElements>(this.gameObject, "AlignRight");

        UIEventListener button = EB.Util.FindComponentUnder<UIEventListener>( this.gameObject, "Remove_Button" );
        if( button != null )
        {
            button.onClick += this.Kick;
        }

        button = EB.Util.FindComponentUnder<UIEventListener>(this.gameObject, "Promote_Button");
        if (button != null)
        {
            button.onClick += this.Promote;
        }

        button = EB.Util.FindComponentUnder<UIEventListener>(this.gameObject, "Demote_Button");
        if (button != null)
        {
            button.onClick += this.Demote;
        }

    }

    // Update the visibility of the buttons
    public override void SetData( ItemData itemData )
    {
        // base.SetData stores _itemData, which the Can* checks below read.
        base.SetData( itemData );

        // Rank headers have no member, so the button checks would fail on them.
        if (itemData.AllianceMember != null)
        {
            GameObject promoteGO = EB.Util.GetObjectExactMatch(this.gameObject, "Promote_Button");
            SharedComponentButtonInputHandler promoteButton = EB.Util.FindComponent<SharedComponentButtonInputHandler>(promoteGO);
            if (promoteButton != null)
            {
                promoteButton.SetEnabled(CanPromote());
            }

            GameObject demoteGO = EB.Util.GetObjectExactMatch(this.gameObject, "Demote_Button");
            SharedComponentButtonInputHandler demoteButton = EB.Util.FindComponent<SharedComponentButtonInputHandler>(demoteGO);
            if (demoteButton != null)
            {
                demoteButton.SetEnabled(CanDemote());
            }

            GameObject kickGO = EB.Util.GetObjectExactMatch(this.gameObject, "Remove_Button");
            SharedComponentButtonInputHandler kickButton = EB.Util.FindComponent<SharedComponentButtonInputHandler>(kickGO);
            if (kickButton != null)
            {
                kickButton.SetEnabled(CanKick());
            }


            
        }

        // Runs for headers too; ShowEdit also checks CanEdit.
        ShowEdit( itemData.IsEditing );
    }

    /// <summary>
    /// Figure out which buttons to show in the edit mode, a simpler way to do this would be setting it in the prefab
    /// </summary>
    private void InitEditLists()
    {
        GameObject go = EB.Util.GetObjectExactMatch(this.gameObject, "Remove_Button");
        _showOnEdit.Add(go);

        go = EB.Util.GetObjectExactMatch(this.gameObject, "Promote_Button");
        _showOnEdit.Add(go);

        go = EB.Util.GetObjectExactMatch(this.gameObject, "Demote_Button");
        _showOnEdit.Add(go);
    }

    private void Kick(GameObject go)
    {
        string body = EB.Localizer.Format("ID_UI_CREW_KICK_CONFIRM_BODY", _itemData.AllianceMember.name);
        Generic_Popup.Open("ID_UI_CREW_KICK_CONFIRM_TITLE", body, false, new string[] { "ID_UI_YES", "ID_UI_NO" }, EB.SafeAction.Wrap(this, (int btnIdx) =>
        {
            if (btnIdx == 0)
            {
                SparxHub.Instance.AlliancesManager.KickMember(_itemData.AllianceMember.uid, BlockingUiAction.Wrap<string, string, EB.Sparx.AlliancesDB>(this, FastBlockerFlag.ServerCommunication, _itemData.OnKick));
            }
        }));
    }

    private void Promote(GameObject go)
    {
        EB.Sparx.AllianceRank rank = _alliancesManager.DB.GetRank(_itemData.AllianceMember.rank);
        EB.Sparx.AllianceRank newRank = _alliancesManager.DB.GetNextRank(rank); 
        if (newRank != null)
        {
            SparxHub.Instance.AlliancesManager.PromoteMember(_itemData.AllianceMember.uid, newRank.name, BlockingUiAction.Wrap<string, string, EB.Sparx.AlliancesDB>(this, FastBlockerFlag.ServerCommunication, _itemData.OnPromote));
        }
        else
        {
            EB.Debug.LogError("Invalid new rank! Cannot promote");
        }
    }

    private void Demote(GameObject go)
    {
        EB.Sparx.AllianceRank rank = _alliancesManager.DB.GetRank(_itemData.AllianceMember.rank);
        EB.Sparx.AllianceRank newRank = _alliancesManager.DB.GetPreviousRank(rank);
        if (newRank != null)
        {
            SparxHub.Instance.AlliancesManager.DemoteMember(_itemData.AllianceMember.uid, newRank.name, BlockingUiAction.Wrap<string, string, EB.Sparx.AlliancesDB>(this, FastBlockerFlag.ServerCommunication, _itemData.OnDemote));
        }
        else
        {
            EB.Debug.LogError("Invalid new rank! Cannot Demote");
        }
    }

    /// <summary>
    /// Refactored; now we pass in showEdit to cater for the uniqueness of THIS list item, however,
    /// in the generic scenario, we need to check with the AlliancesManager whether or not WE can edit this panel
    /// We want to keep the two cases separate.
    /// </summary>
    /// <param name="showEdit">if allowed to edited specific panel, then do so</param>
    public void ShowEdit( bool showEdit )
    {
        // Buttons show only when the caller asked for edit mode and this row's data allows it.
        bool show = showEdit && _itemData != null && _itemData.CanEdit;

        foreach ( GameObject go in _showOnEdit )
        {
            NGUITools.SetActive(go, show);
        }

        foreach ( GameObject go in _hideOnEdit )
        {
            NGUITools.SetActive(go, !show);
        }

        // Waits a frame so newly activated buttons have sizes before the align groups lay them
        // out.
        EB.Coroutines.NextFrame( EB.SafeAction.Wrap(this, this.RefreshAlign) );
    }

    private void RefreshAlign()
    {
        _alignLeft.Reposition();
        _alignRight.Reposition();

        //  Return the widgets into visibility, which they had while edit was not pressed
        UIWidget[] widgets = EB.Util.FindAllComponents<UIWidget>(_alignLeft.gameObject);
        foreach( UIWidget widget in widgets )
        {
            // Toggling off and on forces NGUI to redraw widgets that went stale after
            // repositioning.
            widget.isRendering = false;
            widget.isRendering = true;
        }

        widgets = EB.Util.FindAllComponents<UIWidget>(_alignRight.gameObject);
        foreach( UIWidget widget in widgets )
        {
            widget.isRendering = false;
            widget.isRendering = true;
        }

        // A further frame so the matchers read positions after the align groups have settled.
        EB.Coroutines.NextFrame(EB.SafeAction.Wrap(this, () =>
        {
            MatchWidgetPosition[] match = EB.Util.FindAllComponents<MatchWidgetPosition>(_alignLeft.gameObject);
            foreach( MatchWidgetPosition matcher in match)
            {
                matcher.Reposition();
            }
        }));
    }

    private bool CanPromote()
    {
        EB.Sparx.AllianceRank memeberRank = _alliancesManager.DB.GetRank(_itemData.AllianceMember.rank);
        EB.Sparx.AllianceMember localMember = _alliancesManager.DB.currentAlliance.GetLocalMember();
        EB.Sparx.AllianceRank localRank = _alliancesManager.DB.GetRank(localMember.rank);
        EB.Sparx.AllianceRank newRank = _alliancesManager.DB.GetNextRank(memeberRank);

        if (newRank != null)
        {
            // Rank values must be strictly greater, so equal ranks can never promote each other,
            // and the local player can only raise a member to a rank below their own.
            bool allowed = localMember.HasEntitlement("promote") && localRank.value > newRank.value;

            if (allowed)
            {
                int count = 0;
                foreach (EB.Sparx.AllianceMember member in _alliancesManager.DB.currentAlliance.members)
                {
                    if (member.rank == newRank.name)
                        count++;
                }

                // The target rank's cap is counted from the current member list, e.g. max 2 with 2
                // holders blocks the promotion.
                if (count < newRank.max)
                    return true; //We're good
            }
        }

        return false;
    }

    private bool CanDemote()
    {
        EB.Sparx.AllianceRank memeberRank = _alliancesManager.DB.GetRank(_itemData.AllianceMember.rank);
        EB.Sparx.AllianceMember localMember = _alliancesManager.DB.currentAlliance.GetLocalMember();
        EB.Sparx.AllianceRank localRank = _alliancesManager.DB.GetRank(localMember.rank);

        // The local rank must be strictly above the member's, and there must be a lower rank to
        // move to.
        bool allowed = localMember.HasEntitlement("demote") && localRank.value > memeberRank.value;

        if (allowed)
        {
            EB.Sparx.AllianceRank newRank = _alliancesManager.DB.GetPreviousRank(memeberRank);
            allowed = (newRank != null);
            return allowed;                                                 //  Handles both cases of in bounds and not OR null and valid
        }

        return false;
    }

    private bool CanKick()
    {
        EB.Sparx.AllianceRank memeberRank = _alliancesManager.DB.GetRank(_itemData.AllianceMember.rank);
        EB.Sparx.AllianceMember localMember = _alliancesManager.DB.currentAlliance.GetLocalMember();
        EB.Sparx.AllianceRank localRank = _alliancesManager.DB.GetRank(localMember.rank);

        // Strictly higher rank is required, so members of equal rank cannot remove each other.
        return localMember.HasEntitlement("kick") && localRank.value > memeberRank.value;
    }
}
