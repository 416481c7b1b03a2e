using EB.Sparx;
using UnityEngine;

namespace Chat
{
    /// <summary>
    /// The chat window: a public room (the world room or the crew's) in its ChatPublic panel, a
    /// conversation with a friend in its ChatPrivate panel, and the chat bar ("ChatBar") whose input
    /// sends its text to the panel shown when submitted, and beside them the inbox of messages
    /// (AnnouncementsInbox: a message opens its popup). Opened with an InitInfo naming the room to
    /// show (the world room when it names none the player is in).
    /// </summary>
    public class Chat_Popup : Window
    {
        public class InitInfo
        {
            public string chatRoom;
        }

        /// <summary>What the window shows: the world room, the crew's room or a private conversation.</summary>
        public enum ChatState
        {
            GLOBAL,
            CREW,
            PRIVATE,
        }

        ChatPublic _public;
        ChatPrivate _private;
        AnnouncementsInbox _inbox;
        GameObject _chatBar;
        UIInput _input;
        ChatState _state;

        protected override void SetupWindow()
        {
            InitInfo initInfo = windowInfo.initData != null ? windowInfo.initData.data as InitInfo : null;
            _public = EB.Util.FindComponent<ChatPublic>(gameObject);
            _private = EB.Util.FindComponent<ChatPrivate>(gameObject);
            _inbox = EB.Util.FindComponent<AnnouncementsInbox>(gameObject);
            _chatBar = EB.Util.GetObjectExactMatch(gameObject, "ChatBar");
            _input = EB.Util.FindComponent<UIInput>(_chatBar);
            if (_input != null)
            {
                EventDelegate.Add(_input.onSubmit, Send);
            }

            _public.Setup(this);
            _private.Setup(this, ShowDefaultRoom);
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
            _state = ChatState.PRIVATE;
            NGUITools.SetActive(_public.gameObject, false);
            NGUITools.SetActive(_private.gameObject, true);
            EnableChatBar(true);
            _private.IsEnabled = true;
            _private.MessageRecipient = playerId;
            _private.Refresh(false);
        }

        void ShowDefaultRoom()
        {
            ShowRoom(Hub.Instance.ChatManager.DefaultRoom);
        }

        void ShowRoom(ChatRoom room)
        {
            _state = room != null && room.type == "private" ? ChatState.CREW : ChatState.GLOBAL;
            _private.IsEnabled = false;
            NGUITools.SetActive(_private.gameObject, false);
            NGUITools.SetActive(_public.gameObject, true);
            EnableChatBar(true);
            _public.ChatState = _state;
            _public.SetupChatRoom(room != null ? room.name : string.Empty, room != null ? room.type : "global");
            _public.Refresh(false);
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
