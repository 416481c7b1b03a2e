/*
 * Drives the post-race results screen: it fills in racer info, finish times, comparison stats and
 * reward columns, then steps through reveal stages on taps until it leaves the race. SetupWindow
 * runs PreDataInitialization, which caches the race data and picks the Single or VS layout.
 * WindowReady wires up input and fills the UI through DisplayData. Work that needs later frames
 * raises _windowReadyDependencies, and ReportWindowReady lowers it; when it reaches zero, the
 * first state step runs and base WindowReady is called. ProgressToNextState moves Initializing,
 * then optionally ChallengeProgress, then DisplayStats, then DisplayRewards, then exit, and
 * _canProgressToNextState blocks taps while a transition plays. The exit path waits until
 * RaceManager has reported results to the server, sometimes after a secondary reward popup, and
 * then either runs a caller's callback or returns to the garage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EB;
using UnityEngine;
using VisualUpgrades;

/// <summary>
/// Window subclass that owns all of this screen's state; its setup, stat and reward methods all
/// write into child objects found by exact name under gameObject or _stateContainer.
/// </summary>
public class Results_Screen : Window
{
	// Generates the stat info
	private class Stat
	{
		/// <summary>
		/// Raw values used only for winner/loser comparison. Zero is treated as "no value" by the
		/// colour rules of the time-based stats.
		/// </summary>
		public float userVal;
		public float opponentVal;
		/// <summary>
		/// DisplayStat shows the new-record icon from this flag, but only when displayUserVal is
		/// non-empty.
		/// </summary>
		public bool isNewRecord;

		/// <summary>
		/// Strings are written straight into UILabel.text, so they may be localization IDs such as
		/// "ID_UI_RESULTS_NOT_APPLICABLE" or already formatted text.
		/// </summary>
		public string displayName;
		public string displayUserVal;
		public string displayOpponentVal;

		/// <summary>
		/// Chosen from the screen's winner, loser or early-start stat colours by each Generate*Stat
		/// method.
		/// </summary>
		public Color displayUserColor;
		public Color displayOpponentColor;
	}

	/// <summary>
	/// Each value maps to a child object named "State_" plus the value name (State_Single,
	/// State_VS). SetupStateObjects turns on exactly one of them.
	/// </summary>
	public enum ResultsState
	{
		Single,      // UserInfo and time
		VS,          // Both UserInfo and times
	}

	/// <summary>
	/// Stages ProgressToNextState walks through. DisplayRewards has no case of its own, so it is
	/// handled by the default (exit) branch.
	/// </summary>
	public enum ProgressState
	{
		Initializing,
		DisplayStats,
		DisplayRewards,
		ChallengeProgress
	}
	
	/// <summary>
	/// Time colours go to the finish-time labels, stat colours to stat values, and reward colours
	/// to the first reward label of each column.
	/// </summary>
	public Color winnerTimeColor;  
	public Color loserTimeColor;
	public Color winnerStatColor;
	public Color loserStatColor;
	public Color earlyStartStatColor;
	public Color activeRewardColor;
	public Color inactiveRewardColor;
	/// <summary>
	/// Passed to MissionPointHelper.SetParams once the rewards transition finishes.
	/// </summary>
	public Vector3 MissionPointPosition = new Vector3(0, -230, 0);
	public float MissionPointDelay = 0;
		
	/// <summary>
	/// Copied from RaceManager.HasPlayerWon in WindowReady. It drives the label choice, colours and
	/// style-bonus text.
	/// </summary>
	private bool _userWon;
	/// <summary>
	/// Resource types in the order their reward columns were filled. OnColumnTransitionInEnd
	/// indexes it to pick the matching audio cue.
	/// </summary>
	private List<string> _rewardResourceTypes = new List<string>();
	
	// Used to track window ready dependencies
	private int _windowReadyDependencies;

	// Rewards
	private int _numUsedRewardItems;
	/// <summary>
	/// Counts animation events from OnColumnTransitionInStart and OnColumnTransitionInEnd. They are
	/// never reset here, so each index matches one column's transition in order.
	/// </summary>
	private int _rewardsColumnsStartedTransitioningIn = 0;
	private int _rewardsColumnsCompletedTransitioningIn = 0;

	// Race Information
	private RaceDB.RaceData _raceData;
	/// <summary>
	/// Cached from _raceData in PreDataInitialization, so they are ready before WindowReady uses
	/// them.
	/// </summary>
	private RaceDB.RACE_CATEGORY _raceMode;
	private RaceDB.RACE_TYPE _raceType;
	/// <summary>
	/// Selected by SetupStateObjects from _raceType. It picks which layout DisplayData fills and
	/// whether stats are aligned.
	/// </summary>
	private ResultsState _resultsState;
	private ProgressState _progressState;
	/// <summary>
	/// The active "State_..." child. The racer-info, time and stat lookups search under it.
	/// </summary>
	private GameObject _stateContainer;

	/// <summary>
	/// Sorted "Stat" children of the state's Stats object. Stats are assigned to them in order, and
	/// leftover containers are hidden.
	/// </summary>
	private List<GameObject> _statContainers;	
	private List<GameObject> _rewardsColumns;

	// UI Transition:
	private UITransition _uiTransition;
	/// <summary>
	/// The "Rewards" object. It is hidden in the Initializing step and shown when the DisplayStats
	/// step starts its transition.
	/// </summary>
	private GameObject _rewardsContainer;

	// Daily Challenges
	private RaceSelect_PrizeProgress _challengePrizeProgress;
	/// <summary>
	/// Gacha token count for this race's token reward. It is read in WindowReady and read again
	/// after a gacha spin completes.
	/// </summary>
	private int _challengeTokenCount = 0;
	private GameObject _challengePrizeContainer;

	/// <summary>
	/// Makes the exit branch of ProgressToNextState run only once, so repeated taps or RestartRace
	/// after exiting do nothing.
	/// </summary>
	private bool _displayedRewards = false;
	/// <summary>
	/// Tap gate. It is false while a transition or gacha spin is running and true again in their
	/// completion callbacks.
	/// </summary>
	private bool _canProgressToNextState = false;
	
	protected override void WindowReady()
	{		
		// _raceMode and _raceData below were set by PreDataInitialization from SetupWindow.
		_userWon = RaceManager.Instance.HasPlayerWon;

		//DAILY CHALLENGE STUFF		
		_challengePrizeContainer = Util.GetObjectExactMatch(gameObject, "ChallengeContainer");
		if (_challengePrizeContainer != null)
		{
			// The challenge progress widget exists only for GRIND and RANDOM_GRIND races. Other
			// modes hide the container and skip all challenge setup.
			NGUITools.SetActive(_challengePrizeContainer, (_raceMode == RaceDB.RACE_CATEGORY.GRIND || _raceMode == RaceDB.RACE_CATEGORY.RANDOM_GRIND));
			if (_raceMode == RaceDB.RACE_CATEGORY.GRIND || _raceMode == RaceDB.RACE_CATEGORY.RANDOM_GRIND)
			{
				_challengePrizeProgress = Util.FindComponent<RaceSelect_PrizeProgress>(_challengePrizeContainer);
				if (_challengePrizeProgress != null)
				{				
					// Get the token count:
					_challengeTokenCount = EB.Sparx.Hub.Instance.GachaManager.GetTokenCount(_raceData.GachaTokenReward);
					// Starts the progress display from the current token count and the race
					// outcome.
					_challengePrizeProgress.Init(_challengeTokenCount, _userWon, false);
				}
				
				GameObject raceAgainButton = Util.GetObjectExactMatch(gameObject, "RaceAgainButton");
				UILabel raceAgainLabel = Util.FindComponent<UILabel>(raceAgainButton, "PrimaryButtonLabel");
				// Only RANDOM_GRIND relabels the button: a win offers the next race and a loss
				// offers a retry.
				if (RaceManager.Instance.RaceData.RaceCategory == RaceDB.RACE_CATEGORY.RANDOM_GRIND && raceAgainLabel != null)
				{
					if (_userWon)
						raceAgainLabel.text = "ID_UI_RACE_SELECT_NEXT_RACE";
					else
						raceAgainLabel.text = "ID_UI_RESULTS_RETRY";
				}
				
				if (raceAgainButton != null)
				{
					GameObject raceAgainButtonInput = Util.FindComponent<BoxCollider>(raceAgainButton).gameObject;
					// Race-again plays a click sound and goes through RestartRace, which reuses
					// the exit path of ProgressToNextState with a custom finish action.
					UIEventListener.Get(raceAgainButtonInput).onClick = delegate(GameObject go)
					{
						UIAudioManager.Instance.PlayAudio("ff7_ui_button_next");
						RestartRace();
					};
				}
			}
		}
		
		GameObject FullScreenInput = Util.GetObjectExactMatch(gameObject, "FullScreenInput");
		GameObject input = Util.FindComponent<BoxCollider>(FullScreenInput).gameObject;
		// Any tap on the full-screen collider advances one stage, the same as OnBackClicked.
		UIEventListener.Get(input).onClick = delegate(GameObject go)
		{
			ProgressToNextState();
		};
		
		// DisplayData fills every label and raises _windowReadyDependencies for the work it defers
		// to later frames.
		DisplayData();

		// This will cache a copy of the background right before the level is about to start.		
		WindowManager.WindowInfo screenShotInfo = WindowManager.Instance.Open(FastWindowLayer.Background, 
			"Screenshot_Background", null, null);
		
		// Enabled before the first ProgressToNextState, which would otherwise return at its guard.
		_canProgressToNextState = true;
		
		// Hooks the screenshot once the background window starts animating out. This coroutine
		// runs independently of the readiness counter.
		StartCoroutine(WaitToSetCallback(screenShotInfo));		
		// DisplayRewards always raises the counter, so it is at least one here. The first state
		// step and base WindowReady then normally run later from ReportWindowReady.
		if (_windowReadyDependencies <= 0)
		{
			ProgressToNextState();
		    base.WindowReady();
		}
	}
	
	/// <summary>
	/// Shows the frontend loading screen and polls every frame until RaceManager reports the
	/// results reached the server. It then runs onFinish if given; otherwise it closes this window
	/// and loads the garage.
	/// </summary>
	IEnumerator WaitForResultsReportedToServer(EB.Action onFinish = null)
	{
		EB.Debug.Log("Results_Screen > WaitForResultsReportedToServer ...");
		LoadingScreenManager.Instance.ShowLoadingScreen("LoadingScene", LoadingScreenManager.LoadingContext.FRONTEND);
		while (!RaceManager.Instance.ResultsReportedToTheServer)
		{
			yield return null;
		}
		
		if (onFinish != null)
			onFinish();
		else
		{
			EB.Debug.Log("Results_Screen > WaitForResultsReportedToServer OK. Exit Race via sequence ...");
			CloseWindow();
			RaceManager.Instance.QuitAndLoadGarage();
		}
	}
	
	private void ProgressToNextState(EB.Action onFinish = null)
	{
		// Taps are ignored while a transition or spin callback is pending.
		if (!_canProgressToNextState) return;
		
		switch (_progressState)
		{
			case ProgressState.Initializing:
				// Only picks the next stage here. The stats are already visible from DisplayData,
				// and rewards appear on a later step.
				_rewardsContainer.SetActive(false);
				if (_challengePrizeProgress != null)
				{
					// A gacha spin stage is inserted only when the widget exists and reports a
					// spin is possible for this race's token reward and box.
					if (_challengePrizeProgress.CanDoGachaSpin(_raceData.GachaTokenReward, _raceData.GachaTokenBox))
					{
						_progressState = ProgressState.ChallengeProgress;
					}
					else
					{
						_progressState = ProgressState.DisplayStats;
					}
				}
				else
				{
					_progressState = ProgressState.DisplayStats;
				}
					
				break;

			case ProgressState.ChallengeProgress:
				if (_challengePrizeProgress != null)
				{
					// Taps stay blocked until the spin finishes. The callback then sets
					// DisplayStats, re-reads the token count and calls this method again, so the
					// rewards transition starts without another tap.
					_canProgressToNextState = false;
					_challengePrizeProgress.CheckForGachaSpin(_raceData.GachaTokenReward, _raceData.GachaTokenBox, SafeAction.Wrap(this, ()=>
					{
						_progressState = ProgressState.DisplayStats;
						_challengeTokenCount = EB.Sparx.Hub.Instance.GachaManager.GetTokenCount(_raceData.GachaTokenReward);		
						_canProgressToNextState = true;
						
						ProgressToNextState();
					}));
				}
				break;

			case ProgressState.DisplayStats:
				// Sets DisplayRewards before the transition plays, so the next permitted tap goes
				// to the exit branch.
				_canProgressToNextState = false;
				_rewardsContainer.SetActive(true);
				_progressState = ProgressState.DisplayRewards;
				// When the transition ends, taps are allowed again, the
				// "Results_Screen_ShowRewards" sequence event fires, and mission points play at
				// the configured position and delay.
				_uiTransition.PlayTransitionByName("RewardsTransition", BlockingUiAction.Wrap(this, FastBlockerFlag.UiAnimation, () =>
				{
					_canProgressToNextState = true;
					EB.Sequence.Component.Activate(null, "Results_Screen_ShowRewards", typeof(SequenceEvent_GameEvent));									
					MissionPointHelper.Instance.SetParams(MissionPointPosition, MissionPointDelay, gameObject);
                    MissionPointHelper.Instance.PlayMissionPoints();
				}), false);
				break;

			default:
				// Plays the rewards-out transition once. Its completion either shows a reward
				// popup first or goes straight to waiting for the server report.
				if (!_displayedRewards)
				{	
					_displayedRewards = true;
					_uiTransition.PlayTransitionByName("RewardsTransition-Out", BlockingUiAction.Wrap(this, FastBlockerFlag.UiAnimation, () =>
					{
						//We Report our results early (so we can detect trading) and then disconnect, but Results_Screen is shown
						//  and we may immediately exit out. Also report prior to exiting out as safety just in case the above fails (timesout for some reason)
						
						RaceDBSparxAPI.RaceRewards rewards = RaceManager.Instance.LastRaceRewards;

						// redeemers is the same list object as rewards.Redeemers, so the removals
						// below also change RaceManager.LastRaceRewards.
						if (rewards != null && rewards.Redeemers.Count > 0)
						{
							List<EB.Sparx.RedeemerItem> redeemers = rewards.Redeemers;
							if (_raceData != null)
							{
								string tokenCardPrefab = _raceData.GachaTokenReward;
								if (!string.IsNullOrEmpty(tokenCardPrefab))
								{
									// Walks backwards so RemoveAt does not skip items. For
									// example, [A, token, B] checks B, removes token at index 1,
									// keeps A, and leaves [A, B].
									for (int i = redeemers.Count - 1; i >= 0; i--)
									{
										if (redeemers[i].Data == tokenCardPrefab)
										{
											redeemers.RemoveAt(i);
										}
									}
								}	
							}
							// After the gacha-token entries are removed, a popup is opened only if
							// other redeemers remain. The server wait starts from the popup's Open
							// callback.
							if (redeemers.Count > 0)
							{
								WindowManager.WindowInitInfo initInfo = new WindowManager.WindowInitInfo();
								List<List<EB.Sparx.RedeemerItem>> redeemerList = new List<List<EB.Sparx.RedeemerItem>>();
								redeemerList.Add(redeemers);
								SecondaryReward_Popup.InitInfo popupInfo = new SecondaryReward_Popup.InitInfo(redeemerList, SecondaryReward_Popup.RewardType.StoryRaceReward);
								initInfo.data = popupInfo;
								WindowManager.Instance.Open(FastWindowLayer.Popup, "SecondaryRewardInGame_Popup", initInfo, SafeAction.Wrap<WindowManager.WindowInfo>(this, obj =>
								{
									StartCoroutine(WaitForResultsReportedToServer(onFinish));
								}), false);
							}
							else
								StartCoroutine(WaitForResultsReportedToServer(onFinish));
						}
						else
							StartCoroutine(WaitForResultsReportedToServer(onFinish));
					}), false);
				}
				break;
		}
		
	}
	
	/// <summary>
	/// Polls each frame until the screenshot window reaches ANIMATE_OUT, then subscribes
	/// ScreenshotReady and asks the component to take its screenshot.
	/// </summary>
	private IEnumerator WaitToSetCallback(WindowManager.WindowInfo info)
	{
	    while (info.state != WindowManager.WindowInfo.State.ANIMATE_OUT)
		{
			yield return null;
		}

		GameObject handle = info.screenObject;
		Screenshot_Background sb = handle.GetComponent<Screenshot_Background>();
		
		sb.screenshotReady += ScreenshotReady;
		sb.TakeScreenshot = true;
	}

	/// <summary>
	/// Called by Screenshot_Background once its screenshot is ready. It turns off every renderer
	/// under the player and opponent car objects that exist.
	/// </summary>
	private void ScreenshotReady()
	{
		if (RaceManager.Instance != null)
		{
			if (RaceManager.Instance.PlayerCarGameObject != null)
			{
				Renderer[] carRenderers = RaceManager.Instance.PlayerCarGameObject.GetComponentsInChildren<Renderer>();
				foreach (Renderer renderer in carRenderers)
				{
					renderer.enabled = false;
				}
			}
			
			if (RaceManager.Instance.OpponentCarGameObject != null)
			{
                Renderer[] carRenderers = RaceManager.Instance.OpponentCarGameObject.GetComponentsInChildren<Renderer>();
                foreach (Renderer renderer in carRenderers)
                {
                    renderer.enabled = false;
                }
            }
		}
	}

	/// <summary>
	/// The back button acts like a screen tap and advances one stage.
	/// </summary>
	public override void OnBackClicked ()
	{
		ProgressToNextState();
	}

	/// <summary>
	/// Each deferred layout task calls this once. In VS, DisplayRewards and DisplayData each add
	/// one (count 2): the rewards layout brings it to 1 and TryAlignToStats to 0, which then starts
	/// the first state step and base WindowReady.
	/// </summary>
	private void ReportWindowReady()
	{
		_windowReadyDependencies--;
		if (_windowReadyDependencies <= 0)
		{
			ProgressToNextState();
			base.WindowReady();
		}
	}

    void DisplayData()
    {
        // Fills the racer info and times for the chosen layout before stats and rewards, which
        // reuse the same containers.
        switch (_resultsState)
        {
            case ResultsState.VS:
                SetupVsState();
                break;
            case ResultsState.Single:
                SetupSingleState();
                break;
            default:
                EB.Debug.LogError("Missing Implementation for resultsState '{0}'", _resultsState.ToString());
                break;
        }
		DisplayStats();
		DisplayRewards();

		// Hide the standard win/loss labels and display the special labels instead
		string losernName = _userWon ? "LoseLabel" : "WinLabel";
		GameObject losernObj = Util.GetObjectExactMatch(gameObject, losernName);
		losernObj.SetActive(false);
		
		// Display a special label based on the mode (if need be)
		SetResultslabel(_userWon);

		// Only VS has opponent columns to spread apart, so only it waits on TryAlignToStats.
		if (_resultsState == ResultsState.VS)
		{
			_windowReadyDependencies++;
			StartCoroutine(TryAlignToStats());
		}
	}
	
	/// <summary>
	/// Sets text on the visible outcome label. GETAWAY, STREET_TO_GETAWAY and TAKEDOWN get
	/// mode-specific text, and other race types keep the label's existing text. Afterwards, a
	/// "WonRaceLabel" or "LostRaceLabel" race parameter replaces it for the matching outcome.
	/// </summary>
	private void SetResultslabel (bool userWon)
	{
		// Determine which label we should be displaying. We need to use the
		// Results label by default
		switch (RaceManager.Instance.RaceData.RaceType)
		{
			case RaceDB.RACE_TYPE.GETAWAY:
			case RaceDB.RACE_TYPE.STREET_TO_GETAWAY:
				// Display the winner label
				if (_userWon)
				{
					UIUtils.SetLabelContents(gameObject, "WinLabel", "ID_UI_RESULTS_GOT_AWAY");
				}
				else
				{
					UIUtils.SetLabelContents(gameObject, "LoseLabel", "ID_UI_RESULTS_BUSTED");
				}
			break;

			case RaceDB.RACE_TYPE.TAKEDOWN:
				// Display the winner label
				if (_userWon)
				{
					UIUtils.SetLabelContents(gameObject, "WinLabel", "ID_UI_RESULTS_FURIOUS_TAKEDOWN");
				}
				else
				{
					UIUtils.SetLabelContents(gameObject, "LoseLabel", "ID_UI_RESULTS_OPPONENT_ESCAPED");
				}
			break;
		}
		
		// Now we want to check for any OVERRIDE parameters	passed in
		if (_userWon && RaceManager.Instance.RaceData.RaceParameters.HasRaceParam("WonRaceLabel"))
		{
			UIUtils.SetLabelContents(gameObject, "WinLabel", RaceManager.Instance.RaceData.RaceParameters.GetRaceParam<string>("WonRaceLabel"));
		}
		else if (!_userWon && RaceManager.Instance.RaceData.RaceParameters.HasRaceParam("LostRaceLabel"))
		{
			UIUtils.SetLabelContents(gameObject, "LoseLabel", RaceManager.Instance.RaceData.RaceParameters.GetRaceParam<string>("LostRaceLabel"));
		}
	}
	
	/// <summary>
	/// Returns the player car's friendlyName from CarDB. It falls back to the not-applicable ID if
	/// the manager, the recipe or the metadata is missing.
	/// </summary>
	string GetUserCarName()
	{
		// The variable holds a display name or ID despite its name. The opponent version below
		// follows the same rule.
		string carHash = "ID_UI_RESULTS_NOT_APPLICABLE";
		if (RaceManager.Instance != null)
		{
			if (RaceManager.Instance.PlayerCarRecipe != null)
			{				
				CarDB.CarMetaData carMetaData = CarDB.GetCarMetaData(RaceManager.Instance.PlayerCarRecipe.hash);
				if (carMetaData != null)
				{
					carHash = carMetaData.friendlyName;
				}
			}
		}
		return carHash;
	}
	
    string GetOpponentCarName()
	{
		string carHash = "ID_UI_RESULTS_NOT_APPLICABLE";
		if (RaceManager.Instance != null)
		{
            if (RaceManager.Instance.OpponentCarRecipe != null)
            {
				CarDB.CarMetaData carMetaData = CarDB.GetCarMetaData(RaceManager.Instance.OpponentCarRecipe.hash);
				if (carMetaData != null)
				{					
					carHash = carMetaData.friendlyName;
				}
			}
		}
		return carHash;
	}
	
    void SetupSingleState()
	{
		GameObject racersInfo = Util.GetObjectExactMatch(_stateContainer, "RacersInfo");		
		GameObject userInfo = Util.GetObjectExactMatch(racersInfo, "UserInfo");
		
		UIUtils.SetLabelContents(userInfo, "NameLabel", GetLocalUserName());
		UIUtils.SetLabelContents(userInfo, "CarNameLabel", GetUserCarName());
		UIUtils.SetLabelContents(userInfo, "CarPILabel", GetCurrentPlayerPI());
		UIUtils.SetLabelContents(userInfo, "TagLabel", GetPlayerCrewTag());
			
		AlignUIElements nameAlign = Util.FindComponent<AlignUIElements>(userInfo, "NameAlign");
		if (nameAlign != null)
			nameAlign.Reposition();
			
		AlignUIElements carInfoAlign = Util.FindComponent<AlignUIElements>(userInfo, "CarInfoAlign");
		if (carInfoAlign != null)
			carInfoAlign.Reposition();
			
		string userFinishTime = GetUserFinishTime();
		GameObject finishTimeObj = Util.GetObjectExactMatch(_stateContainer, "UserTimeLabel");
		UILabel finishTimeLabel = Util.FindComponent<UILabel>(finishTimeObj);
		
		finishTimeLabel.color = _userWon ? winnerTimeColor : loserTimeColor;
		finishTimeLabel.text = userFinishTime;
		
		AlignUIElements alignX = Util.FindComponentUpwards<AlignUIElements>(finishTimeLabel.gameObject);
		alignX.Reposition();
	}
	
	/// <summary>
	/// When the race does not preset a player car, the PI is taken from the owned active car. If
	/// that yields 0 (preset car, no record or a zero PI), it falls back to _raceData.PlayerPI. It
	/// returns 0 when there is no race data.
	/// </summary>
	int GetCurrentPlayerPI()
	{
		int pi = 0;
		if (_raceData != null)
		{
			if (string.IsNullOrEmpty(_raceData.PlayerCar))
			{
				OwnedCarsManager.CarRecord car = OwnedCarsManager.Instance.GetCar(Profile.Instance.ActiveCarId);
				if (car != null)
				{
					pi = car.pi;
				}
			}
			
			if (pi == 0)
				pi = _raceData.PlayerPI;
		}
		
		return pi;
	}

	int GetOpponentPI()
	{
		int pi = 0;
		if (_raceData != null)
		{
			pi = _raceData.OpponentPI;
		}
		
		return pi;
	}
	
	string GetLocalUserName()
	{
		return Setup.Instance.GetLocalUserNameShort();
	}

	/// <summary>
	/// Returns the current alliance tag with a trailing dot (e.g. "ABC."), or an empty string when
	/// there is no alliance data or alliance.
	/// </summary>
	string GetPlayerCrewTag()
	{
		EB.Sparx.AlliancesDB allianceInfo = EB.Sparx.Hub.Instance.AlliancesManager.DB;
		
		if (allianceInfo != null)
		{
			EB.Sparx.Alliance currentAlliance = allianceInfo.currentAlliance;
				
			if (currentAlliance != null)
			{
				return currentAlliance.tag + ".";
			}
		}
		
		return string.Empty;
	}
	
	/// <summary>
	/// Same format as the player tag, using RankedRacesManager's opponent. It is empty when any
	/// part is missing or the tag is empty.
	/// </summary>
	string GetOpponentCrewTag()
	{
		if (RankedRacesManager.Instance != null && RankedRacesManager.Instance.Opponent != null && !string.IsNullOrEmpty(RankedRacesManager.Instance.Opponent.crewTag))
		{
			return RankedRacesManager.Instance.Opponent.crewTag + ".";
		}
		
		return string.Empty;
	}
	
	string GetUserFinishTime()
	{
		string userTime = "ID_UI_RESULTS_NOT_APPLICABLE";
		if (RaceManager.Instance != null && RaceManager.Instance.LocalPlayerController != null)
		{
			float finishTime = RaceManager.Instance.LocalPlayerController.FinishTime;
            // A zero finish time falls back to TotalRaceTime, so the user always gets a formatted
            // time whenever the controller exists.
            if (finishTime == 0)
            {
                // The race ended because both player's finish times were set to 0. This mainly
                //  happens during practice, which is only measured by the total race time.
                finishTime = RaceManager.Instance.LocalPlayerController.TotalRaceTime;
            }
			userTime = EB.Localizer.FormatMilliSecondsTime(finishTime);
		}
		
		return userTime;
	}

    string GetOpponentFinishTime()
    {
        string opponentTime = "ID_UI_RESULTS_NOT_APPLICABLE";
        if (RaceManager.Instance != null && RaceManager.Instance.OpponentPlayerController != null)
        {
            float finishTime = RaceManager.Instance.OpponentPlayerController.FinishTime;
            // Unlike the user's time, a zero opponent time has no fallback and leaves the
            // not-applicable ID.
            if (finishTime != 0)
            {
                opponentTime = EB.Localizer.FormatMilliSecondsTime(finishTime);
            }
        }

        return opponentTime;
    }
	
    void SetupVsState()
    {
		GameObject racersInfo = Util.GetObjectExactMatch(_stateContainer, "RacersInfo");
        GameObject opponentInfo = null;
        GameObject userInfo = null;
		
		// Missing layout objects are logged and skipped rather than thrown on, so the screen still
		// opens with partial content.
		if (racersInfo != null)
		{
			opponentInfo = Util.GetObjectExactMatch(racersInfo, "OpponentInfo");
        	userInfo = Util.GetObjectExactMatch(racersInfo, "UserInfo");
		}
		else
		{
			EB.Debug.LogError("No RacersInfo Found! Result screen will not function properly");
		}
		
        if (userInfo != null)
        {
			UIUtils.SetLabelContents(userInfo, "CarNameLabel", GetUserCarName());
			UIUtils.SetLabelContents(userInfo, "NameLabel", GetLocalUserName());
			UIUtils.SetLabelContents(userInfo, "CarPILabel", GetCurrentPlayerPI());
			UIUtils.SetLabelContents(userInfo, "TagLabel", GetPlayerCrewTag());
			
			AlignUIElements nameAlign = Util.FindComponent<AlignUIElements>(userInfo, "NameAlign");
			if (nameAlign != null)
				nameAlign.Reposition();
			
			AlignUIElements carInfoAlign = Util.FindComponent<AlignUIElements>(userInfo, "CarInfoAlign");
			if (carInfoAlign != null)
				carInfoAlign.Reposition();
        }
		else
		{
			EB.Debug.LogError("No UserInfo Found! Result screen will not function properly");
		}
		
        //OpponentInfo
        if (opponentInfo != null)
        {
			UIUtils.SetLabelContents(opponentInfo, "NameLabel", RaceManager.Instance.OpponentName);
			UIUtils.SetLabelContents(opponentInfo, "TagLabel", GetOpponentCrewTag());
			UIUtils.SetLabelContents(opponentInfo, "CarNameLabel", GetOpponentCarName());			

			// PVP and CREW_BATTLE hide the opponent's PI label and PI icon after the value is set.
			bool isLocalPvp = false;
			switch(_raceMode)
			{
				case RaceDB.RACE_CATEGORY.PVP:
				case RaceDB.RACE_CATEGORY.CREW_BATTLE:
					isLocalPvp = true;
					break;
				default:
					isLocalPvp = false;
					break;
			}
			
			UIUtils.SetLabelContents(opponentInfo, "CarPILabel", GetOpponentPI());

			// We need to disable the Race Value & Icon 
			if (isLocalPvp)
			{
				GameObject racePIRoot = Util.GetObjectExactMatch(opponentInfo, "CarPILabel");
				if (racePIRoot != null)
					NGUITools.SetActive(racePIRoot, false);

				GameObject racePIIcon = Util.GetObjectExactMatch(opponentInfo, "PIIcon");
				if (racePIIcon != null)
					NGUITools.SetActive(racePIIcon,false);
			}
			
			AlignUIElements nameAlign = Util.FindComponent<AlignUIElements>(opponentInfo, "NameAlign");
			if (nameAlign != null)
				nameAlign.Reposition();
			
			AlignUIElements carInfoAlign = Util.FindComponent<AlignUIElements>(opponentInfo, "CarInfoAlign");
			if (carInfoAlign != null)
				carInfoAlign.Reposition();
        }
        else
        {
			EB.Debug.LogError("No OpponentInfo Found! Result screen will not function properly");
        }

		string userFinishTime = GetUserFinishTime();
		GameObject finishTimeObj = Util.GetObjectExactMatch(_stateContainer, "UserTimeLabel");
		if (finishTimeObj != null)
		{
			UILabel finishTimeLabel = Util.FindComponent<UILabel>(finishTimeObj);
			if (finishTimeLabel != null)
			{
				finishTimeLabel.color = _userWon ? winnerTimeColor : loserTimeColor;
				finishTimeLabel.text = userFinishTime;
			}
		}
		
		string oppFinishTime = GetOpponentFinishTime();
		UILabel oppFinishTimeLabel = Util.FindComponentUnder<UILabel>(_stateContainer, "OpponentTimeLabel");
		if (oppFinishTimeLabel != null)
		{
			// Colours are mirrored: the opponent gets the winner colour exactly when the user
			// lost.
			oppFinishTimeLabel.color = _userWon ? loserTimeColor : winnerTimeColor;
			oppFinishTimeLabel.text = oppFinishTime;
		}
    }
	
	/// <summary>
	/// Polls each frame while the "FinishTimeLabel" text still starts with "ID_", so alignment and
	/// the readiness report wait for that text to change.
	/// </summary>
	IEnumerator TryAlignToStats()
	{
		while(UIUtils.GetLabelContents(_stateContainer, "FinishTimeLabel").StartsWith("ID_"))
			yield return null;
		
		AlignToStats();
		ReportWindowReady();
	}
	
	/// <summary>
	/// Places user-side objects at -alignX and opponent-side objects at +alignX, keeping their y
	/// and z. For example, a widest stat label of 143.6 px rounds to 144, halves to 72 and adds
	/// padding 10, giving x = -82 and +82.
	/// </summary>
	void AlignToStats()
	{
		float maxStatWidth = 0;
		
		// Find the maximum size of any of the stats - that's the size each section needs to be
		foreach (GameObject statContainer in _statContainers)
		{
			UILabel statLabel = Util.FindComponentUnder<UILabel>(statContainer, "StatLabel");
			
			maxStatWidth = Mathf.Max(maxStatWidth, statLabel.printedSize.x);
		}
		
		int padding = 10;
		// Integer division after rounding, so odd widths lose half a pixel (145 gives 72).
		int alignX = Mathf.RoundToInt(maxStatWidth) / 2 + padding;
			
		List<GameObject> usersToAlign = new List<GameObject>();
		List<GameObject> opponentsToAlign = new List<GameObject>();
		
		usersToAlign.Add(Util.GetObjectExactMatch(_stateContainer, "UserTimeLabel"));
		usersToAlign.Add(Util.GetObjectExactMatch(_stateContainer, "UserInfo"));
		usersToAlign.AddRange(Util.GetObjects(_stateContainer, "UserAlign"));
		
		opponentsToAlign.Add(Util.GetObjectExactMatch(_stateContainer, "OpponentTimeLabel"));
		opponentsToAlign.Add(Util.GetObjectExactMatch(_stateContainer, "OpponentInfo"));
		opponentsToAlign.AddRange(Util.GetObjects(_stateContainer, "OpponentValueLabel"));

		foreach (GameObject go in usersToAlign)
		{
			Vector3 pos = go.transform.localPosition;
			pos.x = -alignX;
			go.transform.localPosition = pos;
		}
		
		foreach (GameObject go in opponentsToAlign)
		{
			Vector3 pos = go.transform.localPosition;
			pos.x = alignX;
			go.transform.localPosition = pos;
		}
	}

	void DisplayStats()
	{
		// Stats are chosen by race type: DRAG shows 0-60 then launch reaction, STREET shows
		// launch, 0-60 and average speed, STATHAM shows average speed, and DRIFT and other types
		// show none.
		int statIdx = 0;
		List<Stat> displayStats = new List<Stat>();
		
		if (RaceManager.Instance.LocalPlayerController != null)
		{
			switch(_raceType)
			{
			case RaceDB.RACE_TYPE.DRAG:			
				displayStats.Add(GenerateZeroToSixtyStat());
				displayStats.Add(GenerateLaunchReactionTimeStat());
				break;
			
			case RaceDB.RACE_TYPE.DRIFT:
				break;
			
			case RaceDB.RACE_TYPE.STREET:
				displayStats.Add(GenerateLaunchReactionTimeStat());
				displayStats.Add(GenerateZeroToSixtyStat());
				displayStats.Add(GenerateAverageSpeedStat());
				break;
			
			case RaceDB.RACE_TYPE.STATHAM:
				displayStats.Add(GenerateAverageSpeedStat());
				break;
			
			default:
				break;
			}
		}
		
		// Stats beyond the number of containers are dropped, and each container left over is
		// hidden below.
		foreach (Stat stat in displayStats)
		{
			if (statIdx < _statContainers.Count)
			{
				DisplayStat(_statContainers[statIdx], stat);
				statIdx++;
			}
		}
		
		for(int i=statIdx; i<_statContainers.Count; i++)
		{
			_statContainers[i].SetActive(false);
		}
		
		// ReAlign the stat icons
		GameObject statsRoot = Util.GetObjectExactMatch(gameObject, "Stats");
		AlignUIElements statsAlign = Util.FindComponent<AlignUIElements>(statsRoot);
		if (statsAlign != null)
		{
			statsAlign.Reposition();
		}
	}
	
	// A stat is made up of two columns, a difference to telling the player who has the better val, and the colors of those columns
	void DisplayStat(GameObject container, Stat stat)
	{
		// A null container leaves the stat undisplayed without error.
		if (container != null)
		{
			container.SetActive(true);
			
			GameObject statNameObj = Util.GetObjectExactMatch(container, "StatLabel");
			UILabel statNameLabel = Util.FindComponent<UILabel>(statNameObj);
			statNameLabel.text = stat.displayName;
			
			GameObject newRecordIndicator = Util.GetObjectExactMatch(container, "NewRecordIcon");
			
			// An empty user value hides the new-record icon and leaves the value label as it was.
			if (!string.IsNullOrEmpty(stat.displayUserVal))
			{
				GameObject userValObj = Util.GetObjectExactMatch(container, "UserValueLabel");
				UILabel userValLabel = Util.FindComponent<UILabel>(userValObj);
				
				userValLabel.color = stat.displayUserColor;
				userValLabel.text = stat.displayUserVal;
				
				newRecordIndicator.SetActive(stat.isNewRecord);
				
				AlignUIElements x = Util.FindComponent<AlignUIElements>(container);
				if (x) x.Reposition();
			}
			else
			{
				newRecordIndicator.SetActive(false);
			}
			
			// The opponent label is only written when there is a value, so Single stats without
			// one keep whatever the label held.
			if (!string.IsNullOrEmpty(stat.displayOpponentVal))
			{
				GameObject opponentValObj = Util.GetObjectExactMatch(container, "OpponentValueLabel");
				UILabel opponentValLabel = Util.FindComponent<UILabel>(opponentValObj);

				opponentValLabel.color = stat.displayOpponentColor;
				opponentValLabel.text = stat.displayOpponentVal;
			}
		}
	}
	
	/// <summary>
	/// Fills reward columns left to right in the fixed order xp, up, sc, hc, skipping any amount of
	/// zero or less. For example, xp 50 and sc 200 fill columns 0 and 1 and hide the rest. Layout
	/// is finished two frames later through CompleteRewardsSetup.
	/// </summary>
	void DisplayRewards()
	{
		// Find the column
		GameObject rewardsContainer = Util.GetObjectExactMatch(gameObject, "RewardsHorizontalAlign");
		_rewardsColumns = Util.GetSortedChildren(rewardsContainer, "RewardsColumn");
		GameObject rewardsTitleColumn = Util.GetObjectExactMatch(rewardsContainer, "RewardsTitleColumn");
		
		int currentColumn = 0;

		// Bonus multiplier (check for active visual upgrades):
		float bonusMult = 1.0f;
		VisualUpgrades.StyleBonusManager.StyleBonusLevelInfo styleBonus = null;
		if (RaceManager.Instance != null && RaceManager.Instance.LocalPlayerController != null)
		{				
			// Only xp is passed this multiplier. The other columns pass their own multipliers,
			// which are all 1.0 below, so every amount is shown as the server sent it.
			bonusMult = RaceManager.Instance.LocalPlayerController.BonusMuliplier;
			
			OwnedCarsManager.CarRecord carRecord = OwnedCarsManager.Instance.GetCar(Profile.Instance.ActiveCarId);
			if (carRecord != null)
				styleBonus = VisualUpgrades.StyleBonusManager.Instance.GetActiveStyleBonus(carRecord);
		}
		
		// Multipliers
		float upMult = 1.0f;
		float scMult = 1.0f;
		float hcMult = 1.0f;
		float rpMult = 1.0f;
		float voMult = 1.0f;
		
		// Display all the rewards
		if ((RaceManager.Instance != null) && (RaceManager.Instance.LastRaceRewards != null))
		{
			RaceDBSparxAPI.RaceRewards rewards = RaceManager.Instance.LastRaceRewards;
			
			// We add the resource types to a list so we can align the cash/coins
			// (or whatever) with the audio cue on the SFX track
			_rewardResourceTypes = new List<string>();
			
			// Add XP Reward (no multiplier is factored in here)
			float xpReward = rewards.xp;
			
			// If this equals 0, we don't want to display this
			if (xpReward > 0)
			{
				string xpBonus = string.Empty;
				// The style-bonus text appears in Label1 only when the player won and the active
				// car has a style bonus.
				if (styleBonus != null && _userWon) // Only if we won
					xpBonus = styleBonus.LocalizePrize("xp");
				
				DisplayReward(_rewardsColumns[currentColumn], 
					xpReward.ToString(), 
					xpBonus, 
					"xp",
					"Icon_XP",
					bonusMult,
					0);
				currentColumn++;
			}

			// Add AP Reward
			float upReward = rewards.upgradePoints;
			upReward *= upMult;
			
			// If this equals 0, we don't want to display this
			if (upReward > 0)
			{
				string upBonus = string.Empty;
				if (styleBonus != null && _userWon) // Only if we won
					upBonus = styleBonus.LocalizePrize("up");
				
				DisplayReward(_rewardsColumns[currentColumn],
					upReward.ToString(), 
					upBonus, 
					"up",
					"Icon_Upgrade_Mid",
					upMult,
					0);
				currentColumn++;
			}
			
			// Add TC Reward
			float tcReward = rewards.softCurrency;
			tcReward *= scMult;
			
			// If this equals 0, we don't want to display this
			if (tcReward > 0)
			{
				string tcBonus = string.Empty;
				if (styleBonus != null && _userWon) // Only if we won
					tcBonus = styleBonus.LocalizePrize("sc");
				
				DisplayReward(_rewardsColumns[currentColumn],
					tcReward.ToString(),
					tcBonus,
					"sc",
					"Icon_SC_Mid",
					scMult,
					0);
				currentColumn++;
			}
			
			// Add BN Reward
			float bnReward = rewards.hardCurrency;
			bnReward *= hcMult;
			
			// If this equals 0, we don't want to display this
			if (bnReward > 0)
			{
				string bnBonus = string.Empty;
				if (styleBonus != null && _userWon) // Only if we won
					bnBonus = styleBonus.LocalizePrize("hc");
				
				DisplayReward(_rewardsColumns[currentColumn],
					bnReward.ToString(),
					bnBonus,
					"hc",
					"Icon_HC_Mid",
					hcMult,
					0);
				currentColumn++;
			}
			
			// Not assigned when there are no rewards, so it stays 0 and OnColumnTransitionInStart
			// plays no transition sounds.
			_numUsedRewardItems = currentColumn;
		}
		
		// Hide remaining reward items
		for (int i = currentColumn; i < _rewardsColumns.Count; i++)
		{
			_rewardsColumns[i].SetActive(false);
		}

		// The labels are placed after the reward sections are revealed in the
		// hierarchy, so we need to skip frames here before they can be aligned.
		_windowReadyDependencies++;

		// NEXT FRAME
		Coroutines.NextFrame(SafeAction.Wrap(this, () =>
		{
			// NEXT FRAME AGAIN 
			Coroutines.NextFrame(SafeAction.Wrap(this, () =>
			{
				CompleteRewardsSetup(rewardsContainer, rewardsTitleColumn, currentColumn, _rewardsColumns);
			}));
		}));
	}
	
	/// <summary>
	/// Repositions the rewards row once the columns have settled, then releases one readiness
	/// dependency.
	/// </summary>
	void CompleteRewardsSetup(GameObject rewardsContainer, GameObject rewardsTitleColumn, int currentColumn, List<GameObject> rewardsColumns)
	{
		AlignUIElements x = Util.FindComponent<AlignUIElements>(rewardsContainer);
		x.Reposition();
		
		ReportWindowReady();
	}
	
	/// <summary>
	/// Fills one reward column: it records the resource type for the audio cues, renames the
	/// instance to its prefab name plus "_" and the type (e.g. "..._sc"), and sets the amount,
	/// bonus text, currency title and icon.
	/// </summary>
	void DisplayReward(GameObject container, string reward0, string reward1, string resourceType, string spriteName, float multiplier, int activeColumn)
	{
		_rewardResourceTypes.Add(resourceType);
		container.SetActive(true);
		SharedComponentInstance instance = Util.FindComponent<SharedComponentInstance>(container);
		instance.name = instance.prefab.name + "_" + resourceType;

		UIUtils.SetLabelContents(container, "Label0", reward0);
		UIUtils.SetLabelContents(container, "Label1", reward1);
		
		UIUtils.SetLabelContents(container, "TitleLabel", FastUtils.GetCurrencyLocStringForResource(resourceType) );

		UILabel x = Util.FindComponentUnder<UILabel>(container, "Label0");
		x.text = reward0;
		
		// Every caller passes 0, so the amount label always gets activeRewardColor.
		x.color = activeColumn == 0 ? activeRewardColor : inactiveRewardColor;

		// Now we need to set the icon
		if (!string.IsNullOrEmpty(spriteName))
		{
			UISprite icon = Util.FindComponent<UISprite>(container);
			icon.spriteName = spriteName;
			// Resizes the sprite to its source pixel size after the sprite name changes.
			icon.MakePixelPerfect();
		}
	}

	protected override void InitializeEndPointCalls()
	{	
		StartCoroutine(CheckForRaceResults());
	}

	/// <summary>
	/// Holds the window's endpoint-ready signal until RaceManager reports the results to the
	/// server.
	/// </summary>
	IEnumerator CheckForRaceResults()
	{	
		while(!RaceManager.Instance.ResultsReportedToTheServer)
		{
			yield return null;
		}

		OnEndPointCallsReady();
	}

	void ContinueToFE()
	{
		RaceManager.Instance.QuitAndLoadGarage();
	}

	/// <summary>
	/// Sets the stage to DisplayRewards so ProgressToNextState goes straight to the exit branch
	/// with a race-again finish action. If that branch already ran or taps are blocked, nothing
	/// happens.
	/// </summary>
	void RestartRace()
	{
		_progressState = ProgressState.DisplayRewards;
		ProgressToNextState(SafeAction.Wrap(this, () =>
		{			
			// If the car-condition check passes, the race is reloaded. Otherwise a popup is shown
			// whose button closes the window and returns to the garage.
			if (OwnedCarsManager.Instance != null && OwnedCarsManager.Instance.CheckCurrentCarCondition(0))
			{
				//Ensure the DC camera is disabled,
				//	else the blur fx will be visible to the player over the loading screen (which we're about to open)
				StopDirectorCamera();
						
				//Story races set pause so we need to unpause when playing again
				DirectorInformation.Paused = false;

				//For daily challenges we need reload the current race using the event (if one), and not the category
				Profile.Instance.CurrentRaceId = _raceData.RaceID;
				
				//If it's a grind race, we need to get a new opponent.
				if (RaceManager.Instance.RaceData.RaceCategory == RaceDB.RACE_CATEGORY.RANDOM_GRIND && RaceManager.Instance.HasPlayerWon)
				{
					// A won RANDOM_GRIND replaces the race ID set above with a newly drawn random
					// grind race.
					Profile.Instance.CurrentRaceId = RaceManager.Instance.GetRandomGrindRaceId(true);
				}
					
				RaceManager.Instance.QuitAndReloadRace();
			}
			else
			{
				//Show car condition popup and back to garage
				Generic_Popup.Open("ID_UI_RACE_SELECT_CAR_CONDITION_TITLE", "ID_UI_RACE_AGAIN_CAR_CONDITION_BODY", false, new string[] { "ID_UI_COMMON_OK" },
								SafeAction.Wrap<int>(this, (int btnIdx) =>
								{
									CloseWindow();
									RaceManager.Instance.QuitAndLoadGarage();
								}));
			}
		}));
	}
	
	/// <summary>
	/// Disables the Camera on the scene object named "DC", if both exist.
	/// </summary>
	private void StopDirectorCamera()
	{
		GameObject directorCamera = GameObject.Find("DC");
		if (directorCamera != null)
		{
			Camera director = directorCamera.GetComponent<Camera>();
			if (director != null)
				director.enabled = false;
		}
	}
	
	/// <summary>
	/// Compares the raw AverageSpeed values, but displays AverageSpeedInUserSettingScale with one
	/// decimal and the localized unit. NaN or 0 shows the not-applicable ID.
	/// </summary>
	Stat GenerateAverageSpeedStat()
	{
		Stat retVal = new Stat();
		
		if (RaceManager.Instance.LocalPlayerController != null)
		{
			retVal.userVal = (float) RaceManager.Instance.LocalPlayerController.AverageSpeed;
		}
		
		if (RaceManager.Instance.OpponentPlayerController != null)
		{
			retVal.opponentVal = (float) RaceManager.Instance.OpponentPlayerController.AverageSpeed;
		}

		string units = Localizer.GetString(Options.UseImperial ? "ID_UI_HUD_SPDTYPE_MPH" : "ID_UI_HUD_SPDTYPE_KMH");
				
		retVal.displayName = "ID_UI_RESULTS_AVERAGE_SPEED";
		
		float value = 0;
		if (RaceManager.Instance.LocalPlayerController != null)
		{
			value = RaceManager.Instance.LocalPlayerController.AverageSpeedInUserSettingScale;
		}
		
		// For example, 87.46 is displayed as "87.5" followed by the unit string.
		if (float.IsNaN(value) || value == 0)
			retVal.displayUserVal = "ID_UI_RESULTS_NOT_APPLICABLE";
		else
			retVal.displayUserVal = String.Format("{0:0.0} {1}", value, units);

		if (RaceManager.Instance.OpponentPlayerController != null)
		{
			value = RaceManager.Instance.OpponentPlayerController.AverageSpeedInUserSettingScale;
			
			if (float.IsNaN(value) || value == 0)
				retVal.displayOpponentVal = "ID_UI_RESULTS_NOT_APPLICABLE";
			else
				retVal.displayOpponentVal = String.Format("{0:0.0} {1}", value, units);
		}
		
		if (_resultsState == ResultsState.Single)
			retVal.displayUserColor = winnerStatColor;
		else
		{
			// Higher speed wins. The user also wins when the opponent's value is 0, and the
			// opponent colour is only set when an opponent controller exists. For example, 120 vs
			// 115 makes the user winner and the opponent loser.
			retVal.displayUserColor = (retVal.userVal > retVal.opponentVal || retVal.opponentVal == 0) ? winnerStatColor : loserStatColor;

			if (RaceManager.Instance.OpponentPlayerController != null)
				retVal.displayOpponentColor = (retVal.opponentVal > retVal.userVal) ? winnerStatColor : loserStatColor;
		}
		
		return retVal;
	}
	
	/// <summary>
	/// Uses the 0-60 mph time with imperial units and the 0-100 km/h time otherwise. The label ID
	/// follows the same choice.
	/// </summary>
	Stat GenerateZeroToSixtyStat()
	{
		bool useImperial = Options.UseImperial;
		
		Stat retVal = new Stat();
		retVal.userVal = useImperial ? RaceManager.Instance.LocalPlayerController.ZeroToSixtyTimeMPH : 
			RaceManager.Instance.LocalPlayerController.ZeroToOneHundredTimeKMH;
		
		// PVP and CREW_BATTLE first try the ranked-races opponent value and use the opponent
		// controller only when it is 0.
		if (RaceManager.Instance.RaceData.RaceCategory == RaceDB.RACE_CATEGORY.PVP || RaceManager.Instance.RaceData.RaceCategory == RaceDB.RACE_CATEGORY.CREW_BATTLE)
		{
			// If we're local pvp AND we have the opponent's value in the rankedraces Manager, we should use that instead
			retVal.opponentVal = RankedRacesManager.Instance.OpponentZeroToSixtyTime;
			
			// If that didn't work, use the opponent's data
			if (retVal.opponentVal == 0)
			{
				retVal.opponentVal = useImperial ? RaceManager.Instance.OpponentPlayerController.ZeroToSixtyTimeMPH : 
					RaceManager.Instance.OpponentPlayerController.ZeroToOneHundredTimeKMH;
			}
		}
		else
		{
			retVal.opponentVal = useImperial ? RaceManager.Instance.OpponentPlayerController.ZeroToSixtyTimeMPH : 
				RaceManager.Instance.OpponentPlayerController.ZeroToOneHundredTimeKMH;
		}
				
		retVal.displayName = useImperial ? "ID_UI_RESULTS_0_60_MPH" : "ID_UI_RESULTS_0_100_KMH";
		
		// Zero means no time, so each side shows the not-applicable ID instead of a formatted
		// value.
		string timeString = Localizer.FormatMilliSecondsTime(retVal.userVal);
		if (retVal.userVal == 0)
		{
			retVal.displayUserVal = "ID_UI_RESULTS_NOT_APPLICABLE";
		}
		else
		{
			retVal.displayUserVal = Localizer.Format("ID_UI_RESULTS_UNIT_SECS_SHORT", timeString);
		}
		
		timeString = Localizer.FormatMilliSecondsTime(retVal.opponentVal);
		if (retVal.opponentVal == 0)
		{
			retVal.displayOpponentVal = "ID_UI_RESULTS_NOT_APPLICABLE";
		}
		else
		{
			retVal.displayOpponentVal = Localizer.Format("ID_UI_RESULTS_UNIT_SECS_SHORT", timeString);
		}
		
		if (_resultsState == ResultsState.Single)
		{
			retVal.displayUserColor = winnerStatColor;
		}
		else
		{
			// Lower time wins and zero never wins. For example, user 5200 vs opponent 0 makes the
			// user winner and the opponent loser, and 5200 vs 4800 makes the opponent winner.
			retVal.displayUserColor = (retVal.userVal < retVal.opponentVal || retVal.opponentVal == 0) ? winnerStatColor : loserStatColor;
			retVal.displayOpponentColor = (retVal.opponentVal < retVal.userVal && retVal.opponentVal != 0) ? winnerStatColor : loserStatColor;
		}
		
		return retVal;
	}

	Stat GenerateLaunchReactionTimeStat()
	{
		Stat retVal = new Stat();
		// The stat is the negated StartShiftTime. PVP and CREW_BATTLE opponents take
		// RankedRacesManager's value as stored, without negation.
		retVal.userVal = -(float)(RaceManager.Instance.LocalPlayerController.Stats.StartShiftTime);

		if (RaceManager.Instance.RaceData.RaceCategory == RaceDB.RACE_CATEGORY.PVP || RaceManager.Instance.RaceData.RaceCategory == RaceDB.RACE_CATEGORY.CREW_BATTLE)
		{
			// If we're local pvp AND we have the opponent's value in the rankedraces Manager, we should use that instead
			retVal.opponentVal = RankedRacesManager.Instance.OpponentLaunchReactionTime;
		}
		else
		{
			retVal.opponentVal = -(float) (RaceManager.Instance.OpponentPlayerController.Stats.StartShiftTime);
		}
		
		retVal.displayName = "ID_UI_RESULTS_LAUNCH_REACTION_TIME";
		
		// Always formatted with three decimals and no not-applicable case, so a zero shows as
		// "0.000".
		string timeString = String.Format("{0:0.000}", retVal.userVal);
		retVal.displayUserVal = Localizer.Format("ID_UI_RESULTS_UNIT_SECS_SHORT", timeString);
		
		timeString = String.Format("{0:0.000}", retVal.opponentVal);
		retVal.displayOpponentVal = Localizer.Format("ID_UI_RESULTS_UNIT_SECS_SHORT", timeString);

		if (_resultsState == ResultsState.Single)
		{
			retVal.displayUserColor = winnerStatColor;
		}
		else
		{
			// Lower values win, with zero never winning for the opponent. For example, 0.245 vs
			// 0.310 makes the user winner.
			retVal.displayUserColor = (retVal.userVal < retVal.opponentVal || retVal.opponentVal == 0) ? winnerStatColor : loserStatColor;
			retVal.displayOpponentColor = (retVal.opponentVal < retVal.userVal && retVal.opponentVal != 0) ? winnerStatColor : loserStatColor;
		}
		
		// A negative value overrides the winner or loser colour with earlyStartStatColor, even in
		// the Single layout.
		if (retVal.userVal < 0)
		{
			retVal.displayUserColor = earlyStartStatColor;
		}
		
		if (retVal.opponentVal < 0)
		{
			retVal.displayOpponentColor = earlyStartStatColor;
		}
		
		return retVal;
	}

	/// <summary>
	/// Runs from SetupWindow before the base setup. It caches the race data and locates the
	/// containers that WindowReady and the Display methods use.
	/// </summary>
	void PreDataInitialization()
	{
		_raceData = RaceManager.Instance.RaceData;
		_raceMode = _raceData.RaceCategory;
		_raceType = _raceData.RaceType;

		SetupStateObjects();
		
		GameObject statsContainer = Util.GetObjectExactMatch(_stateContainer, "Stats");
		_statContainers = Util.GetSortedChildren(statsContainer, "Stat");
		
		// Get the UI Transition for the common results-related stuff (e.g. Rewards):
		_uiTransition = Util.FindComponent<UITransition>(gameObject);
		_rewardsContainer = Util.GetObjectExactMatch(gameObject, "Rewards");
	}

	/// <summary>
	/// DRIFT, TAKEDOWN, GETAWAY, STATHAM and STREET_TO_GETAWAY use Single, while DRAG and STREET
	/// use VS. Unknown types log an error and use VS. For example, DRAG shows "State_VS" and hides
	/// "State_Single".
	/// </summary>
	void SetupStateObjects()
	{
		switch(_raceType)
		{
		case RaceDB.RACE_TYPE.DRIFT:
		case RaceDB.RACE_TYPE.TAKEDOWN:
		case RaceDB.RACE_TYPE.GETAWAY:
		case RaceDB.RACE_TYPE.STATHAM:
		case RaceDB.RACE_TYPE.STREET_TO_GETAWAY:
			_resultsState = ResultsState.Single;
			break;
		case RaceDB.RACE_TYPE.DRAG:
		case RaceDB.RACE_TYPE.STREET:
			_resultsState = ResultsState.VS;
			break;
		default:
			EB.Debug.LogError("RACE_TYPE is missing from Results_Screen DisplayData method.");
			_resultsState = ResultsState.VS;
			break;
		}

		ResultsState[] enumValues = Util.GetEnumValues<ResultsState>();
		// Hides every state container except the selected one, so exactly one layout is visible.
		foreach (ResultsState r in enumValues)
		{
			if (r != _resultsState)
			{
				string containerName = "State_" + r.ToString();
				GameObject container = Util.GetObjectExactMatch(gameObject, containerName);
				container.SetActive(false);
			}
		}

		string stateName = "State_" + _resultsState.ToString();
		_stateContainer = Util.GetObjectExactMatch(gameObject, stateName);
		_stateContainer.SetActive(true);
	}

	protected override void SetupWindow()
	{
		PreDataInitialization();
		base.SetupWindow();
	}
	
	/// <summary>
	/// Maps a reward resource type to its sound cue. Unknown types return an empty string, which
	/// makes OnColumnTransitionInEnd play nothing.
	/// </summary>
	string GetAudioCueNameByResourceType(string resourceType)
	{
		string audioCue = string.Empty;
		
		switch (resourceType)
		{
			case "hc":
				audioCue = "ff7_ui_reward_hard_currency";
				break;
			case "sc":
				audioCue = "ff7_ui_reward_coin";
				break;
			case "up":
				audioCue = "ff7_ui_reward_upgrade_point";
				break;
			case "rp":
				audioCue = "ff7_ui_reward_rp_currency";
				break;
			case "xp":
				audioCue = "ff7_ui_xp_bar_fill";
				break;
		}
		
		return audioCue;
	}
	
	// Called via animation
	private void OnColumnTransitionInStart()
	{
		// Plays the transition sound only for columns that hold a reward, i.e. indices below
		// _numUsedRewardItems.
		int currentIndex = _rewardsColumnsStartedTransitioningIn;
		
		if (currentIndex < _numUsedRewardItems)
		{
			UIAudioManager.Instance.PlayAudio("ff7_ui_menu_transition_in", AudioEmitter.PlayMode.Force);
		}
		
		_rewardsColumnsStartedTransitioningIn++;
	}
	
	// Called via animation
	private void OnColumnTransitionInEnd()
	{
		// Plays the cue for the column that just finished, in fill order. For example, with ["xp",
		// "sc"] the first end plays the xp bar sound, the second the coin sound, and later ones
		// nothing.
		int currentIndex = _rewardsColumnsCompletedTransitioningIn;
		
		if (currentIndex < _rewardResourceTypes.Count)
		{
			string resourceType = _rewardResourceTypes[currentIndex];
			string audioCue = GetAudioCueNameByResourceType(resourceType);
		
			if (!string.IsNullOrEmpty(audioCue))
			{
				UIAudioManager.Instance.PlayAudio(audioCue, AudioEmitter.PlayMode.Force);
			}
		}
				
		_rewardsColumnsCompletedTransitioningIn++;
	}
	
	
	/// <summary>
	/// Refreshes the challenge widget with the cached token count. The empty callback is wrapped as
	/// a UI-animation blocker while the refresh runs.
	/// </summary>
	private void DoPrizeTransition()
	{
		if (_challengePrizeProgress != null)
		{
			_challengePrizeProgress.Refresh(_challengeTokenCount, BlockingUiAction.Wrap(this, FastBlockerFlag.UiAnimation, ()=>
			{
			}));
		}
	}
}
