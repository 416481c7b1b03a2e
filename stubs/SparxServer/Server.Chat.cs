// Stand-in for the game's server: chat rooms and friends. Rooms: "global" (type global, everyone; it starts with the
// seed's "globalChat" lines from the crews' members), each crew's chat ("crew<aid>", type private, friendly name the
// crew id) and activity feed ("crew<aid>_activity", type activity, friendly name "<aid>_activity", written by the
// server), and one room for each pair of friends (type direct). A room keeps its last 100 lines {ts, uid, naid, name,
// text, attributes, url}; a line sent is pushed to the room's other members. Friends are made by accepting a
// "friend_join" invite. Pushes to ChatManager: "message" {room, item}, "joined" {room}, "left" {room: name},
// "friend-added" / "friend-removed" {uid}.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace SparxServer
{
    public sealed partial class Player
    {
        public readonly List<Player> Friends = new List<Player>();
        // Chat bans by room type: {type, expiry (posix seconds, 0 for ever)}.
        public readonly List<JsonObject> ChatBans = new List<JsonObject>();
    }

    public sealed class ChatRoomState
    {
        public string Name, Type, Friendly;
        // The players in the room; null for everyone.
        public List<Player> Members;
        public readonly List<JsonObject> Items = new List<JsonObject>();
    }

    public sealed partial class Server
    {
        const int RoomLines = 100;
        readonly Dictionary<string, ChatRoomState> _rooms = new Dictionary<string, ChatRoomState>();

        ChatRoomState Room(string name, string type, string friendly)
        {
            ChatRoomState room;
            if (!_rooms.TryGetValue(name, out room))
            {
                room = new ChatRoomState { Name = name, Type = type, Friendly = friendly, Members = type == "global" ? null : new List<Player>() };
                _rooms.Add(name, room);
            }
            return room;
        }

        // Made with the seed's lines ("globalChat") from its other players, the crews' members.
        ChatRoomState GlobalRoom
        {
            get
            {
                if (_rooms.ContainsKey("global")) return _rooms["global"];
                ChatRoomState room = Room("global", "global", "global");
                foreach (JsonNode line in Seed["globalChat"].AsArray())
                {
                    Player from = Crews.SelectMany(c => c.Members).Select(m => m.Player).First(p => p.Name == (string)line["name"]);
                    room.Items.Add(Line(from, (string)line["text"], new JsonObject { ["atag"] = from.Crew.Tag }));
                }
                return room;
            }
        }

        ChatRoomState CrewRoom(Crew crew) { return Room("crew" + crew.Id, "private", crew.Id.ToString()); }

        ChatRoomState ActivityRoom(Crew crew) { return Room("crew" + crew.Id + "_activity", "activity", crew.Id + "_activity"); }

        ChatRoomState DirectRoom(Player a, Player b)
        {
            Player low = a.Id < b.Id ? a : b, high = a.Id < b.Id ? b : a;
            return Room("direct" + low.Id + "_" + high.Id, "direct", "direct" + low.Id + "_" + high.Id);
        }

        bool InRoom(ChatRoomState room, Player player)
        {
            return room.Members == null || room.Members.Contains(player);
        }

        [LoginData("chat")]
        JsonNode ChatLoginData(Player player)
        {
            ChatRoomState global = GlobalRoom;
            return new JsonObject
            {
                ["enabled"] = true,
                ["defaultRoom"] = global.Name,
                ["rooms"] = new JsonArray(_rooms.Values.Where(r => InRoom(r, player)).Select(r => (JsonNode)RoomData(r, player)).ToArray()),
                ["friends"] = new JsonArray(player.Friends.Select(f => (JsonNode)f.Id).ToArray()),
                ["bans"] = new JsonArray(player.ChatBans.Select(b => b.DeepClone()).ToArray()),
            };
        }

        // {room, text, attributes?} → {item}: a line from the player, who must be in the room and not banned from its type.
        [Route("POST", "/chat/send")]
        JsonNode SendChat(Call call)
        {
            ChatRoomState room;
            if (!_rooms.TryGetValue(call.Required("room"), out room) || !InRoom(room, call.Player) || room.Type == "activity") throw new Refusal("ID_ERROR_CHAT_INVALID_CHANNEL");
            string text = (call.String("text") ?? string.Empty).Trim();
            if (text.Length == 0) throw new Refusal("empty message");
            if (call.Player.ChatBans.Any(b => (string)b["type"] == room.Type && ((long)b["expiry"] == 0 || (long)b["expiry"] > Now))) throw new Refusal("banned");
            JsonObject item = Line(call.Player, text, (call.Data["attributes"] as JsonObject ?? new JsonObject()).DeepClone().AsObject());
            AddLine(room, item, call.Player);
            return new JsonObject { ["item"] = item.DeepClone() };
        }

        // {uid} → {}: a "friend_join" invite to the player named.
        [Route("POST", "/chat/inviteFriend")]
        JsonNode InviteFriend(Call call)
        {
            Player other = OtherPlayer(call);
            if (call.Player.Friends.Contains(other)) throw new Refusal("alreadyFriends");
            if (_invites.Any(i => i.Category == "friend_join" && i.Sender == call.Player && i.Remaining.Contains(other))) throw new Refusal("alreadyInvited");
            SendInvite("friend_join", "invite", call.Player, null, new JsonObject(), new List<Player> { other });
            return new JsonObject();
        }

        // {uid} → {}
        [Route("POST", "/chat/removeFriend")]
        JsonNode RemoveFriend(Call call)
        {
            Player other = OtherPlayer(call);
            if (!call.Player.Friends.Contains(other)) throw new Refusal("notFriends");
            call.Player.Friends.Remove(other);
            other.Friends.Remove(call.Player);
            ChatRoomState room = DirectRoom(call.Player, other);
            foreach (Player player in new[] { call.Player, other })
            {
                room.Members.Remove(player);
                player.Push("ChatManager", "left", new JsonObject { ["room"] = room.Name });
                player.Push("ChatManager", "friend-removed", new JsonObject { ["uid"] = (player == other ? call.Player : other).Id });
            }
            return new JsonObject();
        }

        Player OtherPlayer(Call call)
        {
            long uid = (long)call.Number("uid", 0);
            Player other = _players.Find(p => p.Id == uid);
            if (other == null || other == call.Player) throw new Refusal("no_user");
            return other;
        }

        void MakeFriends(Player a, Player b)
        {
            if (a.Friends.Contains(b)) return;
            a.Friends.Add(b);
            b.Friends.Add(a);
            ChatRoomState room = DirectRoom(a, b);
            room.Members.Add(a);
            room.Members.Add(b);
            foreach (Player player in new[] { a, b })
            {
                player.Push("ChatManager", "joined", new JsonObject { ["room"] = RoomData(room, player) });
                player.Push("ChatManager", "friend-added", new JsonObject { ["uid"] = (player == a ? b : a).Id });
            }
        }

        void CrewRoomsJoined(Crew crew, Player player)
        {
            foreach (ChatRoomState room in new[] { CrewRoom(crew), ActivityRoom(crew) })
            {
                room.Members.Add(player);
                player.Push("ChatManager", "joined", new JsonObject { ["room"] = RoomData(room, player) });
            }
        }

        void CrewRoomsLeft(Crew crew, Player player)
        {
            foreach (ChatRoomState room in new[] { CrewRoom(crew), ActivityRoom(crew) })
            {
                room.Members.Remove(player);
                player.Push("ChatManager", "left", new JsonObject { ["room"] = room.Name });
            }
        }

        // A line in the crew's activity feed, e.g. "member-joined" with the member's name.
        void Activity(Crew crew, string eventName, string name)
        {
            JsonObject item = new JsonObject
            {
                ["ts"] = Now, ["uid"] = 0, ["naid"] = 0, ["name"] = crew.Name, ["text"] = name,
                ["attributes"] = new JsonObject { ["eventName"] = eventName, ["name"] = name }, ["url"] = string.Empty,
            };
            AddLine(ActivityRoom(crew), item, null);
        }

        JsonObject Line(Player from, string text, JsonObject attributes)
        {
            return new JsonObject
            {
                ["ts"] = Now, ["uid"] = from.Id, ["naid"] = from.Id, ["name"] = from.Name,
                ["text"] = text, ["attributes"] = attributes, ["url"] = string.Empty,
            };
        }

        void AddLine(ChatRoomState room, JsonObject item, Player sender)
        {
            room.Items.Add(item);
            if (room.Items.Count > RoomLines) room.Items.RemoveAt(0);
            foreach (Player player in room.Members ?? _players)
            {
                if (player != sender && player.Token != null) player.Push("ChatManager", "message", new JsonObject { ["room"] = room.Name, ["item"] = item.DeepClone() });
            }
        }

        JsonObject RoomData(ChatRoomState room, Player player)
        {
            JsonObject data = new JsonObject
            {
                ["name"] = room.Name, ["type"] = room.Type, ["friendly"] = room.Friendly,
                ["list"] = new JsonArray(room.Items.Select(i => i.DeepClone()).ToArray()),
            };
            if (room.Type == "direct") data["with"] = room.Members.First(m => m != player).Id;
            return data;
        }
    }
}
