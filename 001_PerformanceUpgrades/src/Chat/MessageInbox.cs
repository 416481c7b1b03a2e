/*
 * Builds the friend message inbox as a dynamic scroll list and rebuilds it when chat or friend
 * state changes. Setup must run first: it stores the parent popup and callbacks, registers with
 * ChatListener, finds the scroll view parts and fills the list from PrivateMessageManager. The
 * list is split into an unread section and a read section, each led by a header row. A reconnect,
 * chat events for rooms other than the current alliance room and the default room, clearing read
 * messages, and losing a friend all lead to Refresh, and Shutdown removes the listener
 * registration.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Chat
{
	// Displays friend messages
	public class MessageInbox : MonoBehaviour, EB.Sparx.ChatListener
	{
		/// <summary>
		/// Receives PrivateMessage calls when a message row is clicked.
		/// </summary>
		private Chat_Popup _parent;

		private DynamicScrollView _inboxScrollView;
		private UIPanel _inboxPanel;
		private UIScrollView _inboxUiScrollView;

		/// <summary>
		/// Runs at the start of every Refresh, before the list is rebuilt.
		/// </summary>
		private EB.Action _onRefresh;

		/// <summary>
		/// Run by the unread header's button.
		/// </summary>
		private EB.Action _newMessage;

		////////////////////////////////////////////////////////////
		#region MonoBehaviour Functions
		////////////////////////////////////////////////////////////
		private void OnDisable()
		{
			EB.Sparx.ChatManager chat = EB.Sparx.Hub.Instance.ChatManager;
			// The friend-removed subscription lasts only while the component is enabled, matching
			// the subscribe in OnEnable.
			chat.OnFriendRemoved -= FriendHandler;
		}

		private void OnEnable()
		{
			EB.Sparx.ChatManager chat = EB.Sparx.Hub.Instance.ChatManager;
			chat.OnFriendRemoved += FriendHandler;
		}
		#endregion

		public void Setup(Chat_Popup parent, EB.Action onRefresh, EB.Action newMessage)
		{
			_parent = parent;
			_onRefresh = onRefresh;
			_newMessage = newMessage;
			// Shutdown removes this registration.
			ChatListener.Instance.Register(this);

			GameObject dynamicObject = EB.Util.GetObjectExactMatch(gameObject, "InboxScrollView");
			_inboxScrollView = EB.Util.FindComponent<DynamicScrollView>(dynamicObject);
			_inboxUiScrollView = EB.Util.FindComponent<UIScrollView>(dynamicObject);
			_inboxPanel = EB.Util.FindComponent<UIPanel>(dynamicObject);

			// The data and the assignment handler are set before Initialize, which builds the rows
			// from them.
			_inboxScrollView.itemData = GetInboxItemData();
			_inboxScrollView.assignItemData = EB.SafeAction.Wrap<GameObjectItemPool.Item>(this, HandleInboxItemDataAssignment);
			_inboxScrollView.Initialize(EB.SafeAction.Wrap(this, () =>{
			}));
		}

		List<InboxItem.ItemData> GetInboxItemData()
		{
			// Row order is unread header, unread friends, read header, read friends; with 2 unread
			// and 3 read entries the list holds 7 items.
			List<InboxItem.ItemData> itemDatas = new List<InboxItem.ItemData> ();
			InboxItem.ItemData unreadHeaderData = new InboxItem.ItemData ();
			unreadHeaderData.headerString = "ID_UI_INBOX_UNREAD";
			unreadHeaderData.buttonString = "ID_UI_INBOX_NEW_MESSAGE";
			unreadHeaderData.headerAction = EB.SafeAction.Wrap<Transform>(this, (Transform target) =>
			{
				if(_newMessage != null)
				{
					_newMessage();
				}
			});
			unreadHeaderData.unreadHeader = true;
			itemDatas.Add (unreadHeaderData);
			List<PrivateMessageManager.InboxData> unreadMessages = PrivateMessageManager.Instance.GetMessagesFromUnreadFriends ();
			foreach (PrivateMessageManager.InboxData unreadMessage in unreadMessages) {
				// Unread entries are skipped when they have no last message or their player id is
				// Null or Offline; read entries below are only checked for null.
				if(unreadMessage != null && unreadMessage.lastMessage != null && unreadMessage.playerId != EB.Sparx.Id.Null && unreadMessage.playerId != EB.Sparx.Id.Offline)
				{
					InboxItem.ItemData newData = new InboxItem.ItemData();
					newData.data = unreadMessage.lastMessage;
					newData.otherPlayerId = unreadMessage.playerId;
					newData.read = false;
					itemDatas.Add(newData);
				}
			}

			List<PrivateMessageManager.InboxData> readMessages = PrivateMessageManager.Instance.GetMessagesFromReadFriends ();
			
			InboxItem.ItemData readHeaderData = new InboxItem.ItemData ();
			readHeaderData.headerString = "ID_UI_INBOX_READ";
			// The clear-all action is attached only when there are read messages, so with none the
			// delete button on the read header has no action.
			if(readMessages.Count > 0)
			{
				readHeaderData.headerAction = EB.SafeAction.Wrap<Transform>(this, (Transform target) => {
					ChatConfirmTooltip.Open(target, "ID_UI_INBOX_CLEAR_MESSAGES", () => {
						// Clearing runs only after the tooltip is confirmed, and the list is
						// rebuilt right after.
						PrivateMessageManager.Instance.ClearAllRead();
						Refresh(true);
					}, null);
				});
			}
			readHeaderData.buttonString = "ID_UI_INBOX_DELETE";
			itemDatas.Add (readHeaderData);
			foreach (PrivateMessageManager.InboxData readMessage in readMessages) {
				if(readMessage != null)
				{
					InboxItem.ItemData newData = new InboxItem.ItemData();
					newData.data = readMessage.lastMessage;
					newData.otherPlayerId = readMessage.playerId;
					newData.read = true;
					itemDatas.Add(newData);
				}
			}
			
			return itemDatas;
		}

		void HandleInboxItemDataAssignment(GameObjectItemPool.Item item)
		{
			// Rows come from a pool and are reused, so the data and click callback are set again
			// on each assignment.
			InboxItem inviteItem =  EB.Util.FindComponent<InboxItem>(item.gameObject); 
			InboxItem.ItemData inviteItemData = item.data as InboxItem.ItemData;
			inviteItem.SetData(inviteItemData);
			inviteItem.OnClickCallback = OpenPrivateMessage;
		}

		public void Refresh(bool keepPosition)
		{
			if(_onRefresh != null)
			{
				_onRefresh();
			}

			// The whole item list is rebuilt from the message manager rather than updated in
			// place.
			_inboxScrollView.itemData = GetInboxItemData();
			_inboxScrollView.Initialize(EB.SafeAction.Wrap(this, () => {
			}));
		}

		public void Shutdown()
		{
			ChatListener.Instance.Unregister(this);
		}

		////////////////////////////////////////////////////////////
		#region Message Handling
		////////////////////////////////////////////////////////////
		void OpenPrivateMessage(InboxItem.ItemData itemData)
		{
			if (itemData != null && itemData.data != null)
			{
				// Header rows carry no message data and so never open a conversation.
				_parent.PrivateMessage(itemData.otherPlayerId, itemData.data.name, itemData.data.attributes);
			}
		}
		#endregion

		////////////////////////////////////////////////////////////
		#region Chat Handling
		////////////////////////////////////////////////////////////
		void CheckChannelForRefresh(string channel)
		{
			string channelName = string.Empty;
			EB.Sparx.AlliancesDB aDB = EB.Sparx.Hub.Instance.AlliancesManager.DB;
			if(aDB != null)
			{
				EB.Sparx.Alliance currentAlliance = EB.Sparx.Hub.Instance.AlliancesManager.DB.currentAlliance;
				if(currentAlliance != null)
				{
					channelName = EB.Sparx.Hub.Instance.ChatManager.GetRoomFriendlyName(currentAlliance.aid.ToString());
				}
			}

			// With no alliance the alliance room name stays empty, so only the default room or an
			// empty channel name skips the refresh; for example, an update in the alliance room or
			// the default room does nothing, while any other room rebuilds the inbox.
			if(channel != channelName && channel != EB.Sparx.Hub.Instance.ChatManager.DefaultRoomName)
			{
				Refresh(true);
			}
		}

		void FriendHandler(EB.Sparx.Id uid)
		{
			// The removed friend's profile is fetched to name them in the popup; the list
			// refreshes after OK, or at once if the lookup fails.
			EB.Sparx.Hub.Instance.UserProfileManager.GetProfile(uid, false,
				EB.SafeAction.Wrap<string, EB.Sparx.UserProfile>(this, (string err, EB.Sparx.UserProfile profile) =>
			{
				if (string.IsNullOrEmpty(err))
				{
					Generic_Popup.Open("ID_UI_INBOX_NO_LONGER_FRIENDS_TITLE", EB.Localizer.Format("ID_UI_INBOX_NO_LONGER_FRIENDS_DESC", profile.name), true, new string[] { "ID_UI_OK" }, EB.SafeAction.Wrap<int>(this, (int obj) =>
					{
						Refresh(true);
					}));
				}
				else
				{
					Refresh(true);
				}
			}));
		}

		////////////////////////////////////////////////////////////
		#region ChatListener Functions
		////////////////////////////////////////////////////////////

		// Start/Stop
		public void OnChatEnabled(bool enabled) { }

		// Connection
		public void OnConnected()
		{
			// A reconnect always rebuilds the list.
			Refresh(true);
		}

		public void OnDisconnected(string error) { }

		public void OnUpdated(string channel)
		{
			CheckChannelForRefresh(channel);
		}

		// Publisher
		public void OnJoin(string channel)
		{
			CheckChannelForRefresh(channel);
		}

		public void OnLeave(string channel)
		{
			CheckChannelForRefresh(channel);
		}
		#endregion
		#endregion
	}
}
