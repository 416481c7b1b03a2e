/*
 * Lists each player in the profile's muted list as a row in a dynamic scroll view, with an
 * empty-state object when the list is empty. Initialize builds the list on its first call and
 * rebuilds it on later calls. Tapping a row asks the parent popup to unmute that player and then
 * rebuilds the rows from the profile.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Chat
{
	public class Chat_Muted : MonoBehaviour
	{
		DynamicScrollView			_dynamicScrollView;
		GameObject					_noMuted;
		/// <summary>
		/// Set by the first Initialize call, which separates the first build from later refreshes.
		/// </summary>
		bool						_isInitialized;
		Chat_Popup					_parent;
		
		////////////////////////////////////////////////
		// MonoBehaviour methods
		////////////////////////////////////////////////
		
		void Awake()
		{
			_isInitialized = false;
			_noMuted = EB.Util.GetObjectExactMatch(gameObject, "NoMuted");
			
			GameObject dynamicScrollView = EB.Util.GetObjectExactMatch(gameObject, "DynamicScrollView");
			_dynamicScrollView = EB.Util.FindComponent<DynamicScrollView>(dynamicScrollView);
			_dynamicScrollView.itemData = GetMutedData();
			_dynamicScrollView.assignItemData = EB.SafeAction.Wrap<GameObjectItemPool.Item>(this, HandleItemDataAssignment);
		}
		
		////////////////////////////////////////////////
		// Public methods
		////////////////////////////////////////////////
		
		public void Initialize(Chat_Popup parent)
		{
			if (!_isInitialized)
			{
				// The parent is stored only on the first call, so later Initialize calls keep the
				// first popup that was passed.
				_parent = parent;
				List<MutedItem.ItemData> itemData = GetMutedData();
				_dynamicScrollView.itemData = itemData;
				_dynamicScrollView.Initialize();
				NGUITools.SetActive(_noMuted,_dynamicScrollView.itemData.Count == 0);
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
		
		List<MutedItem.ItemData> GetMutedData()
		{
			List<MutedItem.ItemData> itemData = new List<MutedItem.ItemData>();
			
			// The list is read fresh from Profile.Instance on every build, so it reflects whatever
			// Unmute changed.
			List<Profile.ChatPlayer> mutedPlayers = Profile.Instance.MutedPlayers;
			foreach(Profile.ChatPlayer player in mutedPlayers)
			{
				MutedItem.ItemData item = new MutedItem.ItemData();
				item.playerChatItem = player;
				itemData.Add(item);
			}
			return itemData;
		}
		
		void HandleItemDataAssignment(GameObjectItemPool.Item item) 
		{
				MutedItem mutedItem = EB.Util.FindComponent<MutedItem>(item.gameObject);
				MutedItem.ItemData itemData = item.data as MutedItem.ItemData;
				mutedItem.SetData(itemData);
				// The callback is set again on every bind because pooled rows are reused.
				mutedItem.OnClickCallback = OnMutedClicked;
		}
		
		void OnMutedClicked(Profile.ChatPlayer playerChatItem)
		{
			_parent.Unmute(playerChatItem);
			// Refresh runs after Unmute so that the rebuild reads the muted list as Unmute left
			// it.
			Refresh();
		}
		
		void Refresh()
		{
			List<MutedItem.ItemData> newMuted = GetMutedData();
			_dynamicScrollView.itemData = newMuted;
			_dynamicScrollView.RecreateScrollView(false);
			NGUITools.SetActive(_noMuted,newMuted.Count == 0);
		}
	}
}
