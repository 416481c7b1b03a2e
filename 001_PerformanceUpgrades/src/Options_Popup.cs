/*
 * Builds the options popup by wiring click handlers onto named child objects for the legal,
 * privacy, terms, help, close and login buttons, showing a version label when tuning allows it,
 * binding the music and SFX sliders to AudioControl levels, and setting up a units menu.
 * WindowRefresh updates the platform buttons and the "playing as" label; it runs at setup, on
 * re-entry, after the login popup opens and on every frame through Update. Opening and closing are
 * covered by a full-screen blocker that fades over 0.15 seconds and is paired with turning the
 * game camera off and on. Leaderboard and achievement taps go through HandleDelayedOperation,
 * whose _leavingApp flag drops repeat taps while one call is pending.
 */
using UnityEngine;
using EB;
using System;
using System.Collections.Generic;
using EB.Sparx;
using Debug = EB.Debug;
using Version = EB.Version;
using Action = EB.Action;


public class Options_Popup : Window
{
	private GameObject musicSlider;
	private UISlider ms;
	private GameObject SFXSlider;
	private UISlider ss;
	
	protected override void SetupWindow()
	{
		base.SetupWindow();

		SetupLoginButton();
		
		// Each button here is found by exact child name and wired only if a BoxCollider is found
		// under it, so a missing collider leaves that button silently inert; these handlers are
		// added with +=, so running setup a second time would attach a second copy of each.
		BoxCollider collider = null;
		GameObject button = Util.GetObjectExactMatch(gameObject, "Legal");
		collider = Util.FindComponent<BoxCollider>( button );
		if( collider != null ) 
		{
			UIEventListener.Get( collider.gameObject ).onClick += (GameObject go) => LegalHandler();
		}
		
		button = Util.GetObjectExactMatch(gameObject, "Privacy");
		collider = Util.FindComponent<BoxCollider>( button );
		if( collider != null ) 
		{
			UIEventListener.Get( collider.gameObject ).onClick += (GameObject go) => PrivacyHandler();
		}
		
		button = Util.GetObjectExactMatch(gameObject, "TermsOfService");
		collider = Util.FindComponent<BoxCollider>( button );
		if( collider != null ) 
		{
			UIEventListener.Get( collider.gameObject ).onClick += (GameObject go) => TOSHandler();
		}

		button = Util.GetObjectExactMatch(gameObject, "Help");
		collider = Util.FindComponent<BoxCollider>( button );
		if( collider != null )
		{
			UIEventListener.Get( collider.gameObject ).onClick += (GameObject go) => HelpHandler();
		}
		
		// Close Button
		button = Util.GetObjectExactMatch(gameObject, "CloseButton");
		collider = Util.FindComponent<BoxCollider>( button );
		if( collider != null ) 
		{
			UIEventListener.Get( collider.gameObject ).onClick += (GameObject go) => OnBackClicked();
		}

		// The label is only activated and filled when both the tuning flag is set and the child
		// exists; otherwise it stays in whatever state the prefab gives it.
		if (Tuning.Instance.DisplayClientVersionLabel)
		{
			GameObject versionLabel = Util.GetObjectExactMatch(gameObject, "VersionLabel");
			if (versionLabel != null)
			{
				versionLabel.SetActive(true);
				UIUtils.SetLabelContents(gameObject, "VersionLabel", "Version: " + Version.GetVersion(), true);
			}
		}

		WindowRefresh();

		musicSlider = Util.GetObjectExactMatch(gameObject, "MusicSlider");
		ms = Util.FindComponent<UISlider>( musicSlider );
		
		SFXSlider = Util.GetObjectExactMatch(gameObject, "SFXSlider");
		ss = Util.FindComponent<UISlider>( SFXSlider );
		
		// The sliders are seeded from the stored levels and the change handlers are then called
		// once, so AudioControl and the slider positions agree before any user input.
		ms.value = AudioControl.MusicLevel;
		ss.value = AudioControl.SFXLevel;
		
		OnMusicSliderChange();
		OnSFXSliderChange();
		
		ExpandableListMenu captionsMenu = Util.FindComponent<ExpandableListMenu>(gameObject);
		if (captionsMenu != null)
		{
			List<string> chapterOptions = new List<string>();
			chapterOptions.Add("ID_UI_COMMON_UNIT_IMPERIAL");
			chapterOptions.Add("ID_UI_COMMON_UNIT_METRIC");
			// The index follows the order of the list: 0 is imperial and 1 is metric, and
			// OnUnitsChanged maps the index back the same way, so choosing the second entry passes
			// 1 and sets UseImperial to false.
			int currentIndex = Options.UseImperial ? 0 : 1;
			captionsMenu.Init(chapterOptions, currentIndex, OnUnitsChanged);
		}
	}

	protected override void OnIntroTransitionComplete ()
	{
		// The camera is switched off and the base transition completes only after the blocker has
		// finished hiding, so the game view is never drawn behind a half-faded popup.
		FullScreenBlocker.Hide(0.15f, SafeAction.Wrap(this, ()=>{
			FastUtils.ActivateGameCamera(false);
			base.OnIntroTransitionComplete();
		}));
	}
	
	public override void OnBackClicked()
	{
		UIAudioManager.Instance.PlayAudio("ff7_ui_button_back", AudioEmitter.PlayMode.ONESHOT);
		// The back sound plays at once, but the base close runs only after the blocker is fully
		// shown, so the window disappears under cover.
		FullScreenBlocker.Show(0.15f, SafeAction.Wrap(this, ()=>{
			base.OnBackClicked();
		}));
	}
	
	protected override void OnOutroTransitionBegin ()
	{
		// Reverses the camera switch made at the end of the intro.
		FastUtils.ActivateGameCamera(true);
		base.OnOutroTransitionBegin();
	}
	
	public override void WindowReEntry() {
		base.WindowReEntry();
		WindowRefresh();
	}
	
	public void WindowRefresh() {
		SetPlatformButtons();
		SetUserName();
	}

	public void Update()
	{
		// Refreshing every frame keeps the login state and name label current without any login
		// event, at the cost of several child lookups per frame.
		WindowRefresh();
	}

	private void SetupLoginButton() 
	{
		GameObject button = Util.GetObjectExactMatch(gameObject, "LoginButton");
		SharedComponentButtonInputHandler btnHandler = Util.FindComponent<SharedComponentButtonInputHandler>(button);
		BoxCollider collider = Util.FindComponent<BoxCollider>(button);
		if( collider != null ) 
		{
			// Assigned with = rather than +=, so any earlier listener on this collider is
			// replaced.
			UIEventListener.Get( collider.gameObject ).onClick = (GameObject go) => LoginHandler();
		}
		
		btnHandler.SetLabelContents("ID_UI_OPTIONS_LOGIN");
	}
	
	private void SetUserName() 
	{
		// The label is cleared when there is no login manager or auth data; with auth data, the
		// final text is the localized current-name format applied to the upper-cased Name.
		string displayName = string.Empty;
		if (Hub.Instance.LoginManager != null && Hub.Instance.LoginManager.AuthData != null)
		{
			displayName = Hub.Instance.LoginManager.AuthData.Email;
			if (string.IsNullOrEmpty(displayName)) 
			{
				displayName = Localizer.GetString("ID_UI_OPTIONS_GUEST");
			}
			
			displayName = Hub.Instance.LoginManager.AuthData.Name.ToUpper();
			displayName = Localizer.Format("ID_UI_OPTIONS_CURRENT_NAME", displayName);
		}

		UIUtils.SetLabelContents(gameObject, "PlayingAsLabel", displayName, true);
	}
	
	private void SetPlatformButtons() 
	{
		PlatformManagerAbstract platformManager = null;
		string platformID = string.Empty;
	


			// The manager and ID are fixed to Google Play Games; the ID is both the name of the
			// platform group object and the prefix of the "_Leaderboard" and "_Achivements" button
			// names.
			platformManager = Hub.Instance.GooglePlayGamesManager;
			platformID = "GooglePlay";
		

		GameObject platform = Util.GetObjectExactMatch(gameObject, platformID);
		GameObject name = Util.GetObjectExactMatch(gameObject, "PlayingAsLabel");
		bool isLoggedIn = ((platformManager != null) && platformManager.IsLoggedIn);

		if (name != null)
		{
			name.SetActive(true);
		}

		if (platform != null) 
		{
			// The platform group is hidden when not logged in; its buttons are activated and
			// rewired only while logged in.
			platform.SetActive(isLoggedIn);
			if (isLoggedIn) 
			{
				GameObject button = Util.GetObjectExactMatch(gameObject, platformID + "_Leaderboard");
				if (button != null) 
				{
					button.SetActive(true);
					BoxCollider collider = Util.FindComponent<BoxCollider>( button );
					if( collider != null ) 
					{
						// This runs on every refresh, including each Update, while logged in, so
						// = replaces the handler rather than adding another. HandleDelayedOperation
						// keeps only the first call pending.
						UIEventListener.Get( collider.gameObject ).onClick = (GameObject go) => HandleDelayedOperation(SafeAction.Wrap(this, () => {
							platformManager.ShowLeaderboardUI(); 
						}));
					}
				}
				
				button = Util.GetObjectExactMatch(gameObject, platformID + "_Achivements");
				if (button != null) 
				{
					button.SetActive(true);
					BoxCollider collider = Util.FindComponent<BoxCollider>( button );
					if( collider != null ) 
					{
						UIEventListener.Get( collider.gameObject ).onClick = (GameObject go) => HandleDelayedOperation(SafeAction.Wrap(this, () => {
							platformManager.ShowAchievementsUI();
						}));
					}
				}
			}
			else{
				// Logs "NULL" when no manager exists, otherwise the manager's login flag.
				UnityEngine.Debug.Log("Platform Game Manager Status: " + platformID + " -> " + (platformManager == null ? "NULL" : platformManager.IsLoggedIn.ToString() ) ); 
			}
		}
	}

	private void LegalHandler() {
		Debug.Log("LegalHandler");
		// The blocker is hidden again only once the window manager reports that the legal popup
		// has opened.
		FullScreenBlocker.Show(0.15f, SafeAction.Wrap(this, ()=>{
			WindowManager.Instance.Open(FastWindowLayer.Popup, "Legal_Popup", null,  SafeAction.Wrap<WindowManager.WindowInfo>(this, (WindowManager.WindowInfo obj)=>{
				FullScreenBlocker.Hide(0.15f, null);
			}), false);
		}));
	}
	
	private void PrivacyHandler() {
		Debug.Log("PrivacyHandler");
		// Privacy and terms open an external page through Application.OpenURL with no blocker or
		// confirmation.
		Application.OpenURL(@"https://privacy.example/policy/index.html");
	}
	
	private void TOSHandler() {
		Debug.Log("TOSHandler");
		Application.OpenURL(@"https://www.studio.example/terms-of-service");
	}

	private void LoginHandler() {
		// The login popup is asked to hide the blocker itself when it opens and show it when it
		// closes; this window's name is passed as the source.
		LoginOptionsPopup.InitInfo initInfo = new LoginOptionsPopup.InitInfo();
		initInfo.HideFullScreenBlockerOnOpen = true;
		initInfo.ShowFullScreenBlockerOnClose = true;
		WindowManager.WindowInitInfo winInfo = new WindowManager.WindowInitInfo();
		winInfo.sourceName = this.windowInfo.name;
		winInfo.data = initInfo;
		FullScreenBlocker.Show(0.15f, SafeAction.Wrap(this, ()=>{
			WindowManager.Instance.Open(FastWindowLayer.Popup, "LoginOptions", winInfo,  SafeAction.Wrap<WindowManager.WindowInfo>(this, (WindowManager.WindowInfo obj)=>{
				WindowRefresh();
				FullScreenBlocker.Hide(0.15f, null);
			}), false);
		}));
	}
	
	private void HelpHandler() 
	{
		// The support URL arrives asynchronously; the error argument is not checked and the url is
		// opened as given.
		Hub.Instance.GetManager<LoginManager>().GetSupportUrl((string err, string url) =>
		{
			Application.OpenURL(url);
		});
	}
	
	public void OnMusicSliderChange()
	{
		// Returns early when the slider was not found; otherwise copies the slider value straight
		// into the stored level.
		if(ms == null) return;
		
		AudioControl.MusicLevel = ms.value;
	}
	
	public void OnSFXSliderChange()
	{
		if(ss == null) return;
		
		AudioControl.SFXLevel = ss.value;
	}

	private void HandleDelayedOperation(Action action)
	{
		// A null action is ignored without setting the flag; while a call is pending, any further
		// call is dropped.
		if (_leavingApp) return;

		if (action == null) return;

		_leavingApp = true;

		// After a timeout of 200 the flag is cleared before the action runs, so the action itself
		// may schedule another call.
		Coroutines.SetTimeout(SafeAction.Wrap(this, () =>
		{
			_leavingApp = false;
			
			if (action != null) action();
		}), 200);
	}

	private bool _leavingApp;

	private void OnUnitsChanged(int selectedIndex)
	{
		// Index 0 selects imperial; every other index selects metric.
		EB.Options.UseImperial = selectedIndex == 0;
	}
}
