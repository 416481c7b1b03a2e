/*
 * Lists the player's friends as profile rows in a scroll view. Refresh takes the friend ids from
 * the chat manager and requests their profiles in bulk, and the callback rebuilds and
 * reinitializes the list. Friend added or removed events while the component is enabled, and
 * deletions made from the player actions tooltip, all run Refresh again.
 */
using UnityEngine;
using EB;
using EB.Sparx;
using System.Collections.Generic;

namespace Chat
{
    public class Chat_Friends : MonoBehaviour
    {
        DynamicScrollView _dynamicScrollView;
        Chat_Popup _parent;
        UIPanel _panel;

        void Awake()
        {
            GameObject obj = Util.GetObjectExactMatch(gameObject, "DynamicScrollView");
            _dynamicScrollView = Util.FindComponent<DynamicScrollView>(obj);
            _dynamicScrollView.assignItemData = SafeAction.Wrap<GameObjectItemPool.Item>(this, HandleItemDataAssignment);
            _panel = Util.FindComponent<UIPanel>(obj);
        }

        void OnEnable()
        {
            Hub.Instance.ChatManager.OnFriendRemoved += FriendHandler;
            Hub.Instance.ChatManager.OnFriendAdded += FriendHandler;
        }

        void OnDisable()
        {
            Hub.Instance.ChatManager.OnFriendAdded -= FriendHandler;
            Hub.Instance.ChatManager.OnFriendRemoved -= FriendHandler;
        }

        List<SearchItem.ItemData> GetFriendData(Dictionary<long, UserProfile> profiles)
        {
            List<SearchItem.ItemData> itemData = new List<SearchItem.ItemData>();

            // Profiles that came back null are skipped, so the row count can be lower than the
            // friend count.
            foreach (UserProfile profile in profiles.Values)
            {
                if(profile != null)
                {
                    SearchItem.ItemData data = new SearchItem.ItemData();
                    data.Profile = profile;
                    itemData.Add(data);
                }
            }

            return itemData;
        }

        void HandleItemDataAssignment(GameObjectItemPool.Item item)
        {
            SearchItem player = Util.FindComponent<SearchItem>(item.gameObject);
            SearchItem.ItemData itemData = item.data as SearchItem.ItemData;
            player.SetData(itemData);
            player.OnClickCallback = OnProfileClicked;
        }

        /// <summary>
        /// Sets the popup used by the actions tooltip and starts loading the list; the profiles
        /// arrive later through OnProfilesRetrieved.
        /// </summary>
        public void Initialize(Chat_Popup parent)
        {
            _parent = parent;
            Refresh();
        }

        void OnProfileClicked(UserProfile profile, Transform trans)
        {
            // OnDelete is passed so that a friend removed from the tooltip triggers a reload.
            ChatPlayerActions.Open(profile, trans, true, _parent, OnDelete);
        }

        void Refresh()
        {
            Id[] friends = Hub.Instance.ChatManager.Friends;
            List<Id> ids = new List<Id>(friends);

            Hub.Instance.UserProfileManager.GetProfilesBulk(ids, false, OnProfilesRetrieved);
        }

        void OnDelete()
        {
            Refresh();
        }

        /// <summary>
        /// Builds rows from whatever profiles came back, reinitializes the scroll view, and
        /// refreshes the panel so the new rows are drawn.
        /// </summary>
        private void OnProfilesRetrieved(string err, Dictionary<long, UserProfile> profiles)
        {
            var items = GetFriendData(profiles);
            _dynamicScrollView.itemData = items;
            _dynamicScrollView.Initialize();

            if (_panel != null)
            {
                _panel.Refresh();
            }
        }

        void FriendHandler(Id uid)
        {
            Refresh();
        }
    }
}
