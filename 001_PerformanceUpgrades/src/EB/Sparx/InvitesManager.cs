/*
 * The four lists are replaced as a whole by SetLists, which runs on Connect, on Refresh, on a
 * successful Accept or Reject, and on logout. Pushes instead edit one named list in place. Accept
 * and Reject look up the answered invite before the call, so their events carry the old object
 * after the lists have been replaced. Callbacks get null for the error on success.
 */
using System.Collections;
using System.Collections.Generic;

namespace EB.Sparx
{
    /// <summary>
    /// The invites and requests sent to the player and by the player, from the login data
    /// ("invites": {invites, requests, sentInvites, sentRequests}) and the server's pushes
    /// ("added" / "updated" {list, invite}, "removed" {list, id}), each raising its event.
    /// Accepting or rejecting one takes it off the player's lists (the reply holds them anew).
    /// </summary>
    public class InvitesManager : SubSystem
    {
        /// <summary>
        /// SetLists assigns these lists anew, so a list a caller kept may be an older one after a
        /// refresh, an answer or a logout.
        /// </summary>
        public List<Invite> invites { get; private set; }
        public List<Invite> requests { get; private set; }
        public List<Invite> sentInvites { get; private set; }
        public List<Invite> sentRequests { get; private set; }

        public event EB.Action<Invite> OnInviteAdded;
        public event EB.Action<Invite> OnInviteUpdated;
        public event EB.Action<Invite> OnInviteRemoved;
        public event EB.Action<Invite> OnInviteAccepted;
        public event EB.Action<Invite> OnInviteRejected;

        public InvitesManager()
        {
            // Empty lists from the start, so lookups work before Connect.
            SetLists(new Hashtable());
        }

        public override void Connect()
        {
            SetLists(Dot.Object("invites", Hub.LoginManager.LoginData, new Hashtable()));
            State = SubSystemState.Connected;
        }

        public override void Disconnect(bool isLogout)
        {
            // A plain disconnect keeps the lists until the next Connect replaces them.
            if (isLogout)
            {
                SetLists(new Hashtable());
            }
            State = SubSystemState.Disconnected;
        }

        public override void Async(string message, object payload)
        {
            // A push naming no known list is dropped whole, with no event.
            List<Invite> list = List(Dot.String("list", payload, string.Empty));
            if (list == null)
            {
                return;
            }
            switch (message)
            {
                case "added":
                case "updated":
                    // Both messages replace an invite with the same id or append a new one. So an
                    // "added" push for an id already held replaces that invite and still raises
                    // OnInviteAdded.
                    Invite invite = new Invite(Dot.Object("invite", payload, new Hashtable()));
                    int at = list.FindIndex(i => i.id == invite.id);
                    if (at >= 0)
                    {
                        list[at] = invite;
                    }
                    else
                    {
                        list.Add(invite);
                    }
                    Raise(message == "added" ? OnInviteAdded : OnInviteUpdated, invite);
                    break;
                case "removed":
                    string id = Dot.String("id", payload, string.Empty);
                    Invite gone = list.Find(i => i.id == id);
                    // An unknown id changes nothing and raises nothing.
                    if (gone != null)
                    {
                        list.Remove(gone);
                        Raise(OnInviteRemoved, gone);
                    }
                    break;
            }
        }

        /// <summary>The pending invite of this category from or to this player; null for none.</summary>
        public Invite GetInvite(Id uid, string category)
        {
            // Received invites are matched by sender first; then sent invites with uid still in
            // remainingTargets. Id's == compares values. The requests lists are not searched.
            Invite found = invites.Find(i => i.category == category && i.sender == uid);
            return found ?? sentInvites.Find(i => i.category == category && i.remainingTargets.Contains(uid));
        }

        public void Refresh(EB.Action<string, InvitesManager> callback)
        {
            Hub.ApiEndPoint.Service(Hub.ApiEndPoint.Get("/invites/refresh"), response =>
            {
                if (response.sucessful)
                {
                    // On failure the lists stay as they were.
                    SetLists(response.hashtable);
                }
                if (callback != null)
                {
                    callback(ErrorOf(response), this);
                }
            });
        }

        public void Accept(string inviteId, EB.Action<string, string, InvitesManager> callback)
        {
            Answer("/invites/accept", inviteId, OnInviteAccepted, callback);
        }

        public void Reject(string inviteId, EB.Action<string, string, InvitesManager> callback)
        {
            Answer("/invites/reject", inviteId, OnInviteRejected, callback);
        }

        void Answer(string path, string inviteId, EB.Action<Invite> answered, EB.Action<string, string, InvitesManager> callback)
        {
            // Only received invites and requests are searched. If the id is in neither, the lists
            // are still replaced on success, but no event is raised.
            Invite invite = invites.Find(i => i.id == inviteId) ?? requests.Find(i => i.id == inviteId);
            Request request = Hub.ApiEndPoint.Post(path);
            request.AddData("id", inviteId);
            Hub.ApiEndPoint.Service(request, response =>
            {
                string err = ErrorOf(response);
                string locErr = null;
                if (response.sucessful)
                {
                    SetLists(response.hashtable);
                    if (invite != null)
                    {
                        // Raised after SetLists: first OnInviteAccepted or OnInviteRejected, then
                        // OnInviteRemoved.
                        Raise(answered, invite);
                        Raise(OnInviteRemoved, invite);
                    }
                }
                else
                {
                    // For example, err "expired" gives key "ID_ERROR_INVITE_EXPIRED". With no
                    // error object the key becomes "ID_ERROR_INVITE_ID_UI_ERROR_UNKNOWN".
                    Localizer.GetString("ID_ERROR_INVITE_" + err.ToUpper(), out locErr);
                }
                if (callback != null)
                {
                    callback(err, locErr, this);
                }
            });
        }

        void SetLists(Hashtable data)
        {
            // A missing key gives an empty list.
            invites = Dot.List<Invite>("invites", data, new List<Invite>());
            requests = Dot.List<Invite>("requests", data, new List<Invite>());
            sentInvites = Dot.List<Invite>("sentInvites", data, new List<Invite>());
            sentRequests = Dot.List<Invite>("sentRequests", data, new List<Invite>());
        }

        List<Invite> List(string name)
        {
            switch (name)
            {
                case "invites": return invites;
                case "requests": return requests;
                case "sentInvites": return sentInvites;
                case "sentRequests": return sentRequests;
                default: return null;
            }
        }

        static void Raise(EB.Action<Invite> handler, Invite invite)
        {
            // An event with no subscribers is null. The handler set in effect at the call is the
            // one invoked.
            if (handler != null)
            {
                handler(invite);
            }
        }

        static string ErrorOf(Response response)
        {
            // Null on success. Otherwise the error's text, or the key "ID_UI_ERROR_UNKNOWN" when
            // the response has no error object.
            return response.sucessful ? null : response.error != null ? response.error.ToString() : "ID_UI_ERROR_UNKNOWN";
        }
    }
}
