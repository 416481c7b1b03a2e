/*
 * Runs the pause menu shown during a race, wiring the resume, restart, quit and close buttons and
 * binding the music and SFX sliders, each with a no-sound icon shown at zero. On Start it resets
 * the fader position, fires the OnPauseMenuOpened sequence event, mutes audio and closes any open
 * generic tooltip. Resuming works by finding the paused pause button under the parent object and
 * triggering it. Quit and restart are confirmed through a yes/no popup; on yes, the pause flag is
 * cleared, the time scale is set back to 1, and a loading screen is shown before the garage or the
 * race is reloaded.
 */
using EB;
using UnityEngine;
using Debug = EB.Debug;

public class PauseUI : Window
{
	private GameObject musicSlider;
	private UISlider ms;
	private GameObject SFXSlider;
	private UISlider ss;
	
	/// <summary>
	/// Holds the pause button that OnResume found; once it is set, later OnResume calls only log a
	/// warning.
	/// </summary>
	GameObject button;	

	protected override void SetupWindow()
	{
		base.SetupWindow();

		SharedComponentButtonInputHandler handleResume = Util.FindComponentUnder<SharedComponentButtonInputHandler>( this.gameObject, "ButtonResume");
		handleResume.onClick += (go) => OnResume();
		handleResume.SetEnabled(true);

		SharedComponentButtonInputHandler handleRestart = Util.FindComponentUnder<SharedComponentButtonInputHandler>( this.gameObject, "ButtonRestart");
		handleRestart.onClick += (go) => OnRestart();		
		
		// Restart is disabled for PVP and crew battle races; OnRestart and DoRestart repeat this
		// check, so the button cannot restart those races even if it gets enabled.
		if (RaceManager.Instance.RaceData.RaceCategory != RaceDB.RACE_CATEGORY.PVP && RaceManager.Instance.RaceData.RaceCategory != RaceDB.RACE_CATEGORY.CREW_BATTLE)
		{
			handleRestart.SetEnabled(true);
		}
		else
		{
			handleRestart.SetEnabled(false);;
		}
		
		SharedComponentButtonInputHandler handleQuit = Util.FindComponentUnder<SharedComponentButtonInputHandler>(this.gameObject, "ButtonQuit");
		handleQuit.onClick += (go) => OnQuit();
		handleQuit.SetEnabled(true);

		// Each failed lookup is only logged; when found, the close button plays a sound and
		// resumes exactly like the resume button.
		BasicInputHandler closeButtonHandler = Util.FindComponentUnder<BasicInputHandler>( this.gameObject, "CloseButton" );
		if (closeButtonHandler == null)
		{
			Debug.Log("PauseUI: CloseButton's BasicInputHandler not found");
		}
		else if (closeButtonHandler.EventListener == null)
		{
			Debug.Log("PauseUI: CloseButton's InputHandler's EventListener not found");
		}
		else
		{
			Debug.Log("PauseUI: CloseButton's InputHandler's EventListener FOUND!");
			closeButtonHandler.EventListener.onClick += (GameObject go) => {
				Debug.Log("PauseUI CloseButton (\"X\" in top right corner clicked");
				UIAudioManager.Instance.PlayAudio("ff7_ui_button_next", AudioEmitter.PlayMode.ONESHOT);
				OnResume();
			};
		}
		
		
		musicSlider = Util.GetObjectExactMatch(gameObject, "MusicSlider");
		ms = Util.FindComponent<UISlider>( musicSlider );
		
		SFXSlider = Util.GetObjectExactMatch(gameObject, "SFXSlider");
		ss = Util.FindComponent<UISlider>( SFXSlider );
		
		// The sliders are seeded from the stored levels, and the handlers then run once, so the
		// no-sound icons match the starting levels.
		ms.value = AudioControl.MusicLevel;
		ss.value = AudioControl.SFXLevel;
		
		OnMusicSliderChange();
		OnSFXSliderChange();
	}
	
	void Awake()
	{			
	}
	
	void Start()
	{
		GameObject go = Util.GetObjectExactMatch(gameObject, "fader");
		go.transform.localPosition = new Vector3(0f, 0f, 0f);
		EB.Sequence.Component.Activate(gameObject, "OnPauseMenuOpened", typeof(SequenceEvent_GameEvent));
		AudioControl.Mute(true);
		
		// always have tooltips closed
		if (WindowManager.Instance.IsInStack(FastWindowLayer.Tooltip, "Generic_ToolTip")){
			WindowManager.Instance.Close(FastWindowLayer.Tooltip, "Generic_ToolTip", null);
		}
	}
	
	public override void OnBackClicked()
	{
		OnResume();
	}

	public void OnResume()
	{
		Debug.Log("PauseUI.OnResume()");
			if (button==null)
			{
				// Every object named "Pause_Button" under the parent is checked, and only the
				// first one whose isPaused is true is hit; button is assigned on each pass, so it
				// ends up holding the last object examined, even if none was paused.
				GameObject[] pauseButtons = Util.GetObjects(this.transform.parent.gameObject,"Pause_Button");
				foreach (GameObject but in pauseButtons){
					button = but;
					PauseButton pb = Util.FindComponent<PauseButton>(button);
					if (pb.isPaused){
						pb.ButtonHit();
						break;
					}
				}
			} else {
				UnityEngine.Debug.LogWarning("button is not null! not doing anything here!!!");
			}
	}
	
	void OnPicture()
	{
	}


	
	public void OnQuit()
	{
		// Button index 0 is yes and 1 is no; only yes acts.
		Generic_Popup.Open("ID_UI_CONFIRM_EXIT_SCREEN_TITLE", "ID_UI_CONFIRM_EXIT_SCREEN_BODY", true, new string[]{"ID_UI_YES", "ID_UI_NO"}, SafeAction.Wrap<int>(this, (int btnIdx) => {
			if (btnIdx == 0)
			{
				// The pause flag is cleared, and time started again, before the garage load starts.
				DirectorInformation.Paused = false;
				UnityEngine.Time.timeScale = 1f;
				LoadingScreenManager.Instance.ShowLoadingScreen("LoadingScene", LoadingScreenManager.LoadingContext.FRONTEND);
				RaceManager.Instance.ForceQuitAndLoadGarage();
				
			}
		}));
	}
	public void OnRestart()
	{
		if (RaceManager.Instance.RaceData.RaceCategory == RaceDB.RACE_CATEGORY.PVP || RaceManager.Instance.RaceData.RaceCategory == RaceDB.RACE_CATEGORY.CREW_BATTLE)
		{
			return;
		}
		
		Generic_Popup.Open("ID_UI_CONFIRM_RESTART_SCREEN_TITLE", "ID_UI_CONFIRM_RESTART_SCREEN_BODY", true, new string[]{"ID_UI_YES", "ID_UI_NO"}, SafeAction.Wrap<int>(this, (int btnIdx) => {
			if (btnIdx == 0)
			{
				// The restart targets the profile's current race and needs the car condition check
				// against that race's BaseRaceDamage to pass; a missing race record does nothing.
				RaceDB.RaceData raceData = RaceDB.GetRaceData(Profile.Instance.CurrentRaceId);
				if (raceData != null)
				{
					if (OwnedCarsManager.Instance != null && OwnedCarsManager.Instance.CheckCurrentCarCondition(raceData.BaseRaceDamage))
					{
						DoRestart(raceData);
					}
					else
					{
						// Not enough player car health for this race
						Generic_Popup.Open("ID_UI_PAUSE_CAR_CONDITION_TITLE", "ID_UI_PAUSE_CAR_CONDITION_BODY", false, new string[]{"ID_UI_COMMON_OK"});
					}
				}
			}
		}));
	}
	private void DoRestart(RaceDB.RaceData data)
	{
		if (RaceManager.Instance.RaceData.RaceCategory == RaceDB.RACE_CATEGORY.PVP || RaceManager.Instance.RaceData.RaceCategory == RaceDB.RACE_CATEGORY.CREW_BATTLE)
		{
			return;
		}
		
		if (data != null)
		{
			// The race ID is captured now and written back to Profile.CurrentRaceId inside the
			// callback, so the reload targets the race that was confirmed whatever the finish step
			// leaves in the profile.
			string previousRace = data.RaceID;
			RaceManager.Instance.ForceFinishDontQuit(BlockingUiAction.Wrap(this, FastBlockerFlag.ServerCommunication, () => {
				DirectorInformation.Paused = false;
				UnityEngine.Time.timeScale = 1f;
				Profile.Instance.CurrentRaceId = previousRace;
				LoadingScreenManager.Instance.ShowLoadingScreen("LoadingScene", LoadingScreenManager.LoadingContext.RACE);
				RaceManager.Instance.ForceQuitAndReloadRace();
			}));
		}
	}
	
	public void OnMusicSliderChange()
	{
		if(ms == null) return;
		// Hide sound/no sound icons
		GameObject noSoundIcon = Util.GetObjectExactMatch(musicSlider, "NoSoundIcon");
		
		// At or below zero the icon is shown; above zero it is hidden only if it is currently
		// active, and the level is written in both cases.
		if (ms.value <= 0f) {
			noSoundIcon.SetActive(true);
			
			Debug.Log("OnMusicSliderChange: mute: "+ms.value);
		}
		else {
			if (noSoundIcon.activeSelf) {
				noSoundIcon.SetActive(false);
				Debug.Log("OnMusicSliderChange: volume > 0 (NOT muted): "+ms.value);
			}
		}
		
		AudioControl.MusicLevel = ms.value;
	}
	
	public void OnSFXSliderChange()
	{
		if(ss == null) return;
		// Hide sound/no sound icons
		GameObject noSoundIcon = Util.GetObjectExactMatch(SFXSlider, "NoSoundIcon");
		
		// Same icon rule as the music slider, without logging.
		if (ss.value <= 0f) {
			noSoundIcon.SetActive(true);
		}
		else {
			if (noSoundIcon.activeSelf) {
				noSoundIcon.SetActive(false);
			}
		}
		
		AudioControl.SFXLevel = ss.value;
	}
	
	void OnControlsClicked()
	{
	}
}
