/*
 * A row in the announcements list showing one message's title, subject, expiry, read state and
 * gift icons. Awake caches the child objects and replays any data that SetData stored earlier.
 * SetData with null stops the row rendering, which is how the inbox's release callback clears
 * pooled rows. A tap on the InputHandler collider passes the row's current data to
 * OnClickCallback.
 */
using UnityEngine;
using System;
using EB.Sparx;

namespace Chat
{
	public class AnnouncementItem : MonoBehaviour, ControllerInputHandler
	{
		public EB.Action<ItemData> OnClickCallback;

		private GameObject _highlight;
		private GameObject _selected;
        private GameObject _redeemedBanner;
        private GameObject _redeemableIcon;
        private GameObject _announcementIcon;
		/// <summary>
		/// Also marks whether Awake has run; SetData returns early while it is null.
		/// </summary>
		private UIWidget _containerWidget;

		private ItemData _itemData;

		void Awake()
		{
			_highlight = EB.Util.GetObjectExactMatch(gameObject, "Highlight");
			_selected = EB.Util.GetObjectExactMatch(gameObject, "Selected");
            _redeemedBanner = EB.Util.GetObjectExactMatch(gameObject, "RedeemedBanner");
            _redeemableIcon = EB.Util.GetObjectExactMatch(gameObject, "IconRedeemable");
            _announcementIcon = EB.Util.GetObjectExactMatch(gameObject, "IconAnnouncement");
			_containerWidget = EB.Util.FindComponent<UIWidget>(gameObject);
			// Replays data stored before Awake; if nothing was stored, the row is hidden.
			SetData(_itemData);
		}

		public void SetData(ItemData itemData)
		{
			_itemData = itemData;

			if(_containerWidget == null)
			{
				// Not awake yet; Awake applies the stored data.
				return;
			}

			if(_itemData == null)
			{
				_containerWidget.isRendering = false;
				return;
			}

			_containerWidget.isRendering = true;

			if(itemData.messageData == null)
			{
                EB.Debug.LogError("Invalid data!");
				return;
			}

			// Title Label
			EB.UIUtils.SetLabelContents(gameObject, "TitleLabel", itemData.messageData.Title);

			// The same read or unread colour is used for both the title and the subject label.
			Color color = _itemData.messageData.Read ? UITuning.Instance.AnnouncementTitleReadColor : UITuning.Instance.AnnouncementTitleUnreadColor;

			UIWidget titleLabel = EB.Util.FindComponent<UIWidget>(gameObject, "TitleLabel");

            if(titleLabel != null)
			{
				titleLabel.color = color;
			}

            GameObject expireLabel = EB.Util.GetObjectExactMatch(gameObject, "ExpireLabel");

            // An Expiry of 0 or less means the message never expires, and the expiry label is
            // hidden.
            bool hasExpiry = itemData.messageData.Expiry > 0;

            NGUITools.SetActive(expireLabel, hasExpiry);

            // The difference is treated as seconds: for example, Expiry 1000 and Now 940 give 60
            // seconds, formatted as a duration. Zero or less shows the expired localisation key.
            int secondsToExpire = itemData.messageData.Expiry - EB.Time.Now;
            string expTime = secondsToExpire > 0 ? EB.Localizer.FormatDuration(secondsToExpire, false) : "ID_UI_ANNOUNCEMENT_EXPIRED";

            EB.UIUtils.SetLabelContents(expireLabel, "ExpireLabel", expTime);

            Color expColor = _itemData.messageData.Read ? UITuning.Instance.AnnouncementExpiryReadColor : UITuning.Instance.AnnouncementExpiryUnreadColor;

            UIWidget expLabel = EB.Util.FindComponent<UIWidget>(gameObject, "ExpireLabel");

            if (expLabel != null)
            {
                expLabel.color = expColor;
            }

            EB.UIUtils.SetLabelContents(gameObject, "SubjectLabel", itemData.messageData.ShortSubject);

            UIWidget subjectLabel = EB.Util.FindComponent<UIWidget>(gameObject, "SubjectLabel");

            if (subjectLabel != null)
            {
                subjectLabel.color = color;
            }

			// Input
			if(OnClickCallback != null)
			{
				GameObject inputHandler = EB.Util.GetObjectExactMatch(gameObject, "InputHandler");
				GameObject colliderObj = EB.Util.FindComponent<BoxCollider>(inputHandler).gameObject;
				// Assigning with = replaces any earlier handler, so reused rows don't stack
				// clicks. The lambda reads _itemData at click time, and the null check stops
				// clicks after release has cleared the callback.
				UIEventListener.Get(colliderObj).onClick = (GameObject go) => 
				{
					if(OnClickCallback != null)
					{
						OnClickCallback(_itemData);
					}
				};
			}

            GameObject readOverlay = EB.Util.GetObjectExactMatch(gameObject, "ReadOverlay");
            NGUITools.SetActive(readOverlay, _itemData.messageData.Read);

            // hide time stamp for now
            GameObject timeStampLabel = EB.Util.GetObjectExactMatch(gameObject, "TimeStampLabel");
            NGUITools.SetActive(timeStampLabel, false);
            // update icon
            UpdateIcon();
		}

        /// <summary>
        /// A gift counts as redeemable when it is valid and has at least one item. That swaps the
        /// announcement icon for the redeemable icon. The redeemed banner shows only for a
        /// redeemable gift that is already claimed.
        /// </summary>
        private void UpdateIcon()
        {
            bool redeemable = _itemData.messageData.Gift.IsValid && _itemData.messageData.Gift.Items.Count > 0;

            NGUITools.SetActive(_redeemableIcon, redeemable);

            NGUITools.SetActive(_announcementIcon, !redeemable);

            bool redeemed = (redeemable && _itemData.messageData.Gift.Claimed);

            NGUITools.SetActive(_redeemedBanner, redeemed);
        }

		public void SetFocus(bool isFocused)
		{
			if(_highlight != null)
			{
				_highlight.SetActive(isFocused);
			}
		}

		public void SetSelected(bool isSelected)
		{
			if(_selected != null)
			{
				_selected.SetActive(isSelected);
			}
		}

        /// <summary>
        /// Select is consumed here; the click callback is only fired by the collider's onClick
        /// handler set in SetData.
        /// </summary>
        public bool HandleInput(FocusManager.UIInput input)
        {
            if (input == FocusManager.UIInput.Select)
            {
                return true;
            }

            return false;
        }

        private bool _isEnabled = true;
        public bool IsEnabled()
        {
            return _isEnabled;
        }

        public void SetEnabled(bool isEnabled)
        {
            _isEnabled = isEnabled;
        }

        GameObject ControllerInputHandler.gameObject
        {
            get { return gameObject; }
        }

		public class ItemData
		{
			public MessengerMessage messageData;
		}
	}
}
