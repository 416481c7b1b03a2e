using System.Collections.Generic;

/// <summary>
/// The crew's member list screen: one header per rank, highest first, followed by that rank's
/// members (as the join details list them), each an AllianceMemberListItemEdit row. The other
/// members' rows show the edit buttons, enabled by the player's rank; the list is built again once
/// a promote, demote or kick is answered.
/// </summary>
public class AllianceMembers : Window
{
    DynamicScrollView _list;

    /// <summary>Orders ranks highest first (by value), as the member lists show them.</summary>
    public static int SortRank(EB.Sparx.AllianceRank a, EB.Sparx.AllianceRank b)
    {
        return b.value.CompareTo(a.value);
    }

    protected override void SetupWindow()
    {
        _list = EB.Util.FindComponent<DynamicScrollView>(gameObject);
        _list.assignItemData = EB.SafeAction.Wrap<GameObjectItemPool.Item>(this, item =>
        {
            EB.Util.FindComponent<AllianceMemberListItemEdit>(item.gameObject).SetData(item.data as AllianceMemberListItem.ItemData);
        });
        _list.itemData = GetMemberData();
        _list.Initialize();
        base.SetupWindow();
    }

    List<AllianceMemberListItem.ItemData> GetMemberData()
    {
        List<AllianceMemberListItem.ItemData> items = new List<AllianceMemberListItem.ItemData>();
        EB.Sparx.AlliancesDB db = EB.Sparx.Hub.Instance.AlliancesManager.DB;
        if (db.currentAlliance == null)
        {
            return items;
        }
        EB.Action<string, string, EB.Sparx.AlliancesDB> answered = EB.SafeAction.Wrap<string, string, EB.Sparx.AlliancesDB>(this, (err, locErr, alliances) => Refresh());
        List<EB.Sparx.AllianceRank> ranks = db.config.ranks;
        ranks.Sort(SortRank);
        foreach (EB.Sparx.AllianceRank rank in ranks)
        {
            items.Add(new AllianceMemberListItem.ItemData { IsPlayer = false, RankName = rank.name });
            foreach (EB.Sparx.AllianceMember member in db.currentAlliance.members)
            {
                if (member.rank == rank.name)
                {
                    items.Add(new AllianceMemberListItem.ItemData
                    {
                        IsPlayer = true,
                        RankName = rank.name,
                        LastTime = EB.Time.Now - member.lastLogin,
                        CanEdit = !member.IsLocal(),
                        IsEditing = true,
                        AllianceMember = member,
                        OnPromote = answered,
                        OnDemote = answered,
                        OnKick = answered,
                    });
                }
            }
        }
        return items;
    }

    void Refresh()
    {
        _list.itemData = GetMemberData();
        _list.RecreateScrollView(true);
    }

    /// <summary>Back is the crew screen's tabs' (out of the crew screen), as AllianceInfo's is.</summary>
    public override void OnBackClicked()
    {
        WindowManager.Instance.GetWindow(FastWindowLayer.Overlay, "Alliance_Member_Overlay").window.OnBackClicked();
    }
}
