/*
 * An inbox tab that lists messenger announcements in a pooled dynamic scroll view, with a badge
 * counting unclaimed prize boxes. Setup binds the scroll view's data and its assign and release
 * callbacks, and subscribes to prize and message events once the view's initialize callback fires;
 * Shutdown removes those subscriptions. Message data changes and closing a message popup rebuild
 * the list, unread messages first. Opening an unread message first asks MessageManager to mark it
 * read and opens the popup only if that reports no error.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EB;
using EB.Sparx;

namespace Chat
{
	public class AnnouncementsInbox : MonoBehaviour
	{
        private Chat_Popup _parent;
        private DynamicScrollView _inboxScrollView;
        private UIPanel _inboxPanel;
        private UIScrollView _inboxUiScrollView;
        GameObject _badge;
		
		///////////////////////////////  API  //////////////////////////////
		
		public void Setup(Chat_Popup parent)
		{
            _parent = parent;

            GameObject scrollObj = EB.Util.GetObjectExactMatch(this.gameObject, "InboxScrollView");
            _inboxScrollView = EB.Util.FindComponent<DynamicScrollView>(scrollObj);
            _inboxScrollView.itemPoolSkipGameActiveToggle = true;
            _inboxUiScrollView = EB.Util.FindComponent<UIScrollView>(scrollObj);
            _inboxPanel = EB.Util.FindComponent<UIPanel>(scrollObj);
            _inboxScrollView.itemData = GetInboxItemData();
            _inboxScrollView.assignItemData = SafeAction.Wrap<GameObjectItemPool.Item>(this, HandleInboxItemDataAssignment);
            _inboxScrollView.onItemReleased = SafeAction.Wrap<GameObjectItemPool.Item>(this, HandleInboxItemDataRelease);
            // The manager subscriptions are made only when Initialize invokes this callback, not
            // during Setup itself.
            _inboxScrollView.Initialize(SafeAction.Wrap(this, () =>
            {
                Hub.Instance.PrizesManager.DataChanged += UpdateBadge;
                Hub.Instance.PrizesManager.BoxesClaimed += OnPrizeManagerUpdate;
                Hub.Instance.MessageManager.DataChanged += OnMessageDataUpdate;
            })
            );

            _badge = EB.Util.GetObjectExactMatch(gameObject, "Badge");

            // Sets the badge straight away rather than waiting for the first DataChanged event.
            UpdateBadge();
		}

        /// <summary>
        /// Must be called by the owner to remove the handlers added in Setup's initialize callback.
        /// </summary>
        public void Shutdown()
        {
            Hub.Instance.PrizesManager.DataChanged -= UpdateBadge;
            Hub.Instance.PrizesManager.BoxesClaimed -= OnPrizeManagerUpdate;
            Hub.Instance.MessageManager.DataChanged -= OnMessageDataUpdate;
        }

		///////////////////////////////  IMPLEMENTATION  //////////////////////////////

		private List<AnnouncementItem.ItemData> GetInboxItemData()
		{
			// Builds a fresh list: unread messages first, then read ones, each group newest first.
			// For example, unread messages at times 5 and 9 and a read one at 7 give [unread 9,
			// unread 5, read 7].
			List<AnnouncementItem.ItemData> returnData = new List<AnnouncementItem.ItemData>();
            List<AnnouncementItem.ItemData> unreadData = new List<AnnouncementItem.ItemData>();
            List<AnnouncementItem.ItemData> readData = new List<AnnouncementItem.ItemData>();

            List<MessengerMessage> messages = Hub.Instance.MessageManager.Messages;

            foreach (MessengerMessage msg in messages)
            {
                AnnouncementItem.ItemData incomingData = new AnnouncementItem.ItemData();
                incomingData.messageData = msg;

                if (msg.Read == true)
                {
                    readData.Add(incomingData);
                }
                else
                {
                    unreadData.Add(incomingData);
                }
            }

            // Sorts the messages by descending timestamp 
            readData.Sort((x, y) => { return DoTimeSort(x,y); });
            unreadData.Sort((x, y) => { return DoTimeSort(x, y); });
            returnData.AddRange(unreadData);
            returnData.AddRange(readData);
			return returnData;
		}

        private static int DoTimeSort(AnnouncementItem.ItemData x, AnnouncementItem.ItemData y)
        {
            // Comparing y against x reverses the order, so later timestamps sort first.
            return y.messageData.TimeStamp.CompareTo(x.messageData.TimeStamp);
        }

		/// <summary>
		/// Each time a pooled row gets data, its click callback is rebound to OpenMessage and the
		/// data is pushed in.
		/// </summary>
		private void HandleInboxItemDataAssignment(GameObjectItemPool.Item item)
		{
			AnnouncementItem control = EB.Util.FindComponent<AnnouncementItem>(item.gameObject);
			AnnouncementItem.ItemData data = item.data as AnnouncementItem.ItemData;
			control.OnClickCallback = new EB.Action<AnnouncementItem.ItemData>(OpenMessage);
			control.SetData(data);
		}

		private void HandleInboxItemDataRelease(GameObjectItemPool.Item item)
		{
			AnnouncementItem control = EB.Util.FindComponent<AnnouncementItem>(item.gameObject);
            AnnouncementItem.ItemData data = item.data as AnnouncementItem.ItemData;
			// Clearing the callback and passing null data stops clicks on the released row and
			// hides it.
			control.OnClickCallback = null;
			control.SetData(null);
		}

		public void Refresh(bool keepPosition)
		{
			// keepPosition is passed through, so false rebuilds the view without keeping the
			// current scroll position.
			_inboxScrollView.itemData = GetInboxItemData();
			_inboxScrollView.RecreateScrollView(keepPosition);
		}

		private void OpenMessage(AnnouncementItem.ItemData data)
		{
            EB.Debug.LogWarning("OpenMessage: " + data.messageData.Title);
			
            if (!data.messageData.Read)
            {
                Hub.Instance.MessageManager.Read(data.messageData, SafeAction.Wrap<string>(this, (string err) =>
                {
                    // If marking as read fails, err is non-empty and no popup opens.
                    if (string.IsNullOrEmpty(err))
                    {
                        OpenMessagePopup(data.messageData);
                    }
                }));
            }
            else
            {
                OpenMessagePopup(data.messageData);
            }
		}

        private void OpenMessagePopup(MessengerMessage message)
        {
            EB.Debug.LogWarning("Attempting to open message: " + message.ToString());

            WindowManager.WindowInitInfo windowInitInfo = new WindowManager.WindowInitInfo();
            windowInitInfo.data = message;
            // The popup prefab name is the message's Prefab plus "Popup"; for example, Prefab
            // "Gift" opens "GiftPopup".
            WindowManager.WindowInfo popupInfo = WindowManager.Instance.Open(FastWindowLayer.OverPopup, message.Prefab + "Popup", windowInitInfo, SafeAction.Wrap<WindowManager.WindowInfo>(this, (WindowManager.WindowInfo info) =>
            {

            }));

            // On close, the list is rebuilt without keeping position, so the message's new read
            // state shows.
            popupInfo.AddListenerOnce(WindowManager.WindowInfo.Event.CLOSED, SafeAction.Wrap<WindowManager.WindowInfo>(this, (WindowManager.WindowInfo obj) =>
            {
                // Refresh the inbox once the popup is closed
                Refresh(false);
            }));
        }

        private void OnPrizeManagerUpdate(List<PrizeClaimUpdate> updateData)
        {
            UpdateBadge();
        }

        private void UpdateBadge()
        {
            // Counts unclaimed prize boxes; the badge hides at 0, but the label is still set to
            // the count.
            int count = Hub.Instance.PrizesManager.UnclaimedBoxes.Count;
            NGUITools.SetActive(_badge, count > 0);
            UIUtils.SetLabelContents(_badge, "NotificationLabel", count);
        }

        /// <summary>
        /// Any change to message data rebuilds the whole list without keeping position.
        /// </summary>
        private void OnMessageDataUpdate()
        {
            Refresh(false);
        }
	}
}
