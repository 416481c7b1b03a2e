// Stand-in for the game's server: invites and requests between players. An invite or request has a category
// ("friend_join", "alliance_join", "help"), a sender, the crew it is about (organization, 0 for none), data, an
// expiry (the seed's "inviteExpirySeconds" for its category) and the targets still to answer it, who accepted and who
// rejected. Each player sees the invites and requests sent to them that they have not answered, and those they sent
// while some target has not. Accepting: "friend_join" makes friends, an "alliance_join" request puts its sender in the
// crew (and is done for every target), an "alliance_join" invite puts the target in the sender's crew, "help" counts
// the helper. Pushes to InvitesManager: "added" / "updated" {list, invite}, "removed" {list, id}.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace SparxServer
{
    public sealed class InviteRecord
    {
        public string Id, Category, Kind;
        public Player Sender;
        public Crew Crew;
        public JsonObject Data;
        public long Expiry;
        public readonly List<Player> Remaining = new List<Player>();
        public readonly List<Player> Accepted = new List<Player>();
        public readonly List<Player> Rejected = new List<Player>();
    }

    public sealed partial class Server
    {
        readonly List<InviteRecord> _invites = new List<InviteRecord>();
        long _lastInviteId;

        [LoginData("invites")]
        JsonNode InvitesLoginData(Player player)
        {
            return InviteLists(player);
        }

        [Route("GET", "/invites/refresh")]
        JsonNode RefreshInvites(Call call)
        {
            return InviteLists(call.Player);
        }

        // {id} → the player's lists, the invite answered.
        [Route("POST", "/invites/accept")]
        JsonNode AcceptInvite(Call call)
        {
            InviteRecord invite = Answerable(call);
            Player player = call.Player;
            switch (invite.Category)
            {
                case "friend_join":
                    MakeFriends(invite.Sender, player);
                    break;
                case "alliance_join":
                    Player joining = invite.Kind == "request" ? invite.Sender : player;
                    Crew crew = invite.Crew;
                    if (!Crews.Contains(crew)) throw new Refusal("no_alliance");
                    if (joining.Crew != null) throw new Refusal("alreadyInAlliance");
                    if (crew.Members.Count >= MembershipMax) throw new Refusal("full");
                    Join(crew, joining, Ranks.Last()["name"].GetValue<string>());
                    if (joining != player) joining.Push("AlliancesManager", "joined", CrewPush(crew, joining));
                    break;
            }
            invite.Remaining.Remove(player);
            invite.Accepted.Add(player);
            if (invite.Category == "alliance_join" && invite.Kind == "request")
            {
                foreach (Player other in invite.Remaining.ToList())
                {
                    invite.Remaining.Remove(other);
                    other.Push("InvitesManager", "removed", new JsonObject { ["list"] = "requests", ["id"] = invite.Id });
                }
            }
            Answered(invite);
            return InviteLists(player);
        }

        // {id} → the player's lists, the invite answered.
        [Route("POST", "/invites/reject")]
        JsonNode RejectInvite(Call call)
        {
            InviteRecord invite = Answerable(call);
            invite.Remaining.Remove(call.Player);
            invite.Rejected.Add(call.Player);
            Answered(invite);
            return InviteLists(call.Player);
        }

        void SendInvite(string category, string kind, Player sender, Crew crew, JsonObject data, List<Player> targets)
        {
            JsonNode seconds = Seed["inviteExpirySeconds"][category];
            InviteRecord invite = new InviteRecord
            {
                Id = "inv" + ++_lastInviteId, Category = category, Kind = kind, Sender = sender, Crew = crew, Data = data,
                Expiry = seconds == null ? 0 : Now + (long)seconds,
            };
            invite.Remaining.AddRange(targets);
            _invites.Add(invite);
            foreach (Player target in targets)
            {
                target.Push("InvitesManager", "added", new JsonObject { ["list"] = kind == "invite" ? "invites" : "requests", ["invite"] = InviteData(invite) });
            }
            sender.Push("InvitesManager", "added", new JsonObject { ["list"] = SentList(invite), ["invite"] = InviteData(invite) });
        }

        InviteRecord Answerable(Call call)
        {
            string id = call.Required("id");
            InviteRecord invite = _invites.FirstOrDefault(i => i.Id == id && i.Remaining.Contains(call.Player));
            if (invite == null) throw new Refusal("no_invite");
            if (IsExpired(invite)) throw new Refusal("expired");
            return invite;
        }

        // Tells the sender; an invite nobody has left to answer is done.
        void Answered(InviteRecord invite)
        {
            if (invite.Remaining.Count == 0)
            {
                _invites.Remove(invite);
                invite.Sender.Push("InvitesManager", "removed", new JsonObject { ["list"] = SentList(invite), ["id"] = invite.Id });
            }
            else
            {
                invite.Sender.Push("InvitesManager", "updated", new JsonObject { ["list"] = SentList(invite), ["invite"] = InviteData(invite) });
            }
        }

        static string SentList(InviteRecord invite)
        {
            return invite.Kind == "invite" ? "sentInvites" : "sentRequests";
        }

        static bool IsExpired(InviteRecord invite)
        {
            return invite.Expiry != 0 && invite.Expiry <= Now;
        }

        JsonObject InviteLists(Player player)
        {
            _invites.RemoveAll(IsExpired);
            return new JsonObject
            {
                ["invites"] = InviteArray(i => i.Kind == "invite" && i.Remaining.Contains(player)),
                ["requests"] = InviteArray(i => i.Kind == "request" && i.Remaining.Contains(player)),
                ["sentInvites"] = InviteArray(i => i.Kind == "invite" && i.Sender == player),
                ["sentRequests"] = InviteArray(i => i.Kind == "request" && i.Sender == player),
            };
        }

        JsonArray InviteArray(System.Func<InviteRecord, bool> which)
        {
            return new JsonArray(_invites.Where(which).Select(i => (JsonNode)InviteData(i)).ToArray());
        }

        static JsonObject InviteData(InviteRecord invite)
        {
            return new JsonObject
            {
                ["id"] = invite.Id, ["category"] = invite.Category, ["type"] = invite.Kind,
                ["sender"] = invite.Sender.Id, ["senderName"] = invite.Sender.Name,
                ["organization"] = invite.Crew == null ? 0 : invite.Crew.Id, ["data"] = invite.Data.DeepClone(), ["expiry"] = invite.Expiry,
                ["remainingTargets"] = new JsonArray(invite.Remaining.Select(p => (JsonNode)p.Id).ToArray()),
                ["acceptedTargets"] = new JsonArray(invite.Accepted.Select(p => (JsonNode)p.Id).ToArray()),
                ["rejectedTargets"] = new JsonArray(invite.Rejected.Select(p => (JsonNode)p.Id).ToArray()),
            };
        }
    }
}
