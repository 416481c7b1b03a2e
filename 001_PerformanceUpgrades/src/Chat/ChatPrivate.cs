/*
 * Shows a one-to-one conversation with a single recipient inside the chat popup, and sends
 * messages to that recipient. Assigning MessageRecipient looks up the private room and fills the
 * header from the recipient's profile. Setup then finds the scroll view and header buttons.
 * Refresh rebuilds the list from the room's messages when the chat listener reports activity and
 * IsEnabled is true. Messages can only be sent to friends, and a friend-removed event for the
 * current recipient shows an error and runs the return action.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EB;
using EB.Sparx;

namespace Chat
{
    public class ChatPrivate : MonoBehaviour, EB.Sparx.ChatListener
    {
        Chat_Popup _parent;
        DynamicScrollView _chatScrollView;
        UIPanel _chatPanel;
        UIScrollView _chatUiScrollView;
        UIScrollBar _chatScrollBar;
        /// <summary>
        /// True from the moment SendChat issues a request until OnChatSent runs. OnDisable reads it
        /// to drop the communication blocker if the panel is disabled while a send is pending.
        /// </summary>
        bool _blocking;
        /// <summary>
        /// Stored so FriendHandler can leave the conversation; the button handlers in Setup use the
        /// captured returnAction parameter instead.
        /// </summary>
        Action _returnAction;
        GameObject _mutedLabel;
        
        /// <summary>
        /// Gates the ChatListener callbacks below, so a hidden panel does not rebuild its list on
        /// every chat event. It is set from outside this class.
        /// </summary>
        public bool IsEnabled { get; set; }

        Id _messageRecipient = Id.Null;
        ChatRoom _chatRoom;
        public Id MessageRecipient
        {
            get { return _messageRecipient; }
            set
            {
                // Assigning the same id again does nothing, so the room lookup and profile request
                // only run when the recipient changes.
                if (_messageRecipient != value)
                {
                    _messageRecipient = value;
                    _chatRoom = Hub.Instance.ChatManager.GetPrivateRoom(_messageRecipient);
                    // The profile arrives asynchronously and the header is filled in the callback;
                    // on failure the error string is shown instead.
                    Hub.Instance.UserProfileManager.GetProfile(_messageRecipient, false, SafeAction.Wrap<string, UserProfile>(this, (err, profile) =>
                    {
                        if (string.IsNullOrEmpty(err) == true)
                        {
                            string titleName = string.Empty;

                            if (profile.gameData != null)
                            {
                                // A missing "title" key, or a value that is not a string, leaves
                                // the title empty before localization.
                                titleName = profile.gameData.ContainsKey("title") == true ? profile.gameData["title"] as string : string.Empty;
                            }

                            string localizedTitleName = UserTitleManager.Instance.GetLocalizedTitle(titleName);

                            GameObject headerObj = Util.GetObjectExactMatch(gameObject, "Header");

                            if (headerObj != null)
                            {
                                ChatPlayerInfo chatInfo = Util.FindComponent<ChatPlayerInfo>(headerObj);
                                if (chatInfo != null)
                                {
                                    chatInfo.SetData(profile.name, profile.tag, localizedTitleName, false, null);
                                }
                            }
                        }
                        else
                        {
                            WindowManager.Instance.ShowError(err, null);
                        }
                    }));
                }
            }
        }

        /// <summary>
        /// Pairs with OnEnable, so the friend-removed handler is attached only while the component
        /// is active.
        /// </summary>
        void OnDisable()
        {
            if (_blocking == true)
            {
                BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.NonBlockingCommunication, null);
            }

            Hub.Instance.ChatManager.OnFriendRemoved -= FriendHandler;
        }

        void OnEnable()
        {
            Hub.Instance.ChatManager.OnFriendRemoved += FriendHandler;
        }

        /// <summary>
        /// Registers with the chat listener, which Shutdown undoes. Builds the first item list from
        /// whatever recipient and room are set at this moment; Refresh rebuilds it later.
        /// </summary>
        public void Setup(Chat_Popup parent, Action returnAction)
        {
            _parent = parent;
            _returnAction = returnAction;
            ChatListener.Instance.Register(this);

            _mutedLabel = Util.GetObjectExactMatch(gameObject, "MutedLabel");

            GameObject chatScrollViewObj = Util.GetObjectExactMatch(gameObject, "ChatScrollView");
            _chatScrollView = Util.FindComponent<DynamicScrollView>(chatScrollViewObj);
            _chatUiScrollView = Util.FindComponent<UIScrollView>(chatScrollViewObj);
            _chatPanel = Util.FindComponent<UIPanel>(chatScrollViewObj);
            _chatScrollBar = Util.FindComponent<UIScrollBar>(gameObject, "PrivateMessageScrollBar");

            _chatScrollView.itemData = GetPrivateMessageItemData();

            _chatScrollView.assignItemData = SafeAction.Wrap<GameObjectItemPool.Item>(this, HandleChatItemDataAssignment);
            // Once the scroll view has built its items, UpdateAutoScroll(false) picks the pivot
            // and resets the view's position.
            _chatScrollView.Initialize(SafeAction.Wrap(this, new Action(() =>
            {
                UpdateAutoScroll(false);
            })));

            // backbutton on top
            GameObject headerObj = Util.GetObjectExactMatch(gameObject, "Header");
            if (headerObj != null)
            {
                GameObject backButtonObj = Util.GetObjectExactMatch(headerObj, "BackButton");
                if (backButtonObj != null)
                {
                    GameObject go = Util.FindComponent<BoxCollider>(backButtonObj).gameObject;
                    UIEventListener.Get(go).onClick = (obj) =>
                    {
                        if (returnAction != null)
                        {
                            UIAudioManager.Instance.PlayAudio("ff7_ui_button_back");
                            returnAction();
                        }
                    };
                }

                GameObject deleteChatButton = Util.GetObjectExactMatch(headerObj, "DeleteChatButton");
                if (deleteChatButton != null)
                {
                    // The tooltip defaults to the delete button itself when the header has no
                    // TooltipAnchor child.
                    Transform tooltipAnchor = deleteChatButton.transform;
                    GameObject tooltipAnchorObj = Util.GetObjectExactMatch(headerObj, "TooltipAnchor");

                    if (tooltipAnchorObj != null)
                    {
                        tooltipAnchor = tooltipAnchorObj.transform;
                    }

                    GameObject go = Util.FindComponent<BoxCollider>(deleteChatButton).gameObject;
                    UIEventListener.Get(go).onClick += (obj) =>
                    {
                        // Clearing happens only after confirmation, and only if a return action
                        // was given. The conversation is then left through that action.
                        ChatConfirmTooltip.Open(tooltipAnchor, "ID_UI_PRIVATE_MESSAGE_CLEAR", SafeAction.Wrap(this, delegate()
                        {
                            if (returnAction != null)
                            {
                                PrivateMessageManager.Instance.Clear(_messageRecipient);
                                returnAction();
                            }
                        }));
                    };
                }
            }
        }

        /// <summary>
        /// Builds the rows for the scroll view. A muted recipient yields an empty list and disables
        /// the chat bar. Otherwise each message newer than the channel's tsClear becomes a private
        /// row, marked read when its timestamp is at or before tsRead. With tsClear 100 and tsRead
        /// 150, messages at 90, 120 and 200 give two rows, the first read and the second unread.
        /// Without channel data every message is kept and the read flag is left unset.
        /// </summary>
        private List<ChatItem.ItemData> GetPrivateMessageItemData()
        {
            List<ChatItem.ItemData> itemData = new List<ChatItem.ItemData>();
            bool muted = Profile.Instance.IsMuted(_messageRecipient);
            if (muted == false)
            {
                if (_chatRoom != null)
                {
                    ChatList chatList = _chatRoom.list;
                    if (chatList != null)
                    {
                        PrivateMessageManager.PrivateChannelData privateChannelData = PrivateMessageManager.Instance.GetPrivateChannelData(_messageRecipient);

                        // loop through the chat list and add chat items to the item data
                        foreach (EB.Sparx.ChatItem chatItem in chatList)
                        {
                            if (privateChannelData == null ||
                                chatItem.ts > privateChannelData.tsClear)
                            { 
                                ChatItem.ItemData data = new ChatItem.ItemData();
                                data.data = chatItem;
                                if (privateChannelData != null)
                                {
                                    data.read = (chatItem.ts <= privateChannelData.tsRead);
                                }

                                data.isPrivate = true;

                                itemData.Add(data);
                            }
                        }
                    }
                }
            }
            else
            {
                _parent.EnableChatBar(false);
            }

            // The muted label's visibility is set inside the profile callback even when the
            // request fails; its text needs the profile's name, so it is only set on success.
            if (_mutedLabel != null && _messageRecipient != Id.Null)
            {
                Hub.Instance.UserProfileManager.GetProfile(_messageRecipient, false, SafeAction.Wrap<string, UserProfile>(this, (err, profile) =>
                {
                    NGUITools.SetActive(_mutedLabel, muted);

                    if (string.IsNullOrEmpty(err) == true)
                    {
                        if (_mutedLabel != null && profile != null)
                        {
                            UIUtils.SetLabelContents(_mutedLabel, "MutedLabel", Localizer.Format("ID_UI_CHAT_PM_MUTED", profile.name));
                        }
                    }
                }));
            }

            return itemData;
        }

        /// <summary>
        /// Called by the scroll view for each pooled row it binds, copying the row's data into its
        /// ChatItem component.
        /// </summary>
        void HandleChatItemDataAssignment(GameObjectItemPool.Item item)
        {
            ChatItem chat = Util.FindComponent<ChatItem>(item.gameObject);
            var itemData = item.data as ChatItem.ItemData;
            chat.SetData(itemData);
        }

        /// <summary>
        /// A scroll bar at 0.95 or more counts as being at the end, so new messages scroll into
        /// view. For example, a value of 0.97 turns keepPosition true into false, and the view is
        /// rebuilt and reset. Below 0.95 the caller's choice stands. Afterwards the conversation is
        /// marked read.
        /// </summary>
        public void Refresh(bool keepPosition)
        {
            bool updateKeepPosition = keepPosition;
            if (_chatScrollBar != null && _chatScrollBar.value >= 0.95f)
            {
                // If it's already at the end, then switch to auto scrolling on updates.
                updateKeepPosition = false;
            }

            _chatScrollView.itemData = GetPrivateMessageItemData();
            _chatScrollView.RecreateScrollView(updateKeepPosition);
            UpdateAutoScroll(updateKeepPosition);

            PrivateMessageManager.Instance.Read(_messageRecipient);
        }

        public void Shutdown()
        {
            ChatListener.Instance.Unregister(this);
        }

        public void SendChat(string text)
        {
            if (_chatRoom != null)
            {
                if (string.IsNullOrEmpty(text) == false)
                {
                    // Messages go only to friends; otherwise FriendHandler shows the
                    // no-longer-friends error and leaves the conversation.
                    if (Hub.Instance.ChatManager.IsFriend(_messageRecipient) == true)
                    {
                        Hashtable atagTable = new Hashtable();

                        // Attaches the sender's alliance tag under "atag" only when the alliance
                        // data, the current alliance and a non-empty tag all exist. Otherwise the
                        // table is sent empty.
                        if (Hub.Instance.AlliancesManager.DB != null &&
                            Hub.Instance.AlliancesManager.DB.currentAlliance != null &&
                            string.IsNullOrEmpty(Hub.Instance.AlliancesManager.DB.currentAlliance.tag) == false)
                        {
                            atagTable["atag"] = Hub.Instance.AlliancesManager.DB.currentAlliance.tag;
                        }

                        // Set before Send so OnDisable can remove the NonBlockingCommunication
                        // blocker if the panel closes before OnChatSent runs.
                        _blocking = true;
                        Hub.Instance.ChatManager.Send(
                        _chatRoom.name,
                        text,
                        atagTable,
                        null,
                        BlockingUiAction.Wrap<string, EB.Sparx.ChatItem>(this, FastBlockerFlag.NonBlockingCommunication, OnChatSent)
                        );
                    }
                    else
                    {
                        FriendHandler(_messageRecipient);
                    }
                }
            }
            else
            {
                WindowManager.Instance.ShowError("ID_ERROR_CHAT_INVALID_CHANNEL");
            }
        }

        /// <summary>
        /// On success the list is rebuilt, keeping the scroll position unless the bar is already at
        /// the end. Errors are only logged.
        /// </summary>
        void OnChatSent(string err, EB.Sparx.ChatItem item)
        {
            _blocking = false;
            if (string.IsNullOrEmpty(err))
            {
                Refresh(true);
            }
            else
            {
                EB.Debug.LogWarning(err);
            }
        }

        /// <summary>
        /// With more than six rows the content is pivoted to the bottom-left, with six or fewer to
        /// the top-left; for example, seven rows pick BottomLeft. When keepPosition is false the
        /// scroll view is also reset to that pivot.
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
        /// Reacts only to the current recipient, both for friend-removed events and for sends to a
        /// non-friend. It fetches the profile for the name in the message and passes the return
        /// action as the error window's callback.
        /// </summary>
        void FriendHandler(Id uid)
        {
            if (uid != null && _messageRecipient != null && uid == _messageRecipient)
            {
                Hub.Instance.UserProfileManager.GetProfile(uid, false, SafeAction.Wrap<string, UserProfile>(this, (err, profile) =>
                {
                    WindowManager.Instance.ShowError(Localizer.Format("ID_UI_INBOX_NO_LONGER_FRIENDS_DESC", profile.name), SafeAction.Wrap(this, new Action<WindowManager.WindowInfo>((WindowManager.WindowInfo info) =>
                    {
                        if (_returnAction != null)
                        {
                            _returnAction();
                        }
                    })));
                }));
            }
        }

        #region ChatListener
        public void OnChatEnabled(bool enabled) { }
        /// <summary>
        /// Connect and join events rebuild the list without a channel check, but only while
        /// IsEnabled is true.
        /// </summary>
        public void OnConnected()
        {
            if (IsEnabled == true)
            {
                Refresh(true);
            }
        }
        public void OnDisconnected(string error) { }
        /// <summary>
        /// Only updates for the open private room trigger a rebuild.
        /// </summary>
        public void OnUpdated(string channel)
        {
            if (IsEnabled == true)
            {
                // this is the channel that is currently open
                if ((_chatRoom != null) && (channel == _chatRoom.name))
                {
                    Refresh(true);
                }
            }
        }
        public void OnJoin(string channel)
        {
            if (IsEnabled == true)
            {
                Refresh(true);
            }
        }
        public void OnLeave(string channel) { }
        #endregion
    }
}
