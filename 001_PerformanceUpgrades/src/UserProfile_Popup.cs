/*
 * Shows a player's profile in a popup. When Open gets no Id it shows the local player; otherwise
 * it shows the Id that Open passes through the window manager's init data as InitInfo. SetupWindow
 * resolves _id, wires the name editor and the close button, and subscribes RefreshProfile to
 * settings changes; TeardownWindow removes that subscription. WindowReady holds back the base
 * readiness until the profile request returns. SetupProfile then either reports the error and
 * closes, or fills the side panel and the stats display before calling base.WindowReady. While the
 * popup is fully shown, the Background, Screen and Overlay layers stay disabled.
 */
using EB;
using Debug = EB.Debug;
using System;
using UnityEngine;

/*
 * This window is shown when the local player's avatar is clicked (no init info)
 * or if sbody clicks on another player's avatar (init info is the other player)
 */
public class UserProfile_Popup : Window 
{
	public class InitInfo
	{
		/// <summary>
		/// A null ID means the local player's profile is shown.
		/// </summary>
		public EB.Sparx.Id ID = null;
	};
	
	private InitInfo _initInfo = null;
	
	private EB.Sparx.UserProfile _profile = null;
	private EB.Sparx.Id _id = null;
	private bool _inviting = false;
	
	private UILabel _playerName;
	private UserProfileSidePanel _sidePanel;
	
	private UserProfileStatsDisplay _statsDisplay;
	
	public static WindowManager.WindowInfo Open(EB.Sparx.Id id = null)
	{
		WindowManager.WindowInitInfo initInfo = new WindowManager.WindowInitInfo();
		InitInfo data = new InitInfo();
		data.ID = id;
		initInfo.data = data;

		WindowManager.WindowInfo info = WindowManager.Instance.Open(FastWindowLayer.Popup, "UserProfile_Popup", initInfo);
		return info;
	}
	
	protected override void SetupWindow()
	{
		base.SetupWindow();
		_inviting = false;
		
		// _id defaults to the local user and is replaced only when the init data is an InitInfo
		// with a non-null ID.
		this._id = EB.Sparx.Hub.Instance.LoginManager.LocalUserId;
		if (windowInfo.initData != null && windowInfo.initData.data != null)
		{
			this._initInfo = windowInfo.initData.data as InitInfo;
			if (this._initInfo != null && this._initInfo.ID != null)
			{
				this._id = this._initInfo.ID;
			}
		}
		
		this._playerName = EB.Util.FindComponent<UILabel>(this.gameObject, "PlayerName");
		BoxCollider bc = EB.Util.FindComponent<BoxCollider>(this.gameObject, "PlayerNameContainer");
		GameObject editingObjects = EB.Util.GetObjectExactMatch(bc.gameObject, "Enabled");
		// Tapping the name opens the name-entry popup on the OverPopup layer, and its close
		// callback rewrites the label with the local name.
		UIEventListener.Get(bc.gameObject).onClick = EB.SafeAction.Wrap<GameObject>(this, (GameObject go) => {
			WindowManager.WindowInfo info = WindowManager.Instance.Open(FastWindowLayer.OverPopup, "EnterName_RefAtlas_Popup", null, EB.SafeAction.Wrap<WindowManager.WindowInfo>(this, onEnterNameWindowClosed));
		});

		if(bc != null && editingObjects != null )
		{
			// The same own-profile test switches both the collider and the "Enabled" objects, so
			// the name can be edited only on the local player's profile.
			bool setEnabled = EB.Sparx.Hub.Instance.LoginManager.LocalUserId == this._id;
			bc.enabled = setEnabled;
			editingObjects.SetActive(setEnabled);
		}
		
		this._sidePanel = EB.Util.FindComponent<UserProfileSidePanel>(this.gameObject);
		
		GameObject statsDisplay =  EB.Util.GetObjectExactMatch(this.gameObject, "StatsDisplay");
		this._statsDisplay = EB.Util.FindComponent<UserProfileStatsDisplay>(statsDisplay);
		
		GameObject closeButton = null;
		GameObject pCB = EB.Util.GetObjectExactMatch(this.gameObject, "CloseButton");
		if( pCB != null ) {
			closeButton = EB.Util.FindComponent<BoxCollider>(pCB).gameObject;
			UIEventListener.Get(closeButton).onClick += (GameObject go) => {
				this.OnBackClicked();
			};
		}
		Debug.LogWarning("Setting name to " + Setup.Instance.GetLocalUserNameShort());
		// The label is filled with the local player's name only when the local player's profile
		// is shown.
		if (EB.Sparx.Hub.Instance.LoginManager.LocalUserId == this._id)
		{
			this._playerName.text = Setup.Instance.GetLocalUserName();
		}
		// Must stay paired with the removal in TeardownWindow, or a closed popup would keep
		// receiving settings events.
		EB.Options.SettingsChanged += RefreshProfile;
	}
	
	private void onEnterNameWindowClosed(WindowManager.WindowInfo info) {
		this._playerName.text = Setup.Instance.GetLocalUserName();
	}

	protected override void TeardownWindow()
	{
		EB.Options.SettingsChanged -= RefreshProfile;
		// Turns the game camera back on and hides the full-screen blocker that the back and error
		// paths show before closing.
		FastUtils.ActivateGameCamera(true);
		FullScreenBlocker.Hide(0.15f);
		base.TeardownWindow();
	}
	
	protected override void OnIntroTransitionComplete()
	{
		// The lower layers are disabled under this window's name once the intro finishes, and
		// OnOutroTransitionBegin re-enables the same three layers.
		WindowManager.Instance.SetLayerEnabled(FastWindowLayer.Background, false, this.windowInfo.name);
		WindowManager.Instance.SetLayerEnabled(FastWindowLayer.Screen, false, this.windowInfo.name);
		WindowManager.Instance.SetLayerEnabled(FastWindowLayer.Overlay, false, this.windowInfo.name);
	}
	
	protected override void OnOutroTransitionBegin()
	{
		WindowManager.Instance.SetLayerEnabled(FastWindowLayer.Background, true, this.windowInfo.name);
		WindowManager.Instance.SetLayerEnabled(FastWindowLayer.Screen, true, this.windowInfo.name);
		WindowManager.Instance.SetLayerEnabled(FastWindowLayer.Overlay, true, this.windowInfo.name);
	}
	
	protected override void WindowReady()
	{
		// Sensitive fields are requested only for the local player's own profile, and the callback
		// is wrapped with the ServerTransaction blocker flag.
		bool showSensitiveInfo = this._id == EB.Sparx.Hub.Instance.LoginManager.LocalUserId;
		EB.Sparx.Hub.Instance.UserProfileManager.GetProfile(this._id, showSensitiveInfo, BlockingUiAction.Wrap<string, EB.Sparx.UserProfile>(this, FastBlockerFlag.ServerTransaction, this.SetupProfile));
	}
	
	public override void OnBackClicked()
	{
		// Back first closes an open title selector in the side panel. Only when none is open does
		// it play the back sound and close behind a 0.1 s blocker.
		if(this._sidePanel != null && _sidePanel.selector != null && _sidePanel.titleOpen)
		{
			this._sidePanel.selector.CloseSelector();
		}
		else
		{
			UIAudioManager.Instance.PlayAudio("ff7_ui_button_back");
			FullScreenBlocker.Show(0.1f, EB.SafeAction.Wrap(this, () => base.OnBackClicked() ));
		}
	}
	
	private void SetupProfile(string error, EB.Sparx.UserProfile profile)
	{
		this._profile = profile;
		if (!System.String.IsNullOrEmpty(error))
		{
			WindowManager.Instance.ShowError(error, null);
			FullScreenBlocker.Show(0.1f, EB.SafeAction.Wrap(this, () => this.CloseWindow() ));
			return;
		}
		this._sidePanel.SetData(profile, this._id, this);
		this._statsDisplay.SetData(this._profile);
		
		FullScreenBlocker.Hide(0.25f, null);
		// base.WindowReady runs only on success; on error the window closes without it.
		base.WindowReady();
	}

	/// <summary>
	/// Reapplies the cached _profile after a settings change without making a new request.
	/// </summary>
	private void RefreshProfile()
	{
		this._sidePanel.SetData(this._profile, this._id, this);
		this._statsDisplay.SetData(this._profile);
	}
}
