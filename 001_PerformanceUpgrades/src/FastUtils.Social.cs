using EB.Sparx;

/// <summary>
/// What the player may do with another player (befriend, unfriend, mute, invite to the crew) and
/// the server calls for it. A call shows the server's error, if any, and then runs the callback.
/// </summary>
public static partial class FastUtils
{
    /// <summary>The crew screens open for a player in a crew, or for one without while joining and creating crews is on.</summary>
    public static bool CanOpenCrewUi()
    {
        return Hub.Instance.AlliancesManager.DB.currentAlliance != null || Tuning.Instance.EnableCrewJoinCreate;
    }

    /// <summary>Another player who is not a friend yet and has no friend invite pending with the player.</summary>
    public static bool CanAddFriend(Id uid)
    {
        return !IsLocalPlayer(uid) && !Hub.Instance.ChatManager.IsFriend(uid) && Hub.Instance.InvitesManager.GetInvite(uid, "friend_join") == null;
    }

    public static bool CanDeleteFriend(Id uid, bool canDelete)
    {
        return canDelete && Hub.Instance.ChatManager.IsFriend(uid);
    }

    /// <summary>Another player whose lines are not muted already.</summary>
    public static bool CanMute(Id uid)
    {
        return !IsLocalPlayer(uid) && !Profile.Instance.IsMuted(uid);
    }

    /// <summary>The player is in a crew, and uid is someone outside it with no crew invite pending with the player.</summary>
    public static bool CanInviteToCrew(Id uid)
    {
        Alliance crew = Hub.Instance.AlliancesManager.DB.currentAlliance;
        return crew != null && !IsLocalPlayer(uid) && crew.members.Find(member => member.uid == uid) == null
            && Hub.Instance.InvitesManager.GetInvite(uid, "alliance_join") == null;
    }

    /// <summary>Sends the player a friend invite.</summary>
    public static void AddFriend(UnityEngine.Object owner, Id uid, EB.Action callback)
    {
        Hub.Instance.ChatManager.InviteToFriends(uid, BlockingUiAction.Wrap<string>(owner, FastBlockerFlag.ServerCommunication, err => Done(err, null, callback)));
    }

    /// <summary>Asks the player to confirm, naming the friend, then ends the friendship.</summary>
    public static void RemoveFriend(UnityEngine.Object owner, Id uid, string name, EB.Action callback)
    {
        string[] buttons = { "ID_UI_COMMON_CANCEL", "ID_UI_COMMON_OK" };
        Generic_Popup.Open("ID_UI_CHAT_REMOVE_FRIEND_TITLE", EB.Localizer.Format("ID_UI_CHAT_REMOVE_FRIEND_BODY", name), false, buttons, EB.SafeAction.Wrap<int>(owner, pressed =>
        {
            if (pressed == 1)
            {
                Hub.Instance.ChatManager.RemoveFromFriends(uid, BlockingUiAction.Wrap<string>(owner, FastBlockerFlag.ServerCommunication, err => Done(err, null, callback)));
            }
        }));
    }

    /// <summary>Invites the player into the player's crew.</summary>
    public static void InviteToCrew(UnityEngine.Object owner, Id uid, EB.Action callback)
    {
        Hub.Instance.AlliancesManager.InviteMember(uid, BlockingUiAction.Wrap<string, string, AlliancesDB>(owner, FastBlockerFlag.ServerCommunication, (err, locErr, db) => Done(err, locErr, callback)));
    }

    static bool IsLocalPlayer(Id uid)
    {
        return uid == Hub.Instance.LoginManager.LocalUserId;
    }

    static void Done(string err, string locErr, EB.Action callback)
    {
        if (err != null)
        {
            WindowManager.Instance.ShowError(locErr ?? LocalizeServerError(err));
        }
        if (callback != null)
        {
            callback();
        }
    }
}
