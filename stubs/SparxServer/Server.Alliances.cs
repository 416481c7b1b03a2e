// Stand-in for the game's server: crews ("alliances"). The rules are the seed's "alliances" config: what creating
// and joining cost (taken from the player's resources), the ranks (a higher value is a higher rank; max holders;
// entitlements), the pub types ("o" open: joined at once, "p": by request), name and tag lengths, the member limit.
// The seed's "crews" are there from the start, their members players of their own. The creator of a crew holds
// its top rank. Kicking, promoting and demoting need the entitlement and a rank above the member's (and above the
// new rank when promoting); a rank takes no more than its max. When the top-ranked member leaves, the next in rank
// takes the top rank; the last one out closes the crew. A player's first crew sends the config's firstJoinRewards
// as a message gift. Pushes: AlliancesManager "joined", "kicked", "updated", "member-joined", "member-left",
// "member-kicked", "member-updated" ({alliance, uid}) to the members concerned; entries in the crew's activity room.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace SparxServer
{
    public sealed partial class Player
    {
        public Crew Crew;
        public bool HadCrew;
        public long LastLogin;
    }

    public sealed class Crew
    {
        public long Id;
        public string Name, Tag, Msg, PubType, Language, Locale, Country;
        public JsonObject Emblem = new JsonObject();
        public readonly List<CrewMember> Members = new List<CrewMember>();
    }

    public sealed class CrewMember
    {
        public Player Player;
        public string Rank;
    }

    public sealed partial class Server
    {
        List<Crew> _crews;
        long _lastCrewId;

        JsonObject CrewConfig { get { return Seed["alliances"].AsObject(); } }

        // The crews there are; the seed's come first, with their members made on first use.
        List<Crew> Crews
        {
            get
            {
                if (_crews == null)
                {
                    _crews = new List<Crew>();
                    foreach (JsonNode seeded in Seed["crews"].AsArray())
                    {
                        Crew crew = NewCrew((string)seeded["name"], (string)seeded["tag"], (string)seeded["msg"], (string)seeded["pubType"], seeded["emblem"].DeepClone().AsObject());
                        crew.Country = (string)seeded["country"];
                        foreach (JsonNode member in seeded["members"].AsArray())
                        {
                            Player player = new Player { Id = ++_lastPlayerId, Name = (string)member["name"], LastLogin = Now };
                            _players.Add(player);
                            AddMember(crew, player, (string)member["rank"]);
                        }
                    }
                }
                return _crews;
            }
        }

        [LoginData("alliances")]
        JsonNode AlliancesLoginData(Player player)
        {
            player.LastLogin = Now;
            return new JsonObject { ["config"] = CrewConfig.DeepClone(), ["current"] = CrewData(player.Crew) };
        }

        [Route("GET", "/alliances/refresh")]
        JsonNode RefreshAlliance(Call call)
        {
            return Current(call.Player);
        }

        // {aid} → {alliance}
        [Route("GET", "/alliances/details")]
        JsonNode AllianceDetails(Call call)
        {
            return new JsonObject { ["alliance"] = CrewData(FindCrew(call)) };
        }

        // → {alliances}: open crews with room, other than the player's, the biggest first.
        [Route("GET", "/alliances/recommended")]
        JsonNode RecommendedAlliances(Call call)
        {
            IEnumerable<Crew> open = Crews.Where(c => c != call.Player.Crew && IsOpen(c) && c.Members.Count < MembershipMax).OrderByDescending(c => c.Members.Count);
            return new JsonObject { ["alliances"] = new JsonArray(open.Take(10).Select(c => (JsonNode)CrewData(c)).ToArray()) };
        }

        // {name, tag, language?, openOnly, max} → {alliances} whose name and tag contain the text (any case).
        [Route("GET", "/alliances/find")]
        JsonNode FindAlliances(Call call)
        {
            string name = call.String("name") ?? string.Empty;
            string tag = call.String("tag") ?? string.Empty;
            string language = call.String("language");
            bool openOnly = call.Bool("openOnly", false);
            int max = (int)call.Number("max", 10);
            if (name.Length > 0 && name.Length < (int)CrewConfig["name_min_search_len"]) throw new Refusal("name_min_search_len");
            IEnumerable<Crew> found = Crews.Where(c => c.Name.Contains(name, StringComparison.OrdinalIgnoreCase) && c.Tag.Contains(tag, StringComparison.OrdinalIgnoreCase)
                && (language == null || c.Language == language) && (!openOnly || IsOpen(c)));
            return new JsonObject { ["alliances"] = new JsonArray(found.Take(max).Select(c => (JsonNode)CrewData(c)).ToArray()) };
        }

        // {name, tag, msg, pubType, data} → {current}: pays createCost, the player holds the top rank.
        [Route("POST", "/alliances/create")]
        JsonNode CreateAlliance(Call call)
        {
            Player player = call.Player;
            if (player.Crew != null) throw new Refusal("alreadyInAlliance");
            string name = CheckedName(call, null);
            string tag = CheckedTag(call, null);
            string pubType = CheckedPubType(call);
            return Transact(player, granted =>
            {
                foreach (JsonNode cost in CrewConfig["createCost"].AsArray()) Take(player, cost.AsObject(), 1);
                Crew crew = NewCrew(name, tag, call.String("msg") ?? string.Empty, pubType, (call.Data["data"] as JsonObject ?? new JsonObject()).DeepClone().AsObject());
                Join(crew, player, Ranks.First()["name"].GetValue<string>());
                return Current(player);
            });
        }

        // {name, tag, msg, pubType} → {current}: each field that differs needs its change_ entitlement.
        [Route("POST", "/alliances/update")]
        JsonNode UpdateAlliance(Call call)
        {
            CrewMember self = Membership(call.Player);
            Crew crew = call.Player.Crew;
            string name = CheckedName(call, crew);
            string tag = CheckedTag(call, crew);
            string pubType = CheckedPubType(call);
            string msg = call.String("msg") ?? string.Empty;
            if (name != crew.Name) Require(self, "change_name");
            if (tag != crew.Tag) Require(self, "change_tag");
            if (msg != crew.Msg) Require(self, "change_msg");
            if (pubType != crew.PubType) Require(self, "change_pub");
            crew.Name = name;
            crew.Tag = tag;
            crew.Msg = msg;
            crew.PubType = pubType;
            if (call.Data["data"] is JsonObject emblem) crew.Emblem = emblem.DeepClone().AsObject();
            foreach (CrewMember member in crew.Members.Where(m => m.Player != call.Player))
            {
                member.Player.Push("AlliancesManager", "updated", CrewPush(crew, call.Player));
            }
            return Current(call.Player);
        }

        // {aid} → {current}: an open crew with room, paying joinCost.
        [Route("POST", "/alliances/join")]
        JsonNode JoinAlliance(Call call)
        {
            Crew crew = FindCrew(call);
            if (call.Player.Crew != null) throw new Refusal("alreadyInAlliance");
            if (!IsOpen(crew)) throw new Refusal("private");
            if (crew.Members.Count >= MembershipMax) throw new Refusal("full");
            return Transact(call.Player, granted =>
            {
                foreach (JsonNode cost in CrewConfig["joinCost"].AsArray()) Take(call.Player, cost.AsObject(), 1);
                Join(crew, call.Player, Ranks.Last()["name"].GetValue<string>());
                return Current(call.Player);
            });
        }

        // {aid} → {}: an "alliance_join" request to the crew's members who may accept one ("kick" entitlement).
        [Route("POST", "/alliances/requestJoin")]
        JsonNode RequestJoinAlliance(Call call)
        {
            Crew crew = FindCrew(call);
            if (call.Player.Crew == crew) throw new Refusal("alreadyInAlliance");
            if (crew.Members.Count >= MembershipMax) throw new Refusal("full");
            if (_invites.Any(i => i.Category == "alliance_join" && i.Kind == "request" && i.Sender == call.Player && i.Crew == crew)) throw new Refusal("alreadyRequested");
            List<Player> leaders = crew.Members.Where(m => HasEntitlement(m, "kick")).Select(m => m.Player).ToList();
            SendInvite("alliance_join", "request", call.Player, crew, new JsonObject { ["name"] = crew.Name }, leaders);
            return new JsonObject();
        }

        // {uid} → {}: an "alliance_join" invite from the player's crew to the player named.
        [Route("POST", "/alliances/invite")]
        JsonNode InviteToAlliance(Call call)
        {
            Membership(call.Player);
            Crew crew = call.Player.Crew;
            Player other = OtherPlayer(call);
            if (other.Crew == crew) throw new Refusal("alreadyInAlliance");
            if (crew.Members.Count >= MembershipMax) throw new Refusal("full");
            if (_invites.Any(i => i.Category == "alliance_join" && i.Kind == "invite" && i.Crew == crew && i.Remaining.Contains(other))) throw new Refusal("alreadyInvited");
            SendInvite("alliance_join", "invite", call.Player, crew, new JsonObject { ["name"] = crew.Name }, new List<Player> { other });
            return new JsonObject();
        }

        // {category, data} → {}: a request to every other member, e.g. "help" with a mechanic task.
        [Route("POST", "/alliances/requestMembers")]
        JsonNode RequestMembers(Call call)
        {
            CrewMember self = Membership(call.Player);
            string category = call.Required("category");
            if (category == "help") Require(self, "request");
            JsonObject data = call.Data["data"] as JsonObject ?? new JsonObject();
            List<Player> others = call.Player.Crew.Members.Where(m => m.Player != call.Player).Select(m => m.Player).ToList();
            if (others.Count == 0) throw new Refusal("no_members");
            SendInvite(category, "request", call.Player, call.Player.Crew, data.DeepClone().AsObject(), others);
            return new JsonObject();
        }

        // → {current: null}
        [Route("POST", "/alliances/leave")]
        JsonNode LeaveAlliance(Call call)
        {
            Membership(call.Player);
            Crew crew = call.Player.Crew;
            RemoveMember(crew, call.Player);
            Activity(crew, "member-left", call.Player.Name);
            foreach (CrewMember member in crew.Members)
            {
                member.Player.Push("AlliancesManager", "member-left", CrewPush(crew, call.Player));
            }
            return Current(call.Player);
        }

        // {uid} → {current}
        [Route("POST", "/alliances/kick")]
        JsonNode KickMember(Call call)
        {
            CrewMember self = Membership(call.Player);
            Require(self, "kick");
            CrewMember target = Target(call, self);
            Crew crew = call.Player.Crew;
            RemoveMember(crew, target.Player);
            Activity(crew, "member-kicked", target.Player.Name);
            target.Player.Push("AlliancesManager", "kicked", CrewPush(crew, target.Player));
            foreach (CrewMember member in crew.Members.Where(m => m.Player != call.Player))
            {
                member.Player.Push("AlliancesManager", "member-kicked", CrewPush(crew, target.Player));
            }
            return Current(call.Player);
        }

        // {uid, rank} → {current}: to the next rank up, which must stay below the player's own.
        [Route("POST", "/alliances/promote")]
        JsonNode PromoteMember(Call call)
        {
            return ChangeRank(call, "promote", 1);
        }

        // {uid, rank} → {current}: to the next rank down.
        [Route("POST", "/alliances/demote")]
        JsonNode DemoteMember(Call call)
        {
            return ChangeRank(call, "demote", -1);
        }

        JsonNode ChangeRank(Call call, string entitlement, int direction)
        {
            CrewMember self = Membership(call.Player);
            Require(self, entitlement);
            CrewMember target = Target(call, self);
            string rankName = call.Required("rank");
            JsonNode rank = Ranks.FirstOrDefault(r => (string)r["name"] == rankName);
            if (rank == null) throw new Refusal("no rank " + rankName);
            int value = (int)rank["value"];
            int current = RankValue(target.Rank);
            JsonNode next = direction > 0
                ? Ranks.Where(r => (int)r["value"] > current).OrderBy(r => (int)r["value"]).FirstOrDefault()
                : Ranks.Where(r => (int)r["value"] < current).OrderByDescending(r => (int)r["value"]).FirstOrDefault();
            if (next == null || (int)next["value"] != value) throw new Refusal("invalid_rank");
            if (direction > 0 && value >= RankValue(self.Rank)) throw new Refusal("insufficient_rank");
            Crew crew = call.Player.Crew;
            if (crew.Members.Count(m => m.Rank == rankName) >= (int)rank["max"]) throw new Refusal("rank_full");
            target.Rank = rankName;
            Activity(crew, "member-" + entitlement + "d", target.Player.Name);
            foreach (CrewMember member in crew.Members.Where(m => m.Player != call.Player))
            {
                member.Player.Push("AlliancesManager", "member-updated", CrewPush(crew, target.Player));
            }
            return Current(call.Player);
        }

        // The player joins the crew at that rank: the crew's rooms, the first-crew gift, the others told.
        void Join(Crew crew, Player player, string rank)
        {
            AddMember(crew, player, rank);
            Activity(crew, "member-joined", player.Name);
            foreach (CrewMember member in crew.Members.Where(m => m.Player != player))
            {
                member.Player.Push("AlliancesManager", "member-joined", CrewPush(crew, player));
            }
            if (!player.HadCrew)
            {
                player.HadCrew = true;
                JsonArray rewards = CrewConfig["firstJoinRewards"].AsArray();
                if (rewards.Count > 0)
                {
                    SendMessage(player, new JsonObject
                    {
                        ["title"] = "ID_UI_CREW_FIRST_JOIN_TITLE",
                        ["subject"] = "ID_UI_CREW_FIRST_JOIN_SUBJECT",
                        ["body"] = "ID_UI_CREW_FIRST_JOIN_BODY",
                        ["prefab"] = "AllianceJoinReward",
                    }, rewards);
                }
            }
        }

        Crew NewCrew(string name, string tag, string msg, string pubType, JsonObject emblem)
        {
            Crew crew = new Crew { Id = ++_lastCrewId, Name = name, Tag = tag, Msg = msg, PubType = pubType, Emblem = emblem, Language = "en", Locale = "en-US", Country = "US" };
            _crews.Add(crew);
            return crew;
        }

        void AddMember(Crew crew, Player player, string rank)
        {
            crew.Members.Add(new CrewMember { Player = player, Rank = rank });
            player.Crew = crew;
            CrewRoomsJoined(crew, player);
        }

        // The player is out of the crew; the next in rank takes the top rank if its holder left; an empty crew closes.
        void RemoveMember(Crew crew, Player player)
        {
            CrewMember leaving = crew.Members.First(m => m.Player == player);
            crew.Members.Remove(leaving);
            player.Crew = null;
            CrewRoomsLeft(crew, player);
            string top = Ranks.First()["name"].GetValue<string>();
            if (crew.Members.Count == 0)
            {
                _crews.Remove(crew);
            }
            else if (leaving.Rank == top && !crew.Members.Any(m => m.Rank == top))
            {
                CrewMember heir = crew.Members.OrderByDescending(m => RankValue(m.Rank)).First();
                heir.Rank = top;
            }
        }

        JsonObject Current(Player player)
        {
            return new JsonObject { ["current"] = CrewData(player.Crew) };
        }

        JsonObject CrewPush(Crew crew, Player about)
        {
            return new JsonObject { ["alliance"] = CrewData(crew), ["uid"] = about.Id };
        }

        JsonObject CrewData(Crew crew)
        {
            if (crew == null) return null;
            JsonArray members = new JsonArray();
            long streetCred = 0;
            foreach (CrewMember member in crew.Members)
            {
                long stc = member.Player.Resource("stc");
                streetCred += stc;
                members.Add(new JsonObject { ["uid"] = member.Player.Id, ["name"] = member.Player.Name, ["rank"] = member.Rank, ["lastLogin"] = member.Player.LastLogin, ["stats"] = new JsonObject { ["stc"] = stc } });
            }
            return new JsonObject
            {
                ["aid"] = crew.Id, ["name"] = crew.Name, ["tag"] = crew.Tag, ["msg"] = crew.Msg, ["pubType"] = crew.PubType,
                ["language"] = crew.Language, ["locale"] = crew.Locale, ["country"] = crew.Country, ["data"] = crew.Emblem.DeepClone(),
                ["stats"] = new JsonObject { ["stc"] = streetCred }, ["members"] = members,
            };
        }

        Crew FindCrew(Call call)
        {
            long aid = (long)call.Number("aid", 0);
            Crew crew = Crews.FirstOrDefault(c => c.Id == aid);
            if (crew == null) throw new Refusal("no_alliance");
            return crew;
        }

        static CrewMember Membership(Player player)
        {
            if (player.Crew == null) throw new Refusal("notInAlliance");
            return player.Crew.Members.First(m => m.Player == player);
        }

        // The member {uid} names, who must rank below the player.
        CrewMember Target(Call call, CrewMember self)
        {
            long uid = (long)call.Number("uid", 0);
            CrewMember target = self.Player.Crew.Members.FirstOrDefault(m => m.Player.Id == uid);
            if (target == null || target == self) throw new Refusal("no_member");
            if (RankValue(target.Rank) >= RankValue(self.Rank)) throw new Refusal("insufficient_rank");
            return target;
        }

        void Require(CrewMember member, string entitlement)
        {
            if (!HasEntitlement(member, entitlement)) throw new Refusal("no_entitlement");
        }

        bool HasEntitlement(CrewMember member, string entitlement)
        {
            JsonNode rank = Ranks.FirstOrDefault(r => (string)r["name"] == member.Rank);
            return rank != null && rank["entitlements"].AsArray().Any(e => (string)e == entitlement);
        }

        // The ranks, the highest first.
        List<JsonNode> Ranks
        {
            get { return CrewConfig["ranks"].AsArray().OrderByDescending(r => (int)r["value"]).ToList(); }
        }

        int RankValue(string name)
        {
            JsonNode rank = Ranks.FirstOrDefault(r => (string)r["name"] == name);
            return rank == null ? 0 : (int)rank["value"];
        }

        int MembershipMax { get { return (int)CrewConfig["membership_max"]; } }

        bool IsOpen(Crew crew)
        {
            JsonNode pubType = CrewConfig["pubTypes"][crew.PubType];
            return pubType != null && (bool)pubType["isPublic"];
        }

        string CheckedName(Call call, Crew self)
        {
            string name = (call.String("name") ?? string.Empty).Trim();
            if (name.Length < (int)CrewConfig["name_min_len"]) throw new Refusal("name_min_len");
            if (name.Length > (int)CrewConfig["name_max_len"]) throw new Refusal("name_max_len");
            if (Crews.Any(c => c != self && string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase))) throw new Refusal("name_taken");
            return name;
        }

        string CheckedTag(Call call, Crew self)
        {
            string tag = (call.String("tag") ?? string.Empty).Trim();
            if (tag.Length < (int)CrewConfig["tag_min_len"]) throw new Refusal("tag_min_len");
            if (tag.Length > (int)CrewConfig["tag_max_len"]) throw new Refusal("tag_max_len");
            if (Crews.Any(c => c != self && string.Equals(c.Tag, tag, StringComparison.OrdinalIgnoreCase))) throw new Refusal("tag_taken");
            return tag;
        }

        string CheckedPubType(Call call)
        {
            string pubType = call.String("pubType") ?? string.Empty;
            if (CrewConfig["pubTypes"][pubType] == null) throw new Refusal("invalid_pub_type");
            return pubType;
        }
    }
}
