/*
 * Shows the messages of one public or crew chat room inside the chat popup and sends new ones to
 * it. SetupChatRoom picks the room and works out whether the player is banned from its type. Setup
 * must also run, to find the scroll view and other objects and to subscribe to ban events, which
 * Shutdown removes. Refresh rebuilds the rows from the room's message list, dropping muted senders
 * outside crew chat and showing nothing while banned. Ban changes for the current room type update
 * the banned container and chat bar, then refresh.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using EB.Sparx;
using EB;

namespace Chat
{
    public class ChatPublic : MonoBehaviour, EB.Sparx.ChatListener
    {
        Chat_Popup _parent;
        DynamicScrollView _chatScrollView;
        UIPanel _chatPanel;
        UIScrollView _chatUiScrollView;
        UIScrollBar _chatScrollBar;
        bool _blocking;
        Chat_Popup.ChatState _chatState;
        GameObject _bannedContainer;
        string _roomType;
        /// <summary>
        /// Written by SetBanned; the item list rechecks the ban through ChatManager rather than
        /// reading this field.
        /// </summary>
        bool _banned;
        ChatRoom _chatRoom;
        GameObject _noCrewObj;

        public ChatRoom ChatRoom { get { return _chatRoom; } }
        public Chat_Popup.ChatState ChatState
        {
            get { return _chatState; }
            set { _chatState = value; }
        }

        void OnDisable()
        {
            if (_blocking == true)
            {
                BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.NonBlockingCommunication, null);
            }
        }

        public void SetupChatRoom(string roomName, string roomType)
        {
            _chatRoom = Hub.Instance.ChatManager.GetRoom(roomName);
            _roomType = roomType;
            // Because && binds tighter than ||, the player counts as banned when the room type is
            // banned, or when an existing room's type differs from the requested one. A missing
            // room alone is not a ban.
            bool newBan = Hub.Instance.ChatManager.IsBanned(_roomType) || _chatRoom != null && _chatRoom.type != roomType;
            SetBanned(newBan);

            if (newBan == false)
            {
                // Other windows hear of the channel change only when chatting there is allowed.
                WindowManager.Instance.BroadcastToWindows("ChatChannel", roomName);
            }
        }

        /// <summary>
        /// Rows are built from whatever room SetupChatRoom has already chosen; until it runs, the
        /// list is empty. The ban subscriptions made here are removed in Shutdown.
        /// </summary>
        public void Setup(Chat_Popup parent)
        {
            _parent = parent;
            ChatListener.Instance.Register(this);

            GameObject chatScrollViewObj = Util.GetObjectExactMatch(gameObject, "ChatScrollView");
            _chatScrollView = Util.FindComponent<DynamicScrollView>(chatScrollViewObj);
            _chatUiScrollView = Util.FindComponent<UIScrollView>(chatScrollViewObj);
            _chatScrollBar = Util.FindComponent<UIScrollBar>(gameObject, "ChatScrollViewScrollBar");
            _chatPanel = Util.FindComponent<UIPanel>(chatScrollViewObj);
            _bannedContainer = Util.GetObjectExactMatch(gameObject, "BannedContainer");
            _noCrewObj = Util.GetObjectExactMatch(gameObject, "NoCrew");

            ShowNoCrew(false);

            _chatScrollView.itemData = GetChatItemData();
            _chatScrollView.assignItemData = SafeAction.Wrap<GameObjectItemPool.Item>(this, HandleChatItemDataAssignment);
            _chatScrollView.Initialize();

            if (_noCrewObj != null)
            {
                var handler = Util.FindComponent<SharedComponentButtonInputHandler>(_noCrewObj);
                if (handler != null)
                {
                    // The NoCrew button closes the popup and opens the alliance screen.
                    handler.onClick += SafeAction.Wrap<GameObject>(this, (GameObject go) =>
                    {
                        if (_parent != null)
                        {
                            _parent.CloseWindow();
                        }
                        WindowManager.Instance.Open(FastWindowLayer.Screen, "Alliance_Screen");
                    });
                }
            }

            Hub.Instance.ChatManager.OnBanned += BanHandler;
            Hub.Instance.ChatManager.OnUnbanned += BanHandler;
        }

        /// <summary>
        /// Crew chat ignores the player's mute list, so every sender is shown there.
        /// </summary>
        private bool IsMuted(Id playerId)
        {
            bool ui = ChatState == Chat_Popup.ChatState.CREW;
            return !ui && Profile.Instance.IsMuted(playerId);
        }

        /// <summary>
        /// Returns an empty list when there is no room, when the room type is banned, or when the
        /// room's type differs from the requested one. Otherwise it returns one row per message
        /// whose sender is not muted.
        /// </summary>
        private List<ChatItem.ItemData> GetChatItemData()
        {
            List<ChatItem.ItemData> itemData = new List<ChatItem.ItemData>();
            if ((_chatRoom != null) && (Hub.Instance.ChatManager.IsBanned(_roomType) == false) && (_chatRoom.type == _roomType))
            {
                ChatList chatList = _chatRoom.list;
                if (chatList != null)
                {
                    // loop through the chat list and add chat items to the item data
                    foreach (EB.Sparx.ChatItem chatItem in chatList)
                    {
                        if (IsMuted(chatItem.uid) == false)
                        {
                            ChatItem.ItemData data = new ChatItem.ItemData();
                            data.data = chatItem;
                            itemData.Add(data);
                        }
                    }
                }
            }

            return itemData;
        }

        void HandleChatItemDataAssignment(GameObjectItemPool.Item item)
        {
            ChatItem chat = Util.FindComponent<ChatItem>(item.gameObject);
            if (chat != null)
            {
                var itemData = item.data as ChatItem.ItemData;
                chat.SetData(itemData);
                // Each bound row opens the player actions tooltip through its options callback.
                chat.OnOptionsCallback = OpenActionPanel;
            }
        }

        public void ShowNoCrew(bool show)
        {
            NGUITools.SetActive(_noCrewObj, show);
        }

        /// <summary>
        /// A scroll bar value of 0.95 or more counts as the end, so keepPosition is dropped and the
        /// rebuilt view resets to its pivot. At 0.5 the caller's choice is kept.
        /// </summary>
        public void Refresh(bool keepPosition)
        {
            bool updateKeepPosition = keepPosition;
            if (_chatScrollBar != null && _chatScrollBar.value >= 0.95f)
            {
                // If it's already at the end, then switch to auto scrolling on updates.
                updateKeepPosition = false;
            }

            _chatScrollView.itemData = GetChatItemData();
            _chatScrollView.RecreateScrollView(updateKeepPosition);
            UpdateAutoScroll(updateKeepPosition);
        }

        public void Shutdown()
        {
            ChatListener.Instance.Unregister(this);
            Hub.Instance.ChatManager.OnBanned -= BanHandler;
            Hub.Instance.ChatManager.OnUnbanned -= BanHandler;
        }

        public void SendChat(string text)
        {
            if (_chatRoom != null)
            {
                if (String.IsNullOrEmpty(text) == false)
                {
                    Hashtable atagTable = new Hashtable();

                    if (Hub.Instance.AlliancesManager.DB != null &&
                        Hub.Instance.AlliancesManager.DB.currentAlliance != null &&
                        string.IsNullOrEmpty(Hub.Instance.AlliancesManager.DB.currentAlliance.tag) == false)
                    {
                        atagTable["atag"] = Hub.Instance.AlliancesManager.DB.currentAlliance.tag;
                    }

                    // The sender's localized title is sent under "aut" alongside the alliance tag.
                    if (UserTitleManager.Instance != null &&
                            UserTitleManager.Instance.LocalTitle != null)
                    {
                        atagTable["aut"] = UserTitleManager.Instance.LocalTitle.localized;
                    }

                    // Lets OnDisable remove the NonBlockingCommunication blocker if the panel goes
                    // away before OnChatSent clears this flag.
                    _blocking = true;
                    Hub.Instance.ChatManager.Send(
                        _chatRoom.name,
                        text,
                        atagTable,
                        null,
                        BlockingUiAction.Wrap<string, EB.Sparx.ChatItem>(this, FastBlockerFlag.NonBlockingCommunication, OnChatSent)
                    );
                }
            }
            else
            {
                WindowManager.Instance.ShowError("ID_ERROR_CHAT_INVALID_CHANNEL");
            }
        }

        void OnChatSent(string err, EB.Sparx.ChatItem item)
        {
            _blocking = false;
            if (String.IsNullOrEmpty(err))
            {
                Refresh(true);
            }
            else
            {
                EB.Debug.LogWarning(err);
            }
        }

        /// <summary>
        /// More than six rows pivot the content to the bottom-left, otherwise to the top-left. With
        /// keepPosition false the view is also reset to that pivot.
        /// </summary>
        void UpdateAutoScroll(bool keepPosition)
        {
            if (_chatScrollView.itemData.Count > 6)
            {
                _chatUiScrollView.contentPivot = UIWidget.Pivot.BottomLeft;
            }
            else
            {
                _chatUiScrollView.contentPivot = UIWidget.Pivot.TopLeft;
            }

            if (keepPosition == false)
            {
                _chatUiScrollView.ResetPosition();
            }
        }

        /// <summary>
        /// Opens the actions tooltip for a row's sender. Muting is offered only outside crew chat
        /// and when FastUtils.CanMute allows it. A second tooltip is not opened while one is
        /// already in the tooltip stack.
        /// </summary>
        void OpenActionPanel(ChatItem.ItemData itemData, Transform chatItemTrans)
        {
            if (_chatPanel != null)
            {
                bool mutable = ChatState != Chat_Popup.ChatState.CREW && FastUtils.CanMute(itemData.data.uid);

                if (WindowManager.Instance.IsInStack(FastWindowLayer.Tooltip, "ChatActionsPanel_ToolTip") == false)
                {
                    ChatPlayerActions.Open(itemData.data, chatItemTrans, false, mutable, _parent, _parent.Mute);
                }
                else
                {
                    EB.Debug.Log("Tooltip already open");
                }
            }
            else
            {
                EB.Debug.LogError("Cannot find chat's UIPanel");
            }
        }

        /// <summary>
        /// Shows the banned container and disables the chat bar together. Both steps are skipped
        /// until Setup has found the container and the parent.
        /// </summary>
        private void SetBanned(bool ban)
        {
            _banned = ban;
            if (_bannedContainer != null)
            {
                NGUITools.SetActive(_bannedContainer, ban);
            }

            if (_parent != null)
            {
                _parent.EnableChatBar(!ban);
            }
        }

        /// <summary>
        /// Ignores ban changes for other room types. IsBanActive decides the new state before the
        /// list is rebuilt.
        /// </summary>
        private void BanHandler(ChatRoomBan ban)
        {
            if (_roomType == ban.type)
            {
                SetBanned(ban.IsBanActive());
                Refresh(true);
            }
        }

        #region ChatListener
        public void OnChatEnabled(bool enabled) { }
        /// <summary>
        /// These callbacks rebuild without any enabled check; only OnUpdated filters by channel.
        /// </summary>
        public void OnConnected()
        {
            Refresh(true);
        }
        public void OnDisconnected(string error) { }
        public void OnUpdated(string channel)
        {
            if ((_chatRoom != null) && (channel == _chatRoom.name))
            {
                Refresh(true);
            }
        }
        public void OnJoin(string channel)
        {
            Refresh(true);
        }
        public void OnLeave(string channel) { }
        #endregion
    }
}
