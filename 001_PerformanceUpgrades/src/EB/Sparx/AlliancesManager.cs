using System.Collections;

namespace EB.Sparx
{
    /// <summary>
    /// Crews: the local player's crew and the config come with the login data ("alliances":
    /// {config, current}); the calls below ask the server (routes under /alliances/) and keep DB up
    /// to date from its replies ({current} after a change, {alliance} for details, {alliances}
    /// for a list). The local-user events fire when the player's crew changes (joined, left,
    /// kicked, updated), the member events when a member of it does, by the player's own call or
    /// by a server push ("joined", "kicked", "updated", "member-joined", "member-left",
    /// "member-kicked", "member-updated", each {alliance, uid}). Callbacks get the server's
    /// error (null on success), with three arguments also its localized text, and DB.
    /// </summary>
    public class AlliancesManager : SubSystem
    {
        public delegate void AllianceEventDel(AllianceMember member, Alliance alliance);
        public delegate void AllianceLocalUserEventDel(Alliance alliance);

        public AllianceLocalUserEventDel OnLocalUserJoined;
        public AllianceLocalUserEventDel OnLocalUserLeft;
        public AllianceLocalUserEventDel OnLocalUserKicked;
        public AllianceLocalUserEventDel OnLocalUserAllianceUpdated;
        public AllianceEventDel OnMemberJoined;
        public AllianceEventDel OnMemberLeft;
        public AllianceEventDel OnMemberKicked;
        public AllianceEventDel OnMemberUpdated;

        public AlliancesDB DB { get; private set; }

        public AlliancesManager()
        {
            DB = new AlliancesDB();
        }

        public override void Connect()
        {
            Hashtable data = Dot.Object("alliances", Hub.LoginManager.LoginData, new Hashtable());
            DB = new AlliancesDB();
            DB.config = new AlliancesConfig(Dot.Object("config", data, new Hashtable()));
            DB.currentAlliance = DB.Store(Dot.Object("current", data, null));
            State = SubSystemState.Connected;
        }

        public override void Disconnect(bool isLogout)
        {
            if (isLogout)
            {
                DB = new AlliancesDB();
            }
            State = SubSystemState.Disconnected;
        }

        public override void Async(string message, object payload)
        {
            Alliance previous = DB.currentAlliance;
            Id uid = new Id(Dot.Find("uid", payload));
            AllianceMember before = previous != null ? previous.members.Find(m => m.uid == uid) : null;
            Alliance alliance = DB.Store(Dot.Object("alliance", payload, null));
            switch (message)
            {
                case "joined":
                case "updated":
                    SetCurrent(alliance, OnLocalUserLeft);
                    break;
                case "kicked":
                    SetCurrent(null, OnLocalUserKicked);
                    break;
                case "member-joined":
                    Raise(OnMemberJoined, alliance.members.Find(m => m.uid == uid), alliance);
                    break;
                case "member-left":
                    Raise(OnMemberLeft, before, alliance);
                    break;
                case "member-kicked":
                    Raise(OnMemberKicked, before, alliance);
                    break;
                case "member-updated":
                    Raise(OnMemberUpdated, alliance.members.Find(m => m.uid == uid), alliance);
                    break;
            }
        }

        public void Refresh(EB.Action<string, AlliancesDB> callback)
        {
            Call(Hub.ApiEndPoint.Get("/alliances/refresh"), callback, result => SetCurrent(DB.Store(Dot.Object("current", result, null)), OnLocalUserLeft));
        }

        public void GetAllianceDetails(Id aid, EB.Action<string, AlliancesDB> callback)
        {
            Request request = Hub.ApiEndPoint.Get("/alliances/details");
            request.AddData("aid", aid.Value);
            Call(request, callback, result => DB.Store(Dot.Object("alliance", result, null)));
        }

        public void FindRecommendedAlliances(EB.Action<string, AlliancesDB> callback)
        {
            Call(Hub.ApiEndPoint.Get("/alliances/recommended"), callback, result => DB.recommendedResults = DB.StoreAll(Dot.Array("alliances", result, null)));
        }

        /// <summary>Crews whose name and tag contain the given text (any case), in the given language if one is given, only those open to join if openOnly; at most max.</summary>
        public void FindAlliances(string name, string tag, string language, bool openOnly, int max, EB.Action<string, AlliancesDB> callback)
        {
            Request request = Hub.ApiEndPoint.Get("/alliances/find");
            request.AddData("name", name ?? string.Empty);
            request.AddData("tag", tag ?? string.Empty);
            if (language != null)
            {
                request.AddData("language", language);
            }
            request.AddData("openOnly", openOnly);
            request.AddData("max", max);
            Call(request, callback, result => DB.searchResults = DB.StoreAll(Dot.Array("alliances", result, null)));
        }

        public void CreateAlliance(AllianceCreateData data, EB.Action<string, AlliancesDB> callback)
        {
            Call(WithCreateData(Hub.ApiEndPoint.Post("/alliances/create"), data), callback, ChangeCurrent);
        }

        public void UpdateAlliance(AllianceCreateData data, EB.Action<string, AlliancesDB> callback)
        {
            Call(WithCreateData(Hub.ApiEndPoint.Post("/alliances/update"), data), callback, ChangeCurrent);
        }

        /// <summary>Joins a public crew at once (paying the config's joinCost).</summary>
        public void JoinAlliance(Id aid, EB.Action<string, AlliancesDB> callback)
        {
            Request request = Hub.ApiEndPoint.Post("/alliances/join");
            request.AddData("aid", aid.Value);
            Call(request, callback, ChangeCurrent);
        }

        public void LeaveAlliance(EB.Action<string, AlliancesDB> callback)
        {
            Call(Hub.ApiEndPoint.Post("/alliances/leave"), callback, ChangeCurrent);
        }

        /// <summary>Asks a crew's leaders to let the player in (an "alliance_join" request they accept or reject).</summary>
        public void RequestJoinAlliance(Id aid, EB.Action<string, string, AlliancesDB> callback)
        {
            Request request = Hub.ApiEndPoint.Post("/alliances/requestJoin");
            request.AddData("aid", aid.Value);
            Call(request, callback, null);
        }

        /// <summary>Invites a player into the player's crew (an "alliance_join" invite they accept or reject).</summary>
        public void InviteMember(Id uid, EB.Action<string, string, AlliancesDB> callback)
        {
            Call(MemberRequest("/alliances/invite", uid, null), callback, null);
        }

        /// <summary>Sends the other members a request of this category (e.g. "help" with a mechanic task); it shows in InvitesManager.sentRequests.</summary>
        public void RequestMembers(string category, Hashtable data, EB.Action<string, string, AlliancesDB> callback)
        {
            Request request = Hub.ApiEndPoint.Post("/alliances/requestMembers");
            request.AddData("category", category);
            request.AddData("data", data ?? new Hashtable());
            Call(request, callback, null);
        }

        public void KickMember(Id uid, EB.Action<string, string, AlliancesDB> callback)
        {
            AllianceMember member = FindMember(uid);
            Call(MemberRequest("/alliances/kick", uid, null), callback, result =>
            {
                ChangeCurrent(result);
                Raise(OnMemberKicked, member, DB.currentAlliance);
            });
        }

        public void PromoteMember(Id uid, string rankName, EB.Action<string, string, AlliancesDB> callback)
        {
            Call(MemberRequest("/alliances/promote", uid, rankName), callback, result => MemberChanged(result, uid));
        }

        public void DemoteMember(Id uid, string rankName, EB.Action<string, string, AlliancesDB> callback)
        {
            Call(MemberRequest("/alliances/demote", uid, rankName), callback, result => MemberChanged(result, uid));
        }

        Request WithCreateData(Request request, AllianceCreateData data)
        {
            request.AddData("name", data.name ?? string.Empty);
            request.AddData("tag", data.tag ?? string.Empty);
            request.AddData("msg", data.msg ?? string.Empty);
            request.AddData("pubType", data.pubType ?? string.Empty);
            if (data.data != null)
            {
                request.AddData("data", data.data);
            }
            return request;
        }

        Request MemberRequest(string path, Id uid, string rankName)
        {
            Request request = Hub.ApiEndPoint.Post(path);
            request.AddData("uid", uid.Value);
            if (rankName != null)
            {
                request.AddData("rank", rankName);
            }
            return request;
        }

        AllianceMember FindMember(Id uid)
        {
            return DB.currentAlliance != null ? DB.currentAlliance.members.Find(m => m.uid == uid) : null;
        }

        void MemberChanged(object result, Id uid)
        {
            ChangeCurrent(result);
            Raise(OnMemberUpdated, FindMember(uid), DB.currentAlliance);
        }

        /// <summary>A reply {current} to the player's own change: joining, creating, updating or leaving.</summary>
        void ChangeCurrent(object result)
        {
            SetCurrent(DB.Store(Dot.Object("current", result, null)), OnLocalUserLeft);
        }

        /// <summary>Makes next the player's crew and tells the listeners how it changed; departed is the event for losing it.</summary>
        void SetCurrent(Alliance next, AllianceLocalUserEventDel departed)
        {
            Alliance previous = DB.currentAlliance;
            DB.currentAlliance = next;
            if (previous != null && previous != next && departed != null)
            {
                departed(previous);
            }
            if (next != null)
            {
                AllianceLocalUserEventDel changed = previous == next ? OnLocalUserAllianceUpdated : OnLocalUserJoined;
                if (changed != null)
                {
                    changed(next);
                }
            }
        }

        static void Raise(AllianceEventDel handler, AllianceMember member, Alliance alliance)
        {
            if (handler != null)
            {
                handler(member, alliance);
            }
        }

        void Call(Request request, EB.Action<string, AlliancesDB> callback, EB.Action<object> onSuccess)
        {
            Call(request, (err, locErr, db) =>
            {
                if (callback != null)
                {
                    callback(err, db);
                }
            }, onSuccess);
        }

        void Call(Request request, EB.Action<string, string, AlliancesDB> callback, EB.Action<object> onSuccess)
        {
            Hub.ApiEndPoint.Service(request, response =>
            {
                string err = null;
                string locErr = null;
                if (response.sucessful)
                {
                    if (onSuccess != null)
                    {
                        onSuccess(response.result);
                    }
                }
                else
                {
                    err = response.error != null ? response.error.ToString() : "ID_UI_ERROR_UNKNOWN";
                    Localizer.GetString("ID_ERROR_ALLIANCE_" + err.ToUpper(), out locErr);
                }
                if (callback != null)
                {
                    callback(err, locErr, DB);
                }
            });
        }
    }
}
