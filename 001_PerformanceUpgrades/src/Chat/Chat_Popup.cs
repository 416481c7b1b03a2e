using System.Collections.Generic;
using EB.Sparx;
using UnityEngine;

namespace Chat
{
    /// <summary>
    /// The chat window, one tab ("Tabs") at a time: the world room or the crew's in its ChatPublic
    /// panel (without a crew, the crew tab offers the crew screen instead), the contacts (ContactsPanel:
    /// friends, search, invites, muted), the private messages (MessageInbox, whose new-message button
    /// goes to the contacts) and a conversation with a friend in its ChatPrivate panel (back returns to
    /// the tab it was opened from). The chat bar ("ChatBar") sends its text to the room or conversation
    /// shown when submitted; beside the tabs, the inbox of messages (AnnouncementsInbox: a message opens
    /// its popup). Opened with an InitInfo naming the room to show (the world room when it names none
    /// the player is in).
    /// </summary>
    public class Chat_Popup : Window
    {
        public class InitInfo
        {
            public string chatRoom;
        }

        /// <summary>What the window shows: the world room, the crew's room, a private conversation, the contacts or the private messages.</summary>
        public enum ChatState
        {
            GLOBAL,
            CREW,
            PRIVATE,
            CONTACTS,
            MESSAGES,
        }

        ChatPublic _public;
        ChatPrivate _private;
        ContactsPanel _contacts;
        MessageInbox _messages;
        AnnouncementsInbox _inbox;
        GameObject _chatBar;
        UIInput _input;
        ChatState _state;
        ChatState _returnState;
        readonly Dictionary<ChatState, SelectableTab> _tabs = new Dictionary<ChatState, SelectableTab>();

        protected override void SetupWindow()
        {
            InitInfo initInfo = windowInfo.initData != null ? windowInfo.initData.data as InitInfo : null;
            _public = EB.Util.FindComponent<ChatPublic>(gameObject);
            _private = EB.Util.FindComponent<ChatPrivate>(gameObject);
            _contacts = EB.Util.FindComponent<ContactsPanel>(gameObject);
            _messages = EB.Util.FindComponent<MessageInbox>(gameObject);
            _inbox = EB.Util.FindComponent<AnnouncementsInbox>(gameObject);
            _chatBar = EB.Util.GetObjectExactMatch(gameObject, "ChatBar");
            _input = EB.Util.FindComponent<UIInput>(_chatBar);
            if (_input != null)
            {
                EventDelegate.Add(_input.onSubmit, Send);
            }

            GameObject tabs = EB.Util.GetObjectExactMatch(gameObject, "Tabs");
            AddTab(tabs, "GlobalTab", ChatState.GLOBAL);
            AddTab(tabs, "CrewTab", ChatState.CREW);
            AddTab(tabs, "ContactsTab", ChatState.CONTACTS);
            AddTab(tabs, "MessagesTab", ChatState.MESSAGES);

            _public.Setup(this);
            _private.Setup(this, () => Show(_returnState));
            _contacts.Initialize(this);
            _messages.Setup(this, null, () => Show(ChatState.CONTACTS));
            _inbox.Setup(this);
            ChatRoom room = initInfo != null ? Hub.Instance.ChatManager.GetRoom(initInfo.chatRoom) : null;
            if (room != null)
            {
                ShowRoom(room);
            }
            else
            {
                ShowDefaultRoom();
            }
            base.SetupWindow();
        }

        protected override void TeardownWindow()
        {
            _public.Shutdown();
            _private.Shutdown();
            _messages.Shutdown();
            _inbox.Shutdown();
            FastUtils.ActivateGameCamera(true);
            base.TeardownWindow();
        }

        /// <summary>The top bar opens the window behind the full-screen blocker (game camera off); it lifts once the window is ready.</summary>
        protected override void WindowReady()
        {
            FullScreenBlocker.Hide(0.25f);
            base.WindowReady();
        }

        public void EnableChatBar(bool enable)
        {
            NGUITools.SetActive(_chatBar, enable);
        }

        /// <summary>Hides the player's lines in the public rooms (kept in the profile).</summary>
        public void Mute(Profile.ChatPlayer player)
        {
            Profile.Instance.MutePlayer(player);
            _public.Refresh(true);
        }

        public void Unmute(Profile.ChatPlayer player)
        {
            Profile.Instance.UnmutePlayer(player);
            _public.Refresh(true);
        }

        /// <summary>Shows the conversation with the player (a friend) in the private panel.</summary>
        public void PrivateMessage(Id playerId, string playerName, object attributes)
        {
            SetState(ChatState.PRIVATE);
            _private.MessageRecipient = playerId;
            _private.Refresh(false);
        }

        void AddTab(GameObject tabs, string name, ChatState state)
        {
            GameObject tab = EB.Util.GetObjectExactMatch(tabs, name);
            _tabs[state] = EB.Util.FindComponent<SelectableTab>(tab);
            UIEventListener.Get(EB.Util.FindComponent<BoxCollider>(tab).gameObject).onClick += go => Show(state);
        }

        void Show(ChatState state)
        {
            switch (state)
            {
                case ChatState.CREW:
                    Alliance alliance = Hub.Instance.AlliancesManager.DB.currentAlliance;
                    ShowRoom(alliance != null ? Hub.Instance.ChatManager.GetRoomByFriendlyName(alliance.aid.ToString()) : null, ChatState.CREW);
                    break;
                case ChatState.CONTACTS:
                    SetState(state);
                    _contacts.Open();
                    break;
                case ChatState.MESSAGES:
                    SetState(state);
                    _messages.Refresh(false);
                    break;
                default:
                    ShowDefaultRoom();
                    break;
            }
        }

        /// <summary>Shows the panel of that state alone, its tab selected (a conversation keeps the tab it was opened from).</summary>
        void SetState(ChatState state)
        {
            if (state == ChatState.PRIVATE && _state != ChatState.PRIVATE)
            {
                _returnState = _state;
            }
            _state = state;
            foreach (KeyValuePair<ChatState, SelectableTab> tab in _tabs)
            {
                tab.Value.SetSelected(tab.Key == (state == ChatState.PRIVATE ? _returnState : state));
            }
            NGUITools.SetActive(_public.gameObject, state == ChatState.GLOBAL || state == ChatState.CREW);
            NGUITools.SetActive(_private.gameObject, state == ChatState.PRIVATE);
            NGUITools.SetActive(_contacts.gameObject, state == ChatState.CONTACTS);
            NGUITools.SetActive(_messages.gameObject, state == ChatState.MESSAGES);
            _private.IsEnabled = state == ChatState.PRIVATE;
            EnableChatBar(state != ChatState.CONTACTS && state != ChatState.MESSAGES);
        }

        void ShowDefaultRoom()
        {
            ShowRoom(Hub.Instance.ChatManager.DefaultRoom);
        }

        void ShowRoom(ChatRoom room)
        {
            ShowRoom(room, room != null && room.type == "private" ? ChatState.CREW : ChatState.GLOBAL);
        }

        void ShowRoom(ChatRoom room, ChatState state)
        {
            SetState(state);
            _public.ChatState = state;
            _public.SetupChatRoom(room != null ? room.name : string.Empty, room != null ? room.type : "global");
            _public.Refresh(false);
            bool noCrew = state == ChatState.CREW && room == null;
            _public.ShowNoCrew(noCrew);
            if (noCrew)
            {
                EnableChatBar(false);
            }
        }

        void Send()
        {
            string text = _input.value;
            if (_state == ChatState.PRIVATE)
            {
                _private.SendChat(text);
            }
            else
            {
                _public.SendChat(text);
            }
            _input.value = string.Empty;
        }
    }
}
