/*
 * Displays one inbox row, which can have a header section, a chat message, or both, filled by
 * SetData from an ItemData. For a message, SetData loads the other player's profile asynchronously
 * to fill the player info, writes the filtered text and a relative timestamp, and colours the
 * bubble by sender side and read state. The header's read and unread buttons both call
 * headerAction with the tooltip anchor. The row implements ControllerInputHandler for focus,
 * selection and enabled state. It also stacks its own panel depth on the enclosing panel's depth.
 */
using UnityEngine;
using EB;
using EB.Sparx;
using EB.UI;

namespace Chat
{
	public class InboxItem : MonoBehaviour, ControllerInputHandler
	{
		public class ItemData
		{
			public string			headerString;
			public string 			buttonString;
			public bool				unreadHeader;
			public bool				read;
			public Id				otherPlayerId;
			public EB.Sparx.ChatItem			data;
			public Action<Transform> headerAction;
		}
		
		/// <summary>
		/// Invoked with the bound data only when the message has a callToActionUrl and its
		/// InputHandler collider is clicked.
		/// </summary>
		public Action<ItemData> OnClickCallback;
		
		GameObject				_headerContainer = null;
		GameObject 				_messageContainer = null;		
		GameObject				_highlight = null;
		GameObject				_selected = null;
		GameObject				_chatBg = null;
		UISprite				_bgSprite = null;
		UISprite				_tailSprite = null;
		UILabel					_label = null;
		bool					_isEnabled = true;
		ItemData				_itemData;
		GameObject				_dotDivider = null;
		GameObject				_buttonTooltipAnchor = null;
		/// <summary>
		/// Makes sure the row panel's own depth is captured only on the first SetData call.
		/// </summary>
		bool					_basePanelDepthSet = false;
		int						_basePanelDepth = 0;
		
		void Awake()
		{
			_headerContainer = EB.Util.GetObjectExactMatch(gameObject, "Header");
			_messageContainer = EB.Util.GetObjectExactMatch(gameObject, "Message");
			_highlight = EB.Util.GetObjectExactMatch(_messageContainer, "Highlight");
			_selected = EB.Util.GetObjectExactMatch(_messageContainer, "Selected");
			_chatBg = EB.Util.GetObjectExactMatch(_messageContainer, "chatBg");
			_bgSprite = EB.Util.FindComponent<UISprite>(_chatBg);
			GameObject pointer = EB.Util.GetObjectExactMatch(gameObject, "pointerLocal");
			if (pointer != null) {
				_tailSprite = EB.Util.FindComponent<UISprite>(pointer);
			}
			GameObject text = EB.Util.GetObjectExactMatch(gameObject, "text");
			if (text != null) {
				_label = EB.Util.FindComponent<UILabel>(text);
			}
			_dotDivider = EB.Util.GetObjectExactMatch(_messageContainer, "dot_divider");
			_buttonTooltipAnchor = EB.Util.GetObjectExactMatch(_headerContainer, "TooltipAnchor");
		}
		
		/// <summary>
		/// Explicit interface member that returns this component's GameObject.
		/// </summary>
		UnityEngine.GameObject ControllerInputHandler.gameObject
		{
			get
			{
				return gameObject;
			}
		}
			
		public virtual void SetData(ItemData itemData)
		{
			_itemData = itemData;
			
			// The header shows only for a non-empty headerString, and the message only when data
			// is set, so a row can be header-only.
			bool hasHeader = !string.IsNullOrEmpty(_itemData.headerString);
			NGUITools.SetActive(_headerContainer, hasHeader);
			bool hasMessage = itemData.data != null;
			NGUITools.SetActive(_messageContainer, hasMessage);
			if (itemData.data != null)
			{
				// True when the message's uid equals otherPlayerId; this choice drives which of
				// Remote or Local is shown and which colours apply.
				bool isRemote = itemData.otherPlayerId == itemData.data.uid;
				// The profile is always fetched for otherPlayerId, whichever side wrote the
				// message. The callback closes over this call's itemData, not the _itemData field.
				Hub.Instance.UserProfileManager.GetProfile(itemData.otherPlayerId, false, EB.SafeAction.Wrap(this, delegate (string err, UserProfile profile) 
				{
					if (string.IsNullOrEmpty(err))
					{
						string titleKey = string.Empty;
						if (profile.gameData != null)
						{
							// A missing "title" key gives an empty key, while a value that is not
							// a string gives null through the as cast.
							titleKey = profile.gameData.ContainsKey("title") ? profile.gameData["title"] as string : string.Empty;
						}
						string localizedTitle = UserTitleManager.Instance.GetLocalizedTitle(titleKey);
	
						ChatPlayerInfo playerInfo = EB.Util.FindComponent<ChatPlayerInfo>(gameObject);
						if (playerInfo != null)
						{
							playerInfo.SetData(profile.name, profile.tag, localizedTitle, !itemData.data.naid.IsValid, EB.SafeAction.Wrap(this, delegate() 
							{ 
								// The tooltip opens with a null parent popup.
								ChatPlayerActions.Open(itemData.otherPlayerId, playerInfo.TooltipLocation, null); 
							}));
						}
					}
					else
					{
						WindowManager.Instance.ShowError(err, null);
					}
				}));
				
				EB.UIUtils.SetLabelContents(gameObject, "text", itemData.data.filtered, true);

				// Timestamp string
				int ts = itemData.data.ts; 
				// Example: with ts 1000 and Now 1045, the delta is 45, which is below 60, so the
				// label shows the "now" key; at Now 1200 the delta of 200 is formatted by
				// FormatDuration.
				int deltaTime = EB.Time.Now - ts;
				if (deltaTime < 60)
				{
					EB.UIUtils.SetLabelContents(gameObject, "ts", "ID_UI_DURATION_NOW", true);
				}
				else
				{
					EB.UIUtils.SetLabelContents(gameObject, "ts", FastUtils.FormatDuration(deltaTime, false, true), true);
				}

				if (itemData.data.callToActionUrl != null)
				{
					GameObject go = EB.Util.GetObjectExactMatch(gameObject, "InputHandler");
					GameObject buttonColl = EB.Util.FindComponent<BoxCollider>(go).gameObject;
					// Assigned with = rather than +=, so rebinding a pooled row replaces the
					// listener; at click time it reads _itemData, which is the latest binding.
					UIEventListener.Get(buttonColl).onClick = (GameObject g) => 
					{
						if (OnClickCallback != null)
							OnClickCallback(_itemData);
					};

				}

				// Options Button
				GameObject remote = EB.Util.GetObjectExactMatch(gameObject, "Remote");
				if (remote != null)
				{
					NGUITools.SetActive(remote, isRemote);
				}
				GameObject local = EB.Util.GetObjectExactMatch(gameObject, "Local");
				if (local != null)
				{
					NGUITools.SetActive(local, !isRemote);
				}

				// There are three colour sets: remote read, remote unread and local. The tail
				// always uses the same colour as the bubble background.
				if (isRemote)
				{
					if (itemData.read) {
						if (_label != null)
						{
							_label.color = UITuning.Instance.InboxRemoteReadFontColor;
						}
						if (_bgSprite != null)
						{
							_bgSprite.color = UITuning.Instance.InboxRemoteReadBGColor;
						}
						if (_tailSprite != null)
						{
							_tailSprite.color = UITuning.Instance.InboxRemoteReadBGColor;  
						}
					} else {
						if (_label != null)
						{
							_label.color = UITuning.Instance.InboxRemoteUnreadFontColor;
						}
						if (_bgSprite != null)
						{
							_bgSprite.color = UITuning.Instance.InboxRemoteUnreadBGColor;
						}
						if (_tailSprite != null)
						{
							_tailSprite.color = UITuning.Instance.InboxRemoteUnreadBGColor;  
						}
					}
				} 
				else 
				{
					if (_label != null)
					{
						_label.color = UITuning.Instance.InboxLocalFontColor;
					}
					if (_bgSprite != null)
					{
						_bgSprite.color = UITuning.Instance.InboxLocalBGColor;
					}
					if (_tailSprite != null)
					{
						_tailSprite.color = UITuning.Instance.InboxLocalBGColor;  
					}
				}
			} 
			// The header labels are written even when the header container is hidden.
			EB.UIUtils.SetLabelContents(_headerContainer, "headerLabel", _itemData.headerString, true);
			EB.UIUtils.SetLabelContents(_headerContainer, "buttonLabel", _itemData.buttonString, true);

			GameObject unreadButton = EB.Util.GetObjectExactMatch(_headerContainer, "unreadButton");
			if (unreadButton != null) 
			{
				SharedComponentButtonInputHandler backButton = EB.Util.FindComponent<SharedComponentButtonInputHandler>(unreadButton);
				if (backButton != null)
				{
					// Both header buttons do the same thing; unreadHeader picks which one is
					// visible.
					backButton.onClick = (go) => {
						UIAudioManager.Instance.PlayAudio("ff7_ui_button_next");
						if ((_itemData != null) && (_itemData.headerAction != null))
						{
							_itemData.headerAction(_buttonTooltipAnchor.transform);
						}
					};
				}
				
				if (_itemData != null) {
					NGUITools.SetActive(unreadButton, _itemData.unreadHeader);
				}
			};

			GameObject readButton = EB.Util.GetObjectExactMatch(_headerContainer, "readButton");
			if (readButton != null) 
			{
				SharedComponentButtonInputHandler backButton = EB.Util.FindComponent<SharedComponentButtonInputHandler>(readButton);
				if (backButton != null)
				{
					// Only the read button is disabled when headerAction is missing.
					backButton.SetEnabled(_itemData.headerAction != null);
					backButton.onClick = (go) => {
						UIAudioManager.Instance.PlayAudio("ff7_ui_button_next");
						if ((_itemData != null) && (_itemData.headerAction != null))
						{
							_itemData.headerAction(_buttonTooltipAnchor.transform);
						}
					};
				}
					
				if (_itemData != null) {
					NGUITools.SetActive(readButton, !_itemData.unreadHeader);
				}
			};

			UIPanel panel = EB.Util.FindComponent<UIPanel>(gameObject);
			// The search for an upward panel starts at the parent, so it finds the enclosing panel
			// rather than the row's own panel.
			UIPanel parentPanel = EB.Util.FindComponentUpwards<UIPanel>(gameObject.transform.parent.gameObject);
			if (panel != null && parentPanel != null)
			{
				// This adds the parent depth to the row panel's original depth, so rebinding a
				// pooled row gives the same result.
				if (!_basePanelDepthSet)
				{
					// Example: a base depth of 2 under a parent at 10 gives 12; if the row is
					// rebound under a parent at 15, it gives 17, not 27.
					_basePanelDepth = panel.depth;
					_basePanelDepthSet = true;
				}
				panel.depth = _basePanelDepth + parentPanel.depth; // Add depth of our scroll panel (dynamic scroll view) so things are shown properly
			}
		}
		
		public void SetFocus(bool isFocused)
		{
			if (_highlight != null)
			{
				_highlight.SetActive(isFocused);
			}
		}
		
		public void SetSelected(bool isSelected)
		{
			if (_selected != null)
			{
				_selected.SetActive(isSelected);	
			}
		}

		public bool HandleInput(FocusManager.UIInput input)
		{
			// Click is reported as handled, but nothing else acts on it here.
			if (input == FocusManager.UIInput.Click)
			{
				return true;
			}
			return false;
		}

		public bool IsEnabled()
		{
			// Only stores the flag; SetData and the visuals do not read it.
			return _isEnabled;
		}
		
		public void SetEnabled(bool isEnabled)
		{
			_isEnabled = isEnabled;
		}
	}
}
