/*
 * Shows a tooltip of actions for one chat player: mute, crew invite, view profile, remove or add
 * friend, and private message. Each static Open overload packs what its caller knows into an
 * InitInfo and asks WindowManager to open the "ChatActionsPanel_ToolTip" window on the tooltip
 * layer. SetupWindow then reads that InitInfo back from the window's init data, places the window
 * on the parent transform and decides which buttons show and what they do. Most actions close the
 * window when they finish. While the window is open it holds the shared back-button hook, and
 * TeardownWindow releases it.
 */
namespace Chat
{
	using UnityEngine;
	using System;
	using EB.Sparx;
	using EB;

	public class ChatPlayerActions : Window
	{
		/// <summary>
		/// Everything SetupWindow needs; a field an overload does not set stays null or false,
		/// which turns off mute or delete and leaves no name or attributes to pass on.
		/// </summary>
		public class InitInfo
		{
			public Id _playerId;
			public string _playerName;
			public object _attributes;
			public Transform _parent;
			public Chat_Popup _chat;
			public EB.Action<Profile.ChatPlayer> _muteCallback;
			public EB.Action _deleteCallback;
			public bool _canDelete;
			public bool _canMute;
		}

		private InitInfo _initInfo;
		private GameObject _tip;
		private bool _inviting = false;

		/// <summary>
		/// Built from a chat message: carries the name and attributes used for mute and private
		/// messages, and is the only overload that can enable mute.
		/// </summary>
		public static WindowManager.WindowInfo Open(EB.Sparx.ChatItem playerChatItem, Transform parent, bool canDelete, bool canMute, Chat_Popup chat, EB.Action<Profile.ChatPlayer> muteCb)
		{
			InitInfo d = new InitInfo();
			d._playerId = playerChatItem.uid;
			d._playerName = playerChatItem.name;
			d._attributes = playerChatItem.attributes;
			d._parent = parent;
			d._chat = chat;
			d._muteCallback = muteCb;
			d._canMute = canMute;
			d._canDelete = canDelete;

			WindowManager.WindowInitInfo initWinData = new WindowManager.WindowInitInfo();
			initWinData.sourceName = "ChatPlayerActions.Open";
			initWinData.data = d;
			WindowManager.WindowInfo winInfo = WindowManager.Instance.Open(FastWindowLayer.Tooltip, "ChatActionsPanel_ToolTip", initWinData);
			return winInfo;
		}

		/// <summary>
		/// Only the id is known here, so mute and delete are off and the name and attributes stay
		/// null.
		/// </summary>
		public static WindowManager.WindowInfo Open(Id playerId, Transform parent, Chat_Popup chat)
		{
			InitInfo d = new InitInfo();
			d._playerId = playerId;
			d._parent = parent;
			d._chat = chat;
			d._canMute = false;
			d._canDelete = false;
			
			WindowManager.WindowInitInfo initWinData = new WindowManager.WindowInitInfo();
			initWinData.sourceName = "ChatPlayerActions.Open";
			initWinData.data = d;
			WindowManager.WindowInfo winInfo = WindowManager.Instance.Open(FastWindowLayer.Tooltip, "ChatActionsPanel_ToolTip", initWinData);

			return winInfo;
		}
		
		/// <summary>
		/// Built from a profile: can enable deletion and passes a callback that runs after a friend
		/// is removed; no attributes are carried.
		/// </summary>
		public static WindowManager.WindowInfo Open(EB.Sparx.UserProfile profile, Transform parent, bool canDelete, Chat_Popup chat, EB.Action deleteCb)
		{
			InitInfo d = new InitInfo();
			d._playerId = profile.uid;
			d._playerName = profile.name;
			d._parent = parent;
			d._chat = chat;
			d._canMute = false;
			d._canDelete = canDelete;
			d._deleteCallback = deleteCb;
			
			WindowManager.WindowInitInfo initWinData = new WindowManager.WindowInitInfo();
			initWinData.sourceName = "ChatPlayerActions.Open";
			initWinData.data = d;
			WindowManager.WindowInfo winInfo = WindowManager.Instance.Open(FastWindowLayer.Tooltip, "ChatActionsPanel_ToolTip", initWinData);
			
			return winInfo;
		}
		
		protected override void SetupWindow()
		{
			InitInfo d = windowInfo.initData.data as InitInfo;
			_initInfo = d;
			
			// Requires _parent to have been set by an Open overload; the tooltip is placed at its
			// world position.
			transform.position = _initInfo._parent.position;

			_inviting = false;

			NGUITools.SetActive(gameObject, true);
			
			// A click on the window's own collider closes it.
			UIEventListener.Get(gameObject).onClick = (go) =>
			{
				CloseWindow();
			};
			
			GameObject muteBtn = EB.Util.GetObjectExactMatch(gameObject, "MuteBtn");
			
			SharedComponentButtonInputHandler button = EB.Util.FindComponent<SharedComponentButtonInputHandler>(muteBtn);
			if(button != null)
			{
				// When no mute callback was given, clicking mute does nothing and the window stays
				// open.
				button.eventListener.onClick = (go) =>
				{
					if(_initInfo._muteCallback != null)
					{
						Profile.ChatPlayer muteTarget = new Profile.ChatPlayer(_initInfo._playerId, _initInfo._playerName, _initInfo._attributes);
						_initInfo._muteCallback(muteTarget);
						CloseWindow();
					}
				};
			}
			// show the mute button if we are allowed to mute
			NGUITools.SetActive(muteBtn, _initInfo._canMute);
			
			GameObject inviteBtn = EB.Util.GetObjectExactMatch(gameObject, "InviteBtn");
			button = EB.Util.FindComponent<SharedComponentButtonInputHandler>(inviteBtn);
			
			// If crew invites are not allowed for this player, the button is hidden and gets no
			// handler.
			if(FastUtils.CanInviteToCrew(_initInfo._playerId))
			{
				if(button != null)
				{
					button.eventListener.onClick = (obj) =>
					{
						FastUtils.InviteToCrew(this, _initInfo._playerId, EB.SafeAction.Wrap(this, () =>
						{
							CloseWindow();
						}));
					};
				}
			}
			else
			{
				NGUITools.SetActive(inviteBtn, false);
			}
			
			GameObject viewProfileBtn = EB.Util.GetObjectExactMatch(gameObject, "ViewProfileBtn");
			
			button = EB.Util.FindComponent<SharedComponentButtonInputHandler>(viewProfileBtn);

			if(button != null)
			{
				button.eventListener.onClick += (go) =>
				{
					// With profiles enabled, a full-screen blocker is shown first; inside its
					// callback the profile popup opens, the blocker is hidden once that popup
					// closes, and this tooltip closes.
					if(DebugSettings.EnableProfile)
					{
						FullScreenBlocker.Show(EB.SafeAction.Wrap(this, () => {
							WindowManager.WindowInfo window = UserProfile_Popup.Open(this._initInfo._playerId);
							window.AddListenerOnce(WindowManager.WindowInfo.Event.CLOSED, EB.SparxAction.Wrap<WindowManager.WindowInfo>((obj) => {
								FullScreenBlocker.Hide(null);
							}));
							CloseWindow();
						}));
					}
					else
					{
						Generic_Popup.Open("ID_UI_COMING_SOON_TITLE", "ID_UI_COMING_SOON_PROFILE", false,
						                   new string[] { "ID_UI_COMMON_OK" },
						                   null);
						CloseWindow();
					}
				};
			}

			GameObject deleteBtn = EB.Util.GetObjectExactMatch(gameObject, "DeleteBtn");
			button = EB.Util.FindComponent<SharedComponentButtonInputHandler>(deleteBtn);

			// Visibility depends on both the caller's flag and FastUtils.CanDeleteFriend for this
			// player.
			NGUITools.SetActive(deleteBtn, FastUtils.CanDeleteFriend(_initInfo._playerId, _initInfo._canDelete));
			
			if(button != null)
			{
				button.eventListener.onClick += (obj) =>
				{
					// The delete callback runs only after FastUtils.RemoveFriend calls back, and
					// the window closes after it.
					FastUtils.RemoveFriend(this, _initInfo._playerId, _initInfo._playerName, EB.SafeAction.Wrap(this, () =>
					{
						if(_initInfo._deleteCallback != null)
						{
							_initInfo._deleteCallback();
						}

						CloseWindow();
					}));
				};

			}
			
			_tip = EB.Util.GetObjectExactMatch(gameObject, "TipContainer");
			
			NGUITools.SetActive(_tip, false);
			
			GameObject addFriendBtn = EB.Util.GetObjectExactMatch(gameObject, "AddFriend");
			button = EB.Util.FindComponent<SharedComponentButtonInputHandler>(addFriendBtn);

			NGUITools.SetActive(addFriendBtn, FastUtils.CanAddFriend(_initInfo._playerId));

			if(button != null)
			{
				button.eventListener.onClick += (obj) =>
				{
					FastUtils.AddFriend(this, _initInfo._playerId, EB.SafeAction.Wrap(this, () =>
					{
						CloseWindow();
					}));
				};

			}
			
			GameObject messageBtn = EB.Util.GetObjectExactMatch(gameObject, "MsgBtn");
			button = EB.Util.FindComponent<SharedComponentButtonInputHandler>(messageBtn);
			
			bool isFriend = EB.Sparx.Hub.Instance.ChatManager.IsFriend(_initInfo._playerId);
			// Private messaging needs the player to be a friend and a chat popup to hand the
			// conversation to.
			bool canPM = isFriend && _initInfo._chat != null;
			NGUITools.SetActive(messageBtn, isFriend && _initInfo._chat != null);

			if(canPM && button != null)
			{
				button.eventListener.onClick += (obj) =>
				{
					if(_initInfo._chat != null)
					{
						_initInfo._chat.PrivateMessage(_initInfo._playerId, _initInfo._playerName, _initInfo._attributes);
					}
					else
					{
						EB.Debug.LogError("Cannot find chat object");
					}
					
					CloseWindow();
				};
			}

			// Runs after every button has been shown or hidden so the layout can close the gaps
			// left by hidden ones.
			AlignUIElements align = EB.Util.FindComponent<AlignUIElements>(gameObject);
			if(align)
			{
				align.Reposition();

				EBGWidgetContainer container = EB.Util.FindComponent<EBGWidgetContainer>(align.gameObject);
				if(container != null)
				{
					container.ForceFullUpdate();
				}
			}
			
			// OnBack replaces the shared back-button hook while this window is open, and
			// TeardownWindow sets it back to null.
			WindowManager.Config.AllowBackButtonPress = SafeAction.WrapFunction<bool>(this, OnBack);
		}

		protected override void TeardownWindow()
		{
			base.TeardownWindow();
			WindowManager.Config.AllowBackButtonPress = null;
		}

		/// <summary>
		/// Closes the tooltip, then returns false.
		/// </summary>
		private bool OnBack()
		{
			CloseWindow();
			return false;
		}
	}
}
