/*
 * Runs the top-bar overlay window: SetupWindow finds the back, crew, chat, currency and profile
 * buttons by exact child names, attaches click handlers, and subscribes to window-stack, invite,
 * message and alliance events, most of which TeardownWindow removes again. Each button has an
 * enabled flag that its handler checks and a ToggleEnable method sets, with a disabled button
 * usually dimmed to alpha 0.25. The back button follows the window stack through OnStackChanged,
 * and _topBarOverridden lets an explicit override hold until the stack disables the button. Badge
 * counts are rebuilt in UpdateNotifications whenever a related event fires. Most visual changes
 * end in RefreshAllPanels.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EB;

/// <summary>
/// Implements Topbar_Toggles through the ToggleEnable methods, which other code can call to lock
/// individual buttons.
/// </summary>
public class TopBar_Overlay : Window, Topbar_Toggles {

	private XPWidget _XP;
	
	/// <summary>
	/// BackButton on the top bar.
	/// </summary>
	private UIWidget _backButton;
	/// <summary>
	/// CrewButton on the top bar.
	/// </summary>
	private UIWidget _crewButton;
	/// <summary>
	/// Chat button on the top bar.
	/// </summary>
	private UIWidget _chatButton;
	/// <summary>
	/// Currency button on the top bar.
	/// </summary>
	private UIWidget _currencyButton;
	/// <summary>
	/// Profile button on the top bar.
	/// </summary>
	private UIWidget _profileButton;

	/* Ability to toggle off back button */
	private GameObject _backButtonObject = null;
	/// <summary>
	/// Played forward when the back button is enabled and in reverse when it is disabled; Update
	/// keeps refreshing panels while it runs.
	/// </summary>
	private TweenAlpha _backButtonAlphaTween = null;

	/// <summary>
	/// Filled once in SetupWindow; while null, RefreshAllPanels does nothing.
	/// </summary>
	UIPanel[] _panels = null;

	/* Ability to toggle off the top bar */
	private bool _backButtonEnabled = true;
	private bool _crewButtonEnabled = true;
	private bool _chatButtonEnabled = true;
	private bool _currencyButtonEnabled = true;
	private bool _profileButtonEnabled = true;
	/// <summary>
	/// Set only by a ToggleEnableBackButton call with isOverridden true; while set, non-overriding
	/// calls are ignored, and OnStackChanged clears it when the stack disables the back button.
	/// </summary>
	private bool _topBarOverridden = false;

	/* Crew Icons */
	private GameObject _crewButtonPressed;
	private GameObject _crewButtonUnpressed;
	/// <summary>
	/// Swapped by ToggleEnableCrewButton, so exactly one of these two is active after each toggle.
	/// </summary>
	private GameObject _crewButtonEnabledState;
	private GameObject _crewButtonDisabledState;

	// Notification objects for chat and crew button
	private GameObject _inviteNotification;
	/// <summary>
	/// Badge under the crew button for help requests; _inviteNotification is the badge under the
	/// chat button.
	/// </summary>
	private GameObject _helpNotification;

	/* Active Crew Emblem */
	private GameObject _crewEmblemContainer;
	/// <summary>
	/// Shown instead of the emblem container when there is no current alliance.
	/// </summary>
	private GameObject _crewEmblemDefault;

	private AudioEmitter _currencyButtonEmitter;
	private Topbar_Chat _chat = null;
	private string _chatChannel = null;
	/// <summary>
	/// Kept false during SetupWindow so that every OnStackChanged call made there applies the
	/// back-button state even when the flag already matches.
	/// </summary>
	private bool _initialized = false;
	/// <summary>
	/// Finish callback of the back-button fade, which refreshes panels once more after the tween
	/// stops.
	/// </summary>
	private EventDelegate _alphaTweenComplete;

	protected override void SetupWindow()
	{
		_initialized = false;
		base.SetupWindow();

		{
			// Setup the back button
			_backButtonObject = EB.Util.GetObjectExactMatch(gameObject, "BackButton");
			// The widget, tween and click listener all come from the object that holds the
			// BoxCollider, not from the BackButton root.
			GameObject backButtonCol = EB.Util.FindComponent<BoxCollider>(_backButtonObject).gameObject;
			_backButton = EB.Util.FindComponent<UIWidget>(backButtonCol);
			_backButtonAlphaTween = EB.Util.FindComponent<TweenAlpha>(backButtonCol);
			UIEventListener.Get(backButtonCol).onClick += (go) => { OnBack(); };
			_alphaTweenComplete = new EventDelegate(OnAlphaTweenComplete);
			_backButtonAlphaTween.AddOnFinished(_alphaTweenComplete);
		}

		GameObject xpGO = EB.Util.GetObjectExactMatch(gameObject, "XP");

		_XP = EB.Util.FindComponent<XPWidget>(xpGO);
		_XP.SetData(null);

		WindowManager.Instance.StackChangeNotification += OnStackChanged;
		// Applies the current stack state right away, using the same handler that later stack
		// notifications call.
		OnStackChanged(windowInfo.layer);

		// Panels are cached before the crew, chat and emblem setup below, because those steps call
		// RefreshAllPanels.
		_panels = EB.Util.FindAllComponents<UIPanel>(gameObject);
		RefreshAllPanels();

		// Setup the crew button
		GameObject crewButtonTapBox = EB.Util.GetObjectExactMatch(gameObject, "CrewButtonContainer");
		{
			GameObject crewButtonCol = EB.Util.FindComponent<BoxCollider>(crewButtonTapBox).gameObject;
			
			// Click and press listeners are attached only when the crew UI can open; the crew
			// state objects and emblem are still looked up either way.
			if (FastUtils.CanOpenCrewUi())
			{
				// Only support the new style tooltip
				ToolTip_Widget toolTip = crewButtonCol.GetComponent<ToolTip_Widget>();
				if (null != toolTip)
				{
					toolTip._enabled = false;
				}
				
				UIEventListener.Get(crewButtonCol).onClick += (go) => 
				{ 
					if(_crewButtonEnabled)
					{
						Generic_ToolTip.Hide();
						OnCrew();
						// Play a sound when OnOpenAlliance if not a stack change.
						UIAudioManager.Instance.PlayAudio("ff7_ui_button_next", AudioEmitter.PlayMode.Single);
					}
				};
				// Swaps the pressed and unpressed visuals while a finger is down, unless the
				// button is disabled.
				UIEventListener.Get(crewButtonCol).onPress += (go, pressed) => { OnCrewPressed(pressed); };
			}

			_crewButtonPressed = EB.Util.GetObjectExactMatch(gameObject, "CrewButtonPress");
			_crewButton = EB.Util.FindComponent<UIWidget>(_crewButtonPressed);
			_crewButtonEnabledState = EB.Util.GetObjectExactMatch(crewButtonTapBox, "ColorBG");
			_crewButtonDisabledState = EB.Util.GetObjectExactMatch(crewButtonTapBox, "Disabled");
			_crewEmblemContainer = EB.Util.GetObjectExactMatch(_crewButtonEnabledState, "CrewEmblem");
			_crewEmblemDefault = EB.Util.GetObjectExactMatch(_crewButtonEnabledState, "icon");
			
			SetupCrewEmblem();
		}

		// Setup the help notification
		{
			
			GameObject chatButtonContainer = EB.Util.GetObjectExactMatch(gameObject, "Chat");
			GameObject chatButtonCol = EB.Util.FindComponent<BoxCollider>(chatButtonContainer).gameObject;
			_chatButton = EB.Util.FindComponent<UIWidget>(chatButtonCol);
			_inviteNotification = EB.Util.GetObjectExactMatch(chatButtonContainer, "Notification");
	
			// Both badges are named "Notification", so each is searched inside its own container
			// to get the right one.
			_helpNotification = EB.Util.GetObjectExactMatch(crewButtonTapBox, "Notification");
			// Runs before the invite listeners are subscribed, so the badges start with correct
			// counts.
			UpdateNotifications();

			// Setup invite listeners
			EB.Sparx.Hub.Instance.InvitesManager.OnInviteAccepted += UpdateInvite;
			EB.Sparx.Hub.Instance.InvitesManager.OnInviteRejected += UpdateInvite;
			EB.Sparx.Hub.Instance.InvitesManager.OnInviteRemoved += UpdateInvite;
			EB.Sparx.Hub.Instance.InvitesManager.OnInviteUpdated += UpdateInvite;
			EB.Sparx.Hub.Instance.InvitesManager.OnInviteAdded += UpdateInvite;

			// Needs both the enabled flag and DebugSettings.EnableChat; OnChat checks both again.
			UIEventListener.Get(chatButtonCol).onClick += (go) => { if (_chatButtonEnabled && DebugSettings.EnableChat) { OnChat(); } };
		}

		// If there is a Profile pic, setup the Profile button
		GameObject profilePic = EB.Util.GetObjectExactMatch(gameObject, "ProfilePic");

		// The profile button is optional; when there is no ProfilePic, _profileButton stays
		// unassigned.
		if(profilePic != null)
		{
			GameObject profileButtonCol = EB.Util.FindComponent<BoxCollider>(profilePic).gameObject;
			if(profileButtonCol != null)
			{
				_profileButton = EB.Util.FindComponent<UIWidget>(profileButtonCol);
				UIEventListener.Get(profileButtonCol).onClick += (go) => 
				{ 
					if(_profileButtonEnabled)
					{
						if (DebugSettings.EnableProfile)
						{	
							UIAudioManager.Instance.PlayAudio("ff7_ui_button_next", AudioEmitter.PlayMode.Single);
							
							FullScreenBlocker.SetColor(Color.black);
							// The game camera is turned off and the profile popup opened only from
							// the blocker's callback, so the switch happens behind the black
							// screen.
							FullScreenBlocker.Show(0.1f, SafeAction.Wrap(this, () => 
							{ 
								FastUtils.ActivateGameCamera(false);
								UserProfile_Popup.Open(null);
							}));
						}
					}
				};
			}
		}

		GameObject currencyButtonContainer = EB.Util.GetObjectExactMatch(gameObject, "PurchaseCurrencyButton");
		GameObject currencyButtonCol = EB.Util.FindComponent<BoxCollider>(currencyButtonContainer).gameObject;
		_currencyButton = EB.Util.FindComponent<UIWidget>(currencyButtonCol);
		_currencyButtonEmitter = EB.Util.FindComponent<AudioEmitter>(currencyButtonCol);
		UIEventListener.Get(currencyButtonCol).onClick += (go) => 
		{
			if(_currencyButtonEnabled)
			{
				FullScreenBlocker.SetColor(Color.black);
				FullScreenBlocker.Show(0.1f, SafeAction.Wrap(this, () => 
				{
					// The alliance screen is closed first so it does not stay on the screen layer
					// under the currency store popup.
					if (WindowManager.Instance.IsInStack(FastWindowLayer.Screen, "Alliance_Screen"))
					{
						WindowManager.Instance.Close(FastWindowLayer.Screen, "Alliance_Screen");
					}
					WindowManager.Instance.Open(FastWindowLayer.Popup, "CurrencyStore_Screen");
				}));
			}
		};

		// Setup the beta server label.  The beta server label object is shared over all popups
		// so we need to disable it first
		UILabel betaServerTagLabel = EB.Util.FindComponent<UILabel>(EB.Util.GetObjectExactMatch(gameObject, "Label_BetaServer"));
		if (null != betaServerTagLabel)
		{
			// Hidden first because the label object is shared; it is shown again only when the
			// server tag is non-empty and Tuning allows the label. For example, an empty ServerTag
			// leaves it hidden with empty text.
			betaServerTagLabel.isRendering = false;
			
			string serverTag = EB.Sparx.Hub.Instance.LoginManager.ServerTag;
			bool showServerTag = 
				false == String.IsNullOrEmpty(serverTag) 
				&& ((null != Tuning.Instance) && Tuning.Instance.DisplayBetaServerLabel);
			betaServerTagLabel.isRendering = showServerTag;
			betaServerTagLabel.text = (showServerTag) ? serverTag : String.Empty;
		}


		{
			// Cache off the Chat button
			_chat = EB.Util.FindComponent<Topbar_Chat>(gameObject);

			if(_chat != null)
			{
				// New private messages update the badges.
				_chat.OnNewPM += UpdateNotifications;
			}
		}

		// Check stack to see if we should be showing everything
		OnStackChanged(FastWindowLayer.Overlay);

		//Subscribe to messages
		if((EB.Sparx.Hub.Instance.MessageManager != null))
		{
			EB.Sparx.Hub.Instance.MessageManager.DataChanged += UpdateNotifications;
		}
		
		EB.Sparx.Hub.Instance.AlliancesManager.OnLocalUserJoined += OnLocalUserAllianceChanged;
		EB.Sparx.Hub.Instance.AlliancesManager.OnLocalUserLeft += OnLocalUserAllianceChanged;
		EB.Sparx.Hub.Instance.AlliancesManager.OnLocalUserKicked += OnLocalUserAllianceChanged;
		EB.Sparx.Hub.Instance.AlliancesManager.OnLocalUserAllianceUpdated += OnLocalUserAllianceChanged;

		// From here on, OnStackChanged toggles the back button only when the computed state
		// differs from the current one.
		_initialized = true;	
	}

	public void OnStackChanged(WindowManager.WindowLayer layer)
	{
		// suppress OnBack() from altering the stack while we're peeking
		var orig = WindowManager.Config.AllowBackButtonPress;
		WindowManager.Config.AllowBackButtonPress = null;
		// The layer argument is not used; the result comes only from the window manager's
		// CanPressBackButton.
		bool enable = windowManager.CanPressBackButton();
		WindowManager.Config.AllowBackButtonPress = orig;

		// Toggle on/off back button
		if (_backButtonEnabled != enable || !_initialized)
		{
			ToggleEnableBackButton(enable, enable == false || !_initialized ); 
			if (!enable)
			{
				_topBarOverridden = false;
			}
		}
	}

	#region Button Handling
	/// <summary>
	/// Public so it can be called from elsewhere; the flag guard keeps a disabled back button from
	/// playing a sound or popping the stack.
	/// </summary>
	public void OnBack()
	{
		if(!_backButtonEnabled)
			return;

		UIAudioManager.Instance.PlayAudio ("ff7_ui_button_back", AudioEmitter.PlayMode.Single);
		WindowManager.Instance.HandleBackButton ();
	}

	private void OnCrew()
	{
		if(!_crewButtonEnabled)
			return;

		// Remove the screen and its parent if viewing the crew screen
		FullScreenBlocker.SetColor(Color.black);
		// Acts as a toggle: the alliance screen is closed if it is in the screen stack and opened
		// otherwise, once the black blocker is shown.
		FullScreenBlocker.Show(0.1f, SafeAction.Wrap(this, () =>
		{
			if (WindowManager.Instance.IsInStack(FastWindowLayer.Screen, "Alliance_Screen"))
			{
				WindowManager.Instance.Close(FastWindowLayer.Screen, "Alliance_Screen");
			}
			else
			{
				WindowManager.Instance.Open(FastWindowLayer.Screen, "Alliance_Screen");
			}
		}));
	}

	private void OnCrewPressed(bool pressed)
	{
		if(!_crewButtonEnabled)
			return;

		// _crewButtonPressed is also the object _crewButton was taken from in SetupWindow.
		NGUITools.SetActive(_crewButtonPressed, pressed);
		NGUITools.SetActive(_crewButtonUnpressed, !pressed);
		RefreshAllPanels();
	}
	
	private void OnChat()
	{
		if (DebugSettings.EnableChat)
		{
			if(!_chatButtonEnabled)
				return;

			// check if alliace popup is open, if so, close it first, then don't immediately
			// open chat (doesn't work due to window states), use the window opened callback
			// to wait and then open the chat
			if (WindowManager.Instance.IsInStack(FastWindowLayer.Screen, "Alliance_Screen"))
			{
				var screenStack = WindowManager.Instance.GetStack(FastWindowLayer.Screen);

				// Walks the screen stack from the top down, skipping windows whose names contain
				// "Alliance", and puts a one-shot OPENED listener on the first other window.
				// Example: [Garage, Alliance_Screen, Alliance_Members] skips indexes 2 and 1 and
				// listens on Garage. If every entry is an Alliance window, no listener is added
				// and chat does not open.
				for (int i = screenStack.Count - 1; i >= 0; i--)
				{
					WindowManager.WindowInfo windowInfo = screenStack[i];
					if (windowInfo != null && windowInfo.name.Contains("Alliance"))
					{
						continue;
					}

					windowInfo.AddListenerOnce(WindowManager.WindowInfo.Event.OPENED, SafeAction.Wrap<WindowManager.WindowInfo>(this, OpenChat));
					break;
				}

				WindowManager.Instance.Close(FastWindowLayer.Screen, "Alliance_Screen");
				UIAudioManager.Instance.PlayAudio("ff7_ui_button_back", AudioEmitter.PlayMode.Single);
			}
			else
			{
				UIAudioManager.Instance.PlayAudio("ff7_ui_button_next", AudioEmitter.PlayMode.Single);
				OpenChat(null);
			}
		}
	}

	private void OpenChat(WindowManager.WindowInfo winInfo)
	{
		FullScreenBlocker.SetColor(Color.black);
		FullScreenBlocker.Show(0.1f, SafeAction.Wrap(this, () =>
		{
			FastUtils.ActivateGameCamera(false);

			Chat.Chat_Popup.InitInfo initInfo = new Chat.Chat_Popup.InitInfo();
			// Reads the room from the cached Topbar_Chat component.
			initInfo.chatRoom = _chat.ChatRoomName;

			WindowManager.WindowInitInfo windowInitInfo = new WindowManager.WindowInitInfo();
			// Records this overlay as the caller in the window init info.
			windowInitInfo.sourceName = "TopBar_Overlay.OnChat";
			windowInitInfo.data = initInfo;

			// The badges are recomputed once the chat popup has opened, since reading messages can
			// change the counts.
			WindowManager.Instance.Open(FastWindowLayer.Popup, "Chat_Popup", windowInitInfo, SafeAction.Wrap<WindowManager.WindowInfo>(this, (obj) => { UpdateNotifications(); }));
		}));
	}
	#endregion

	#region Toggle Handling
	public void ToggleEnableBackButton(bool enable, bool isOverridden = false)
	{
		// Same as isOverridden or no active override: an override call always applies and replaces
		// the flag, and a plain call applies only when no override is held.
		if(isOverridden || (!isOverridden && !_topBarOverridden))
		{
			_topBarOverridden = isOverridden;
			_backButtonEnabled = enable;
			// The alpha is set at once and the tween is then played; because Update refreshes
			// panels while the tween is enabled, the fade is redrawn each frame.
			_backButton.alpha = enable ? 1.0f : 0.25f;
			if(enable && _backButtonAlphaTween != null)
			{
				_backButtonAlphaTween.PlayForward();
			}
			else if(_backButtonAlphaTween != null)
			{
				_backButtonAlphaTween.PlayReverse();
			}
			RefreshAllPanels();
		}
	}

	// Toggle the appearance of the button based on the state
	public void ToggleEnableCrewButton(bool enable, bool isOverridden = false)
	{
		// isOverridden is ignored here and in the chat, currency and profile toggles; the latest
		// call always wins.
		_crewButtonEnabled = enable;
		NGUITools.SetActive(_crewButtonEnabledState, enable);
		NGUITools.SetActive(_crewButtonDisabledState, !enable);
		RefreshAllPanels();
	}

	public void ToggleEnableChatButton(bool enable, bool isOverridden = false)
	{
		_chatButtonEnabled = enable;
		_chatButton.alpha = enable ? 1.0f : 0.25f;
	}

	public void ToggleEnableCurrencyButton(bool enable, bool isOverridden = false)
	{
		_currencyButtonEnabled = enable;
		_currencyButton.alpha = enable ? 1.0f : 0.25f;

		// When the button is disabled, the emitter ignores click messages, so it stays silent.
		if(_currencyButtonEmitter != null)
			_currencyButtonEmitter.IgnoreOnClickMessages = !enable;

		// The CrossV widget is looked up on every call and dimmed along with the currency button
		// when present.
		GameObject plusV = EB.Util.GetObjectExactMatch(gameObject, "CrossV");
		if(plusV != null)
		{
			UIWidget _plusWidget = plusV.GetComponent<UIWidget>();
			if(_plusWidget != null)
				_plusWidget.alpha = enable ? 1.0f : 0.25f;
		}
	}

	public void ToggleEnableProfileButton(bool enable, bool isOverridden = false)
	{
		_profileButtonEnabled = enable;
		_profileButton.alpha = enable ? 1.0f : 0.25f;
	}

	public void ToggleEnableSaleButton(bool enable, bool isOverridden = false)
	{
	}
	#endregion

	#region Base class overrides
	public bool IsOpen()
	{
		// True only in State.Open, not while the window is opening or closing.
		return state == State.Open;
	}

	protected override void TeardownWindow()
	{
		// Removes the stack, message, invite and alliance subscriptions made in SetupWindow before
		// the base teardown runs.
		WindowManager.Instance.StackChangeNotification -= OnStackChanged;

		if((EB.Sparx.Hub.Instance.MessageManager != null))
		{
			EB.Sparx.Hub.Instance.MessageManager.DataChanged -= UpdateNotifications;
		}
		
		EB.Sparx.Hub.Instance.InvitesManager.OnInviteAccepted -= UpdateInvite;
		EB.Sparx.Hub.Instance.InvitesManager.OnInviteRejected -= UpdateInvite;
		EB.Sparx.Hub.Instance.InvitesManager.OnInviteRemoved -= UpdateInvite;
		EB.Sparx.Hub.Instance.InvitesManager.OnInviteUpdated -= UpdateInvite;
		EB.Sparx.Hub.Instance.InvitesManager.OnInviteAdded -= UpdateInvite;

		EB.Sparx.Hub.Instance.AlliancesManager.OnLocalUserJoined -= OnLocalUserAllianceChanged;
		EB.Sparx.Hub.Instance.AlliancesManager.OnLocalUserLeft -= OnLocalUserAllianceChanged;
		EB.Sparx.Hub.Instance.AlliancesManager.OnLocalUserKicked -= OnLocalUserAllianceChanged;
		EB.Sparx.Hub.Instance.AlliancesManager.OnLocalUserAllianceUpdated -= OnLocalUserAllianceChanged;

		base.TeardownWindow();
	}

	private void RefreshAllPanels()
	{
		if (_panels != null)
		{
			foreach (var panel in _panels)
			{
				// Asks each cached panel for a single-frame update, so widgets changed outside the
				// panel's normal update get redrawn.
				panel.singleFrameUpdate = true;
			}
		}
	}

	private void Update()
	{
		// If container is open
		if (state != Window.State.Open)
		{
			return;
		}

		// Nothing is refreshed until a Profile instance exists.
		Profile profile = Profile.Instance; if (profile == null) return;

		// While the back-button tween component is enabled, every frame triggers a panel refresh
		// so the fade is visible.
		if(_backButtonAlphaTween.enabled)
			RefreshAllPanels();

	}

	public override void HandleBroadcastEvent(string eventName, object parameter)
	{
		// Events not listed here fall through to default; every event is forwarded to the base
		// class afterward.
		switch (eventName)
		{
			case "EnableChat":
				if(_chat != null)
				{
					_chat.RefreshChatStatus();
					RefreshAllPanels();
				}
				break;
			case "UpdateNotification":
				UpdateNotifications();
				break;
			case "ChatChannel":
				if(parameter != null && _chat != null)
				{
					// A parameter that is not a string reaches SetChannel as null through the as
					// cast.
					_chat.SetChannel(parameter as string);
				}
				break;
			case "OnLeaveCrew":
				if(_chat != null)
					_chat.SetChannel(EB.Sparx.Hub.Instance.ChatManager.DefaultRoomName);
				break;
			case "OnAllianceStatusChanged":
			// Both events rebuild the emblem from the current alliance data.
			case "UpdateCrewEmblem":
				SetupCrewEmblem();
				break;
			default:
				break;
		}

		base.HandleBroadcastEvent(eventName, parameter);
	}
	#endregion

	#region Private
	private void UpdateInvite(EB.Sparx.Invite invite)
	{
		// The invite argument is ignored; any change causes a full recount.
		UpdateNotifications();
	}

	private void UpdateNotifications()
	{
		// Set up the invite notification
		int numInvites = 0;
		int numHelpNotifications = 0;
		int friendRequests = 0;

		// A null MessageManager counts as no unread messages.
		int numMsgs = (EB.Sparx.Hub.Instance.MessageManager != null) ? EB.Sparx.Hub.Instance.MessageManager.NumUnread : 0;
		
		// Invites, help requests and friend requests are counted only when chat is enabled and not
		// limited to public chat; otherwise the chat badge shows only unread messages and the help
		// badge shows zero.
		if(!Tuning.Instance.DisableAllChat && !Tuning.Instance.PublicChatOnly && EB.Sparx.Hub.Instance.ChatManager != null && EB.Sparx.Hub.Instance.ChatManager.Enabled)
		{
			EB.Sparx.InvitesManager invitesManager = EB.Sparx.Hub.Instance.InvitesManager;
			foreach (EB.Sparx.Invite invite in invitesManager.invites)
			{
				// The invites list counts alliance_join and friend_join, while the requests list
				// below counts only alliance_join; help entries from both lists go to the crew
				// badge. Example: invites [alliance_join, help] plus requests [friend_join, help]
				// give numInvites 1 and help 2.
				if(invite.category == "alliance_join" || invite.category == "friend_join")
				{
					numInvites += 1;
				}
				else if(invite.category == "help")
				{
					numHelpNotifications += 1;
				}
			}
			foreach (EB.Sparx.Invite invite in invitesManager.requests)
			{
				if(invite.category == "alliance_join")
				{
					numInvites += 1;
				}
				else if(invite.category == "help")
				{
					numHelpNotifications += 1;
				}
			}

			if(PrivateMessageManager.Instance != null)
				friendRequests = PrivateMessageManager.Instance.GetMessagesFromUnreadFriends().Count;
		}

		// Need to show join alliance rewards if the player navigates away from seeing them.
		if (EB.Sparx.Hub.Instance.MessageManager != null)
		{
			List<EB.Sparx.MessengerMessage> msgs = EB.Sparx.Hub.Instance.MessageManager.Messages;
			for (int i = 0; i < msgs.Count; i++)
			{
				EB.Sparx.MessengerMessage msg = msgs[i];
				// Only the first unread, valid AllianceJoinRewardMessage is handled; it is marked
				// read, and only on a read without an error is its popup, named Prefab plus
				// "Popup", opened on the OverPopup layer.
				if (msg != null && msg.Read == false && msg.IsValid && msg is AllianceJoinRewardMessage)
				{
					EB.Sparx.Hub.Instance.MessageManager.Read(msg, SafeAction.Wrap<string>(this, (string err) =>
						{
							if (string.IsNullOrEmpty(err))
							{
								WindowManager.WindowInitInfo initInfo = new WindowManager.WindowInitInfo();
								initInfo.data = msg;
								WindowManager.Instance.Open(FastWindowLayer.OverPopup, msg.Prefab + "Popup", initInfo); 
							}
						}));
					// Stops after one message, so each call opens at most one reward popup.
					break;
				}
			}
		}

		// Include messages as invites.
		int _numInvites = numMsgs + numInvites + friendRequests;
		
		EB.UIUtils.SetLabelContents(_inviteNotification, "Label", _numInvites);
		NGUITools.SetActive(_inviteNotification, _numInvites > 0);
		
		EB.UIUtils.SetLabelContents(_helpNotification, "Label", numHelpNotifications);
		NGUITools.SetActive(_helpNotification, numHelpNotifications > 0);
		
		RefreshAllPanels();
	}

	private void OnAlphaTweenComplete()
	{
		RefreshAllPanels();
	}
	
	private void OnLocalUserAllianceChanged(EB.Sparx.Alliance alliance)
	{
		SetupCrewEmblem();
	}

	private void SetupCrewEmblem()
	{
		// The emblem is shown only when the alliance DB has a current alliance and the container
		// holds an AllianceEmblem; in every other case the default icon is shown.
		if ((EB.Sparx.Hub.Instance.AlliancesManager.DB != null) &&
			(EB.Sparx.Hub.Instance.AlliancesManager.DB.currentAlliance != null))
		{
			AllianceEmblem emblem = EB.Util.FindComponent<AllianceEmblem>(_crewEmblemContainer);
			if (emblem != null)
			{
				AllianceEmblemHelper.Recipe recipe = new AllianceEmblemHelper.Recipe(EB.Sparx.Hub.Instance.AlliancesManager.DB.currentAlliance.data);
				// The completion callback waits one more frame before refreshing panels, in
				// addition to the immediate refresh below, so the finished emblem is redrawn.
				emblem.Initialize(recipe, -1, SafeAction.Wrap(this, () =>
				{
					EB.Coroutines.NextFrame (SafeAction.Wrap (this, () =>{
						RefreshAllPanels();
					}));
				}));
				NGUITools.SetActive(_crewEmblemDefault, false);
				NGUITools.SetActive(_crewEmblemContainer, true);
				RefreshAllPanels();
				return;
			}
		}

		NGUITools.SetActive(_crewEmblemDefault, true);
		NGUITools.SetActive(_crewEmblemContainer, false);
		RefreshAllPanels();
	}
	#endregion
}
