/*
 * Keeps the player's chat state in three lists (rooms, friend ids and bans) that Connect rebuilds
 * from the login data and Async then edits one push at a time, telling Listener or the typed
 * events after each change. Connect reads Hub.LoginManager.LoginData and makes no server call.
 * Send, InviteToFriends and RemoveFromFriends go through Hub.ApiEndPoint and report an error
 * string, or null on success, to their callbacks; Send also appends the returned line to the room
 * locally. Rooms are looked up by name, by friendly name or by direct-room partner, and bans by
 * room type.
 */
using System.Collections;
using System.Collections.Generic;

namespace EB.Sparx
{
    /// <summary>
    /// Chat: the rooms the player is in with their lines, the player's friends and chat bans, from
    /// the login data ("chat": {enabled, defaultRoom, rooms, friends, bans}) and then the server's
    /// pushes ("message" {room, item}, "joined" {room}, "left" {room}, "friend-added" /
    /// "friend-removed" {uid}, "banned" / "unbanned" {type, expiry}). Listener (the game's) hears
    /// of each change.
    /// </summary>
    public class ChatManager : SubSystem
    {
        /// <summary>
        /// Rooms are matched by name: "joined" drops any room with the same name before adding, so
        /// rejoining a room replaces its old copy rather than duplicating it.
        /// </summary>
        readonly List<ChatRoom> _rooms = new List<ChatRoom>();
        /// <summary>
        /// Contains and Remove go by Id's equality; "friend-added" appends without checking, and
        /// List.Remove drops only the first matching id.
        /// </summary>
        readonly List<Id> _friends = new List<Id>();
        /// <summary>
        /// After any push there is at most one ban per room type, because "banned" and "unbanned"
        /// first remove bans of the same type. The login list is taken as it comes.
        /// </summary>
        readonly List<ChatRoomBan> _bans = new List<ChatRoomBan>();

        /// <summary>
        /// Optional: every call to it is null-checked, so with no listener set, changes go
        /// unreported but the lists still update.
        /// </summary>
        public ChatListener Listener;

        public event EB.Action<Id> OnFriendAdded;
        public event EB.Action<Id> OnFriendRemoved;
        public event EB.Action<ChatRoomBan> OnBanned;
        public event EB.Action<ChatRoomBan> OnUnbanned;

        public bool Enabled { get; private set; }
        public string DefaultRoomName { get; private set; }

        public ChatRoom DefaultRoom
        {
            // Null when no room has this name, which includes the empty name the login data falls
            // back to.
            get { return GetRoom(DefaultRoomName); }
        }

        public Id[] Friends
        {
            // A copy, so callers cannot change the friend list through it.
            get { return _friends.ToArray(); }
        }

        /// <summary>
        /// Synchronous: the state goes straight to Connected, and the listener hears OnChatEnabled
        /// before OnConnected.
        /// </summary>
        public override void Connect()
        {
            Hashtable data = Dot.Object("chat", Hub.LoginManager.LoginData, new Hashtable());
            Enabled = Dot.Bool("enabled", data, false);
            DefaultRoomName = Dot.String("defaultRoom", data, string.Empty);
            // Clearing first makes a second Connect replace the previous session's rooms, friends
            // and bans instead of adding to them.
            _rooms.Clear();
            foreach (object room in Dot.Array("rooms", data, new ArrayList()))
            {
                _rooms.Add(new ChatRoom(room as Hashtable));
            }
            _friends.Clear();
            foreach (object uid in Dot.Array("friends", data, new ArrayList()))
            {
                _friends.Add(new Id(uid));
            }
            _bans.Clear();
            _bans.AddRange(Dot.List<ChatRoomBan>("bans", data, new List<ChatRoomBan>()));
            State = SubSystemState.Connected;
            if (Listener != null)
            {
                Listener.OnChatEnabled(Enabled);
                Listener.OnConnected();
            }
        }

        public override void Disconnect(bool isLogout)
        {
            // The lists are left as they are; the next Connect clears them.
            State = SubSystemState.Disconnected;
            if (Listener != null)
            {
                // Passes "logout" when a logout caused the disconnect and null otherwise.
                Listener.OnDisconnected(isLogout ? "logout" : null);
            }
        }

        public override void Async(string message, object payload)
        {
            switch (message)
            {
                case "message":
                    // A line for a room the player is not in is dropped without notifying the
                    // listener.
                    ChatRoom room = GetRoom(Dot.String("room", payload, null));
                    if (room != null)
                    {
                        room.list.Add(new ChatItem(Dot.Object("item", payload, new Hashtable())));
                        Updated(room.name);
                    }
                    break;
                case "joined":
                    ChatRoom joined = new ChatRoom(Dot.Object("room", payload, new Hashtable()));
                    _rooms.RemoveAll(r => r.name == joined.name);
                    _rooms.Add(joined);
                    if (Listener != null)
                    {
                        Listener.OnJoin(joined.name);
                    }
                    break;
                case "left":
                    // Without a room in the payload this is empty, so only rooms with an empty
                    // name are removed; OnLeave is still called.
                    string left = Dot.String("room", payload, string.Empty);
                    _rooms.RemoveAll(r => r.name == left);
                    if (Listener != null)
                    {
                        Listener.OnLeave(left);
                    }
                    break;
                case "friend-added":
                    Id added = new Id(Dot.Find("uid", payload));
                    _friends.Add(added);
                    Raise(OnFriendAdded, added);
                    break;
                case "friend-removed":
                    Id removed = new Id(Dot.Find("uid", payload));
                    _friends.Remove(removed);
                    Raise(OnFriendRemoved, removed);
                    break;
                case "banned":
                    ChatRoomBan ban = new ChatRoomBan(payload as Hashtable);
                    _bans.RemoveAll(b => b.type == ban.type);
                    _bans.Add(ban);
                    Raise(OnBanned, ban);
                    break;
                case "unbanned":
                    ChatRoomBan lifted = new ChatRoomBan(payload as Hashtable);
                    // Marking it lifted makes IsBanActive false on the object handed to
                    // OnUnbanned, even if its expiry is still ahead.
                    lifted.lifted = true;
                    _bans.RemoveAll(b => b.type == lifted.type);
                    Raise(OnUnbanned, lifted);
                    break;
            }
        }

        public ChatRoom GetRoom(string name)
        {
            // List.Find returns the first match, or null when none matches.
            return _rooms.Find(room => room.name == name);
        }

        public ChatRoom GetRoomByFriendlyName(string friendlyName)
        {
            return _rooms.Find(room => room.friendlyName == friendlyName);
        }

        /// <summary>The name of the room the game calls by this friendly name; null if the player is not in it.</summary>
        public string GetRoomFriendlyName(string friendlyName)
        {
            ChatRoom room = GetRoomByFriendlyName(friendlyName);
            return room != null ? room.name : null;
        }

        /// <summary>The room the player shares with this friend; null if they are not friends.</summary>
        public ChatRoom GetPrivateRoom(Id friend)
        {
            // The partner is compared with Id's == operator. Rooms that are not "direct" are
            // skipped even if their with field holds the friend.
            return _rooms.Find(room => room.type == "direct" && room.with == friend);
        }

        /// <summary>
        /// Sends a line to the room: attributes go with it (e.g. "atag", "aut"), data to the server
        /// only. The callback gets the server's error, or null and the line, which is then in the
        /// room's list.
        /// </summary>
        public void Send(string roomName, string text, Hashtable attributes = null, Hashtable data = null, EB.Action<string, ChatItem> callback = null)
        {
            Request request = Hub.ApiEndPoint.Post("/chat/send");
            request.AddData("room", roomName);
            request.AddData("text", text ?? string.Empty);
            // Attributes are always sent, as an empty table when none are given; data is sent only
            // when supplied.
            request.AddData("attributes", attributes ?? new Hashtable());
            if (data != null)
            {
                request.AddData("data", data);
            }
            Hub.ApiEndPoint.Service(request, response =>
            {
                ChatItem item = null;
                if (response.sucessful)
                {
                    // The callback gets this item even when the player has left the room before
                    // the reply came; in that case it is just not added to any list.
                    item = new ChatItem(Dot.Object("item", response.result, new Hashtable()));
                    ChatRoom room = GetRoom(roomName);
                    if (room != null)
                    {
                        room.list.Add(item);
                        Updated(room.name);
                    }
                }
                if (callback != null)
                {
                    // On failure the item is null and the error is the server's or a fallback key.
                    callback(response.sucessful ? null : ErrorOf(response), item);
                }
            });
        }

        public bool IsFriend(Id uid)
        {
            return _friends.Contains(uid);
        }

        /// <summary>Sends the player a "friend_join" invite; they are friends once it is accepted.</summary>
        public void InviteToFriends(Id uid, EB.Action<string> callback)
        {
            Request request = Hub.ApiEndPoint.Post("/chat/inviteFriend");
            request.AddData("uid", uid.Value);
            Hub.ApiEndPoint.Service(request, response => Done(response, callback));
        }

        public void RemoveFromFriends(Id uid, EB.Action<string> callback)
        {
            Request request = Hub.ApiEndPoint.Post("/chat/removeFriend");
            request.AddData("uid", uid.Value);
            Hub.ApiEndPoint.Service(request, response => Done(response, callback));
        }

        /// <summary>Whether the player may not write in rooms of this type now.</summary>
        public bool IsBanned(string roomType)
        {
            ChatRoomBan ban = GetBan(roomType);
            return ban != null && ban.IsBanActive();
        }

        public bool IsBanPermanent(string roomType)
        {
            ChatRoomBan ban = GetBan(roomType);
            return ban != null && ban.IsPermanent();
        }

        /// <summary>Seconds until the ban on this room type ends; 0 for none (or a permanent one).</summary>
        public int GetBanExpiryCountdown(string roomType)
        {
            ChatRoomBan ban = GetBan(roomType);
            // Example: with an expiry of 1000 and Time.Now at 940 this gives 60, and at 1010 Max
            // clamps it to 0. A permanent ban (expiry 0) also gives 0, so use IsBanPermanent to
            // tell "no ban" from "forever".
            return ban != null && !ban.IsPermanent() ? System.Math.Max(0, ban.expiry - Time.Now) : 0;
        }

        ChatRoomBan GetBan(string roomType)
        {
            return _bans.Find(ban => ban.type == roomType);
        }

        void Updated(string roomName)
        {
            if (Listener != null)
            {
                Listener.OnUpdated(roomName);
            }
        }

        /// <summary>
        /// Lets the events be raised without repeating the null check for events that have no
        /// subscribers.
        /// </summary>
        static void Raise<T>(EB.Action<T> handler, T arg)
        {
            if (handler != null)
            {
                handler(arg);
            }
        }

        static void Done(Response response, EB.Action<string> callback)
        {
            if (callback != null)
            {
                callback(response.sucessful ? null : ErrorOf(response));
            }
        }

        static string ErrorOf(Response response)
        {
            // The error can be any object taken from the reply, so ToString is used; a missing
            // error falls back to this UI key.
            return response.error != null ? response.error.ToString() : "ID_UI_ERROR_UNKNOWN";
        }
    }
}
