/*
 * Fills one chat row from an EB.Sparx.ChatItem message and reacts to clicks on it. Awake caches
 * child objects by exact name. SetData, which can run more than once on the same row, writes the
 * name, tag, text and age, and wires clicks to the two public callbacks. It also stacks the row's
 * panel depth on its parent's and picks and tints the local or remote bubble. Name clicks go
 * through a ChatPlayerInfo child when one exists; otherwise the labels are written directly and
 * the name gets no click.
 */
namespace Chat
{
	using System;
	using EB.Sparx;
	using UnityEngine;

	public class ChatItem : MonoBehaviour, ControllerInputHandler
	{
		/// <summary>
		/// Per-row payload: the message, whether it belongs to a private conversation, and whether
		/// it has been read; read drives the new-message indicator and the tint of remote private
		/// messages.
		/// </summary>
		public class ItemData
		{
			public EB.Sparx.ChatItem data = null;
			public bool isPrivate = false;
			public bool read = true;
		}

		/// <summary>
		/// Raised with the row's data and this row when the input handler collider is clicked; it
		/// is only wired for messages whose call-to-action link is not null.
		/// </summary>
		public EB.Action<ItemData, ChatItem> OnClickCallback = null;
		/// <summary>
		/// Raised with the row's data and the ChatPlayerInfo tooltip anchor when the sender's name
		/// is clicked.
		/// </summary>
		public EB.Action<ItemData, Transform> OnOptionsCallback = null;

		GameObject _highlight = null;
		GameObject _selected = null;
		// remote and local containers
		GameObject _chatContainerLocal = null;
		GameObject _chatContainerRemote = null;
		UISprite _localBG = null;
		UISprite _localTail = null;
		UISprite _remoteBG = null;
		UISprite _remoteTail = null;
		UILabel _label = null;
		ItemData _itemData = null;

		private GameObject _dotDivider = null;
		bool _isEnabled = true;
		/// <summary>
		/// The panel depth the row had before its first SetData; null until then.
		/// </summary>
		int? _basePanelDepth = null;

		/// <summary>
		/// Child lookups happen once here, so SetData depends on Awake having run; a missing child
		/// leaves its field null, and SetData then skips the matching step.
		/// </summary>
		void Awake()
		{
			_highlight = EB.Util.GetObjectExactMatch(gameObject, "Highlight");
			_selected = EB.Util.GetObjectExactMatch(gameObject, "Selected");

			_chatContainerLocal = EB.Util.GetObjectExactMatch(gameObject, "localContainer");
			if(_chatContainerLocal != null)
			{
				_localBG = EB.Util.FindComponent<UISprite>(_chatContainerLocal, "chatBgLocal");
				_localTail = EB.Util.FindComponent<UISprite>(_chatContainerLocal, "pointerLocal");
			}
			_chatContainerRemote = EB.Util.GetObjectExactMatch(gameObject, "remoteContainer");
			if(_chatContainerRemote != null)
			{
				_remoteBG = EB.Util.FindComponent<UISprite>(_chatContainerRemote, "chatBgRemote");
				_remoteTail = EB.Util.FindComponent<UISprite>(_chatContainerRemote, "pointerRemote");
			}
			
			_dotDivider = EB.Util.GetObjectExactMatch(gameObject, "dot_divider");
			_label = EB.Util.FindComponent<UILabel>(gameObject, "text");
		}

		public virtual void SetData(ItemData itemData)
		{
			_itemData = itemData;
			if(itemData.data != null)
			{
				// get the tag and title from message attributes
				string tag = string.Empty;
				string auth = string.Empty;
				if(_itemData.data.attributes != null)
				{
					tag = EB.Dot.String("atag", _itemData.data.attributes, string.Empty);
					auth = EB.Dot.String("aut", _itemData.data.attributes, string.Empty);
				}

				// get player info component
				ChatPlayerInfo playerInfo = EB.Util.FindComponent<ChatPlayerInfo>(gameObject);
				if(playerInfo != null)
				{
					EB.Action onClick = EB.SafeAction.Wrap(this, () =>
					{
						if(OnOptionsCallback != null)
						{
							OnOptionsCallback(_itemData, playerInfo.TooltipLocation);
						}
					});
					// The fourth argument makes the player info ignore name clicks when the
					// sender's naid is not valid.
					playerInfo.SetData(itemData.data.name, tag, auth, !itemData.data.naid.IsValid, onClick);
				}
				else
				{
					// if we can't find it set data the old way
					EB.UIUtils.SetLabelContents(gameObject, "name", itemData.data.name, true);
					EB.UIUtils.SetLabelContents(gameObject, "tag", tag, true);
					GameObject dotDivider = EB.Util.GetObjectExactMatch(gameObject, "dot_divider");
					if(dotDivider != null)
					{
						NGUITools.SetActive(dotDivider, !string.IsNullOrEmpty(tag));
					}

					GameObject playerTitle = EB.Util.GetObjectExactMatch(gameObject, "Title");
					if(playerTitle != null)
					{
						NGUITools.SetActive(playerTitle, false);
					}
				}
				
				GameObject textObj = EB.Util.GetObjectExactMatch(gameObject, "text");
				if(textObj != null)
				{
					UILabel label = EB.Util.FindComponent<UILabel>(textObj);
					if(label != null)
					{
						label.text = itemData.data.filtered;
					}
				}
				
				// Age is EB.Time.Now minus the message stamp: for stamp 1000, Now 1030 gives 30
				// and shows the "now" key, while Now 1200 gives 200 and goes to
				// FastUtils.FormatDuration.
				int ts = itemData.data.ts;
				int duration = EB.Time.Now - ts;
				
				if(duration < 60)
				{
					EB.UIUtils.SetLabelContents(gameObject, "ts", "ID_UI_DURATION_NOW", true);
				}
				else
				{
					EB.UIUtils.SetLabelContents(gameObject, "ts", FastUtils.FormatDuration(duration, false, true), true);
				}
			}
			
			if(itemData.data.callToActionUrl != null)
			{
				GameObject inputHandlerObj = EB.Util.GetObjectExactMatch(gameObject, "InputHandler");
				BoxCollider box = EB.Util.FindComponent<BoxCollider>(inputHandlerObj);
				GameObject boxObj = box.gameObject;
				UIEventListener.Get(boxObj).onClick = (o) =>
				{
					if(OnClickCallback != null) 
					{
						OnClickCallback(this._itemData, this);
					}

				};
			}
			
			// The parent panel is searched starting from transform.parent, so the row must sit
			// under a parent when SetData runs.
			UIPanel thisPanel = EB.Util.FindComponent<UIPanel>(gameObject);
			UIPanel parentPanel = EB.Util.FindComponentUpwards<UIPanel>(transform.parent.gameObject);
			if(thisPanel != null && parentPanel != null)
			{
				// The row's own depth is kept from the first call, so repeated calls do not stack.
				// For example, parent 10 and row 2 give 12 after any number of calls.
				if(_basePanelDepth == null)
				{
					_basePanelDepth = thisPanel.depth;
				}
				thisPanel.depth = _basePanelDepth.Value + parentPanel.depth;
			}
			
			// if we have a logged in user, then we display it
			if(EB.Sparx.Hub.Instance.LoginManager.LocalUser != null)
			{
				// Remote means the sender id differs from the local user's id; only one of the two
				// containers is shown, and the unread indicator lives only in the remote one.
				bool isRemote = _itemData.data.uid != EB.Sparx.Hub.Instance.LoginManager.LocalUser.Id;
				if(_chatContainerLocal != null)
				{
					NGUITools.SetActive(_chatContainerLocal, !isRemote);
				}
				if(_chatContainerRemote != null)
				{
					NGUITools.SetActive(_chatContainerRemote, isRemote);

					GameObject indicator = EB.Util.GetObjectExactMatch(_chatContainerRemote, "newMessageIndicator");
					if(indicator != null)
					{
						NGUITools.SetActive(indicator, !_itemData.read);
					}
				}

				
				// Colors are only set for private messages; public rows keep whatever colors the
				// prefab or an earlier SetData call left.
				if(itemData.isPrivate)
				{
					if(isRemote)
					{
						if(_remoteBG != null)
						{
							// Remote private bubbles, tails and text switch between the read and
							// unread tuning colors, while local ones always use the single local
							// palette.
							_remoteBG.color = itemData.read ? UITuning.Instance.MessageRemoteReadBGColor : UITuning.Instance.MessageRemoteUnreadBGColor;
						}
						if(_label != null)
						{
							_label.color = itemData.read ? UITuning.Instance.MessageRemoteReadFontColor : UITuning.Instance.MessageRemoteUnreadFontColor;
						}
						if(_remoteTail != null)
						{
							_remoteTail.color = itemData.read ? UITuning.Instance.MessageRemoteReadBGColor : UITuning.Instance.MessageRemoteUnreadBGColor;
						}
					}
					else
					{
						if(_localBG != null)
						{
							_localBG.color = UITuning.Instance.MessageLocalBGColor;
						}
						if(_label != null)
						{
							_label.color = UITuning.Instance.MessageLocalFontColor;
						}
						if(_localTail != null)
						{
							_localTail.color = UITuning.Instance.MessageLocalBGColor;
						}
					}
				}
			}
		}

		public void SetFocus(bool isFocused)
		{
			if(_highlight != null) _highlight.SetActive(isFocused);
		}
		
		public void SetSelected(bool isSelected)
		{
			if(_selected != null) _selected.SetActive(isSelected);
		}

		GameObject ControllerInputHandler.gameObject { get { return gameObject; } }

		/// <summary>
		/// Reports the Option input as handled and every other input as not handled; nothing else
		/// happens here.
		/// </summary>
		public bool HandleInput(FocusManager.UIInput input)
		{
			if(input == FocusManager.UIInput.Option)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns the flag stored by SetEnabled.
		/// </summary>
		public bool IsEnabled()
		{
			return _isEnabled;
		}

		public void SetEnabled(bool isEnabled)
		{
			_isEnabled = isEnabled;
		}
	}
}
