/*
 * Shows pending alliance and friend invites, plus incoming alliance join requests, as rows in a
 * dynamic scroll view, with an empty-state object when there are none. Awake wires the scroll
 * view, its row binding and the invites manager events. Initialize builds the list on its first
 * call and refreshes it on later calls. After that, every invite add, remove or update and every
 * row click rebuilds the list from the invites manager. A row's options button opens a player
 * action tooltip, unless one is already on the tooltip layer.
 */
using System.Collections.Generic;
using UnityEngine;
using EB.Sparx;
using EB;

namespace Chat
{
	public class Chat_Invites : MonoBehaviour
	{
		DynamicScrollView			_dynamicScrollView;
		GameObject					_noInvites;
		/// <summary>
		/// Stays false until the first Initialize, so invite events that arrive earlier do not
		/// rebuild a scroll view that has not been initialized yet.
		/// </summary>
		bool						_isInitialized;
		UIPanel						_panel;
		Chat_Popup					_parent;
		
		////////////////////////////////////////////////
		// MonoBehaviour methods
		////////////////////////////////////////////////
		
		void Awake()
		{
			_isInitialized = false;
			_noInvites = Util.GetObjectExactMatch(gameObject, "NoInvites");
			
			GameObject dynamicScrollView = Util.GetObjectExactMatch(gameObject, "DynamicScrollView");
			_dynamicScrollView = Util.FindComponent<DynamicScrollView>(dynamicScrollView);
			// Seeds the rows with the current invites; Initialize reads them again and replaces
			// this list.
			_dynamicScrollView.itemData = GetInviteData();
			_dynamicScrollView.assignItemData = EB.SafeAction.Wrap<GameObjectItemPool.Item>(this, HandleItemDataAssignment);
			_panel = Util.FindComponent<UIPanel>(dynamicScrollView);

			// All three events share one handler because any change leads to a full rebuild of the
			// list.
			Hub.Instance.InvitesManager.OnInviteRemoved += InviteHandler;
			Hub.Instance.InvitesManager.OnInviteAdded += InviteHandler;
			Hub.Instance.InvitesManager.OnInviteUpdated += InviteHandler;
		}
		
		void OnDestroy()
		{
			// These must mirror the subscriptions in Awake, otherwise the manager keeps calling
			// InviteHandler on a destroyed component.
			Hub.Instance.InvitesManager.OnInviteRemoved -= InviteHandler;
			Hub.Instance.InvitesManager.OnInviteAdded -= InviteHandler;
			Hub.Instance.InvitesManager.OnInviteUpdated -= InviteHandler;
		}
		
		////////////////////////////////////////////////
		// Public methods
		////////////////////////////////////////////////

		void InviteHandler(Invite invite) 
		{
			if (_isInitialized)
			{
				Refresh();
			}
		}
		
		public void Initialize(Chat_Popup parent)
		{
			// The parent is stored on every call, so OpenActionPanel always passes the latest
			// popup.
			_parent = parent;
			if (!_isInitialized)
			{
				List<InviteItem.ItemData> itemData = GetInviteData();
				_dynamicScrollView.itemData = itemData;
				_dynamicScrollView.Initialize();
				// The empty-state object is visible only when no rows pass the category filters in
				// GetInviteData.
				NGUITools.SetActive(_noInvites,_dynamicScrollView.itemData.Count == 0);
				_isInitialized = true;
			}
			else
			{
				Refresh();
			}
		}
		
		////////////////////////////////////////////////
		// Private methods
		////////////////////////////////////////////////
		
		List<InviteItem.ItemData> GetInviteData()
		{
			List<InviteItem.ItemData> itemData = new List<InviteItem.ItemData>();
			var im = Hub.Instance.InvitesManager;				
			
			foreach( Invite req in im.requests)
			{
				// Only alliance requests are displayed
				if (req.category == "alliance_join")
				{
					InviteItem.ItemData item = new InviteItem.ItemData();
					// isRequest tells the row apart from invites; requests are added before
					// invites, so they list first.
					item.isRequest = true;
					item.data = req;
					itemData.Add(item);
				}
			}
			foreach (Invite invite in im.invites)
			{
				// Invites accept both categories, whereas requests only accept alliance_join; for
				// example, a friend_join request gets no row.
				if (invite.category == "alliance_join" ||invite.category == "friend_join")
				{
					InviteItem.ItemData item = new InviteItem.ItemData();
					item.isRequest = false;
					item.data = invite;
					itemData.Add(item);
				}
			}
			return itemData;
		}
		
		void HandleItemDataAssignment(GameObjectItemPool.Item item) 
		{
				// The callbacks are set again on every bind because pooled rows are reused for
				// other entries.
				InviteItem inviteItem = Util.FindComponent<InviteItem>(item.gameObject);
				InviteItem.ItemData itemData = item.data as InviteItem.ItemData;
				inviteItem.SetData(itemData);
				inviteItem.OnClickCallback = OnInviteClicked;
				inviteItem.OnOptionsCallback = OpenActionPanel;
		}
		
		void OnInviteClicked()
		{
			Refresh();
		}
		
		void Refresh()
		{
			List<InviteItem.ItemData> newInvites = GetInviteData();
			_dynamicScrollView.itemData = newInvites;
			_dynamicScrollView.RecreateScrollView(false);
			// The panel is null-checked because the scroll view object may have no UIPanel.
			if (_panel != null)
				_panel.Refresh();
			NGUITools.SetActive(_noInvites,newInvites.Count == 0);
		}
		
		void OpenActionPanel(InviteItem.ItemData itemData, Transform trans)
		{
			// Only one action tooltip is allowed at a time; a second tap only logs.
			if (!WindowManager.Instance.IsInStack(FastWindowLayer.Tooltip, "ChatActionsPanel_ToolTip"))
			{
				ChatPlayerActions.Open(itemData.data.sender, trans, _parent);
			}
			else
			{
				EB.Debug.Log("Tooltip already open");
			}
		}
	}
}
