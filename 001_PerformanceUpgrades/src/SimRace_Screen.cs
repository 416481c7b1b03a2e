using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EB;
using EB.Sparx;
using EB.Sequence;

/// <summary>
/// The player runs a SimRace.
/// </summary>
public class SimRace_Screen : Window
{

	/// <summary>
	/// All the data that is being passed to the next screen (Results).
	/// </summary>
	public class ResultsInfo
	{
		public RaceDB.RaceData data;
		public bool won;
		public RaceDBSparxAPI.RaceRewards raceRewards;
		public RankedRacesManager.OpponentInfo OpponentInfo;
	}
	
	
	private const float STARTRACE = -314;
	private const float ENDRACE = 250;
	private const int MAXANIM = 1;


	// Message state that controls what go into the middle messages
	private enum MessageStateEnum
	{
		None,    // The none message state
		Full,    // The middle message is nos full
		Used,    // The middle message is nos used
		Over     // The final message is presented.
	}

	private MessageStateEnum[] messageState = new MessageStateEnum[2] { MessageStateEnum.None, MessageStateEnum.None };
	
	// The animation names the players and the opponent should play
	private	string winPlayerAnimName = string.Empty;
	private	string losePlayerAnimName = string.Empty;
	private	string winOpponentAnimName = string.Empty;
	private	string loseOpponentAnimName = string.Empty;

	// Check if the player has won or not
	private bool won;

	// If the player has won, these are their rewards
	private RaceDBSparxAPI.RaceRewards raceRewards;

	// Percentage traveled
	private int percent;

	// Percentage label that shows up in the top right
	private UILabel percentLabel;

	// If racing or not
	private bool racing;

	// Race Database Data
	private RaceDB.RaceData _raceData;

	// all the gameobjects
	private GameObject playerInfo;
	private GameObject opponentInfo;
	private GameObject raceProgressBar;
	private GameObject raceCountDown;
	private GameObject raceCountDown_3;
	private GameObject raceCountDown_2;
	private GameObject raceCountDown_1;
	private GameObject raceCountDown_GO;
	private UIWidget raceCountDown_3Widget;
	private UIWidget raceCountDown_2Widget;
	private UIWidget raceCountDown_1Widget;
	private UIWidget raceCountDown_GOWidget;
	private UISlider raceProgressBarUISlider;

	// Player info
	private SimRacePlayerInfo simRacePlayerInfo;

	// Opponent info
	private SimRaceOpponentInfo simRaceOpponentInfo;

	// Check whether or not the data is valid, e.g. the callback didn't fail in some way
	private bool dataValid = false;

	private AudioEmitter _audioEmitter;
	public AudioEvent _raceCountdown;
	public AudioEvent _raceGO;
	public AudioEvent _nosButton;
	public AudioEvent _nosFull;
	
	/// <summary>
	/// Called when the object awakens. Enables the mission point listener.
	/// </summary>
	private void Awake()
	{
		if(MissionPointHelper.Instance != null)
		{
			MissionPointHelper.Instance.SetMissionPointListener(true);
		}
	}

	/// <summary>
	/// Sets the animation names for the SimRace screen given the race type.
	/// 
	/// </summary>
	/// <param name='raceType'>
	/// The typeof racing entered
	/// </param>
	private void SetAnimNames(string raceType)
	{
		
		string type = string.Empty;
		
		string opponentIndex = "01";
		string playerIndex = "01";
		
		if(raceType == "DRIFT")
		{
			type = "Drift";
			// Drift uses one shared index so the player and the opponent play matching variants;
			// the other types pick each index on its own. With MAXANIM at 1 every index is "01".
			opponentIndex = playerIndex = string.Format("{0:00}", UnityEngine.Random.Range(1,MAXANIM + 1));
		}
		else if(raceType == "STREET")
		{
			type = "Street";
			playerIndex = string.Format("{0:00}", UnityEngine.Random.Range(1,MAXANIM + 1));
			opponentIndex = string.Format("{0:00}", UnityEngine.Random.Range(1,MAXANIM + 1));
		}
		else //DRAG
		{
			type = "Drag";
			playerIndex = string.Format("{0:00}", UnityEngine.Random.Range(1,MAXANIM + 1));
			opponentIndex = string.Format("{0:00}", UnityEngine.Random.Range(1,MAXANIM + 1));
		}
		
		// A win plays the opponent's lose clip and the player's win clip; the Win/Lose names below
		// are the reverse pairing for a loss.
		winOpponentAnimName		= "SimRace" + type + "OpponentLose" + opponentIndex;
		winPlayerAnimName		= "SimRace" + type + "PlayerWin" + playerIndex;
		loseOpponentAnimName	= "SimRace" + type + "OpponentWin" + opponentIndex;
		losePlayerAnimName		= "SimRace" + type + "PlayerLose" + playerIndex;
		
	}
	
	protected override void InitializeEndPointCalls()
	{
		// The base end-point-ready step runs only after the simulated match result has come back.
		RunSimRace(SafeAction.Wrap(this, ()=>{ base.OnEndPointCallsReady(); }));
	}

	 private void RunSimRace(EB.Action OnRaceSimData)
	{
		// A missing race for the current id closes the window, and the ready callback is never
		// called.
		RaceDB.RaceData raceRewardData = RaceDB.GetRaceData(Profile.Instance.CurrentRaceId);

		_raceData = raceRewardData;

		if(raceRewardData == null)
		{
			EB.Debug.LogError("No race data in sim race. Player's race id is {0}", Profile.Instance.CurrentRaceId);
			CloseWindow();
			return;
		}
		
		// Reset before the request so WaitForValidData waits for this result instead of an earlier
		// one.
		dataValid = false;

		MatchManager.Instance.SimulateMatch(raceRewardData.GetRaceMatchType(),Profile.Instance.CurrentRaceId,Profile.Instance.ActiveCarId,
			// this is the closure action.
			BlockingUiAction.Wrap<bool,RaceDBSparxAPI.RaceRewards>(this, FastBlockerFlag.ServerCommunication, (won,raceRewards) =>				
		               { 
						UIUtils.SetLabelContents(this.gameObject, "RaceCityLabel", raceRewardData.RaceCityLabel,true);
			
						var locRaceType = "ID_UI_PRERACE_GAMEMODE_" + raceRewardData.RaceType.ToString().ToUpper();
						UIUtils.SetLabelContents(this.gameObject, "RaceTypeLabel",locRaceType,true);

						SetAnimNames(raceRewardData.RaceType.ToString().ToUpper());					
						// Remove Grind Tokens from the rewards
						if(raceRewards!=null)
						{							
							// Iterates backwards so removing an entry does not shift the indexes
							// still to be visited; a forward loop would skip the item after each
							// removal.
							for(int i=raceRewards.Redeemers.Count-1;i>=0;i--)						
							{								
								var item = raceRewards.Redeemers[i];
								if(item.Type == "gs" && item.Data == "grind_token")
									raceRewards.Redeemers.Remove(item);
							}
						}						

						if (won)
						{
							if (raceRewardData.RaceCategory == RaceDB.RACE_CATEGORY.STORY)
							{
								Progression.Instance.LastWonStoryRaceID = raceRewardData.RaceID;
								Profile.Instance.PlayedStoryTimelineTransition = false;
							}
							else if (raceRewardData.RaceCategory == RaceDB.RACE_CATEGORY.GRIND)
							{
								Profile.Instance.PlayedChallengeTransition = false;
							}
						}

						HaveValidData(won,raceRewards);
	
						if(OnRaceSimData!=null)
							OnRaceSimData();
		               }));		
	}

	protected override void OnIntroTransitionComplete ()
	{		
		// Deactivate the race city label until it can be moved at the end of the intro animation
		EB.Util.GetObjectExactMatch(gameObject, "RaceCityLabel").SetActive(false);

		StartCoroutine(WaitForValidData());
	
	}
	
	/// <summary>
	/// Clears the Nos Full message after a short delay.
	/// 
	/// If another message has replaced it in the meantime, that message stays.
	/// 
	/// </summary>
	/// <param name='isOpponent'>
	/// Is opponent.
	/// </param>
	IEnumerator nosFullStartEnum(int isOpponent)
	{
		yield return new WaitForSeconds(0.8f);
		
		// if the message is still on, remove it. If the message is on, it means that no event has overridden it.
		if(messageState[isOpponent] == MessageStateEnum.Full)
		{
			messageState[isOpponent] = MessageStateEnum.None;
			
			// Opponent nos full message
			if(isOpponent != 0)
			{
				simRaceOpponentInfo.SetNosLabelText(string.Empty);
			}
			else
			{
				simRacePlayerInfo.SetNosLabelText(string.Empty);
			}
		}
	}

	/// <summary>
	/// Clears the nos used message after a short delay.
	/// 
	/// If another message has replaced it in the meantime, that message stays.
	/// NOTE: Only one function should call this id function at a time. Having multiple calls will not work
	/// since you cannot know which one should be replaced by the latest one.
	/// 
	/// </summary>
	/// <param name='isOpponent'>
	/// Is opponent.
	/// </param>
	IEnumerator nosUsedStartEnum(int isOpponent)
	{
		yield return new WaitForSeconds(0.8f);

		// if the message is still on, remove it. If the message is on, it means that no event has overridden it.
		if (messageState[isOpponent] == MessageStateEnum.Used)
		{
			messageState[isOpponent] = MessageStateEnum.None;
			
			if(isOpponent != 0)
			{
				simRaceOpponentInfo.SetNosLabelText(string.Empty);
			}
			else
			{
				simRacePlayerInfo.SetNosLabelText(string.Empty);
			}
		}
	}
	
	protected override void TeardownWindow ()
	{
		if(MissionPointHelper.Instance != null)
		{
			MissionPointHelper.Instance.SetMissionPointListener(false);
		}
		base.TeardownWindow ();

	}

	/// <summary>
	/// Updates the race progress and the nos bars
	/// </summary>
	private void Update()
	{
		if(playerInfo != null)
		{
			if(racing)
			{
				// Percentage is what % of the start/end point the car has traveled to.
				int newPercent = (int)(100.0f * ((playerInfo.transform.localPosition.y -  STARTRACE)/(ENDRACE - STARTRACE)) + 0.5f);
				
				if(newPercent < 0)
				{
					newPercent = 0;
				}
				else if(newPercent > 100)
				{
					newPercent = 100;
				}
				

				// The label, slider and nos meters only refresh when the whole-number percent
				// changes, so nos events fire at most once per percent step. This needs
				// percentLabel: without a RacePercentage object, nothing below ever runs.
				if(newPercent != percent && percentLabel != null)
				{
					percent = newPercent;
					percentLabel.text = Localizer.Format("ID_UI_COMMON_PERCENT", percent);
					raceProgressBarUISlider.sliderValue = (float)percent / 100.0f;
					// Player nos used
					float input = Mathf.Clamp(simRacePlayerInfo.nosLevel, 0, 1);
					simRacePlayerInfo.SetNosBarPercentage(input);
				
					// Nos cycle per car: the meter reaching 1 marks it full; once full, the first
					// drop below 1 counts as nos being used and clears the full flag so the cycle
					// can repeat.
					if(!simRacePlayerInfo.NosFull)
					{
						if(input >= 1.0f)
						{
							simRacePlayerInfo.FillNos();
							messageState[0] = MessageStateEnum.Full;
							
							StartCoroutine(nosFullStartEnum(0));	
						
							simRacePlayerInfo.NosUsed = false;
							_audioEmitter.Play(_nosFull);
						}
					}
					else
					{
						if(!simRacePlayerInfo.NosUsed && input < 1.0f)
						{			
							simRacePlayerInfo.ActivateNos();
							messageState[0] = MessageStateEnum.Used;
							
							StartCoroutine(nosUsedStartEnum(0));
						
							simRacePlayerInfo.NosFull = false;
							_audioEmitter.Play(_nosButton);
						}
					}
				
					// Opponent nos used
					float secondInput = Mathf.Clamp(simRaceOpponentInfo.nosLevel, 0, 1);
					simRaceOpponentInfo.SetNosBarPercentage(secondInput);
				
					if(!simRaceOpponentInfo.NosFull)
					{
						if(secondInput >= 1.0f)
						{
							simRaceOpponentInfo.FillNos();
							messageState[1] = MessageStateEnum.Full;
							
							StartCoroutine(nosFullStartEnum(1));	
		
							
							simRaceOpponentInfo.NosUsed = false;
							_audioEmitter.Play(_nosFull);
						}
					}
					else
					{
						if(!simRaceOpponentInfo.NosUsed && secondInput < 1.0f)
						{	
							simRaceOpponentInfo.ActivateNos();
							messageState[1] = MessageStateEnum.Used;
							
							StartCoroutine(nosUsedStartEnum(1));
		
							
							simRaceOpponentInfo.NosFull = false;
							_audioEmitter.Play(_nosButton);
						}
					}
				}
			}
			
		}
	}
	
	/// <summary>
	/// Start the race after the countdown is complete.
	/// Change the variables to match the result of the race.
	/// </summary>
	IEnumerator StartRaceEnum()
	{
		_audioEmitter.Play(_raceGO);
		Animation oAnimation = EB.Util.FindComponent<Animation>(opponentInfo);
		Animation pAnimation = EB.Util.FindComponent<Animation>(playerInfo);
		
		if(won)
		{
			oAnimation.Play(winOpponentAnimName);
			pAnimation.Play(winPlayerAnimName);
			
			// Play sim race screen win
			UIAudioManager.Instance.PlayAudio("ff7_ui_simrace_win", AudioEmitter.PlayMode.OneShot);
		}
		else
		{
			oAnimation.Play(loseOpponentAnimName);
			pAnimation.Play(losePlayerAnimName);
			
			// Play sim race screen lose
			UIAudioManager.Instance.PlayAudio("ff7_ui_simrace_lose", AudioEmitter.PlayMode.OneShot);

		}
		
		// Results open only after both car animations finish, since the animations act out the
		// race result.
		while(oAnimation.isPlaying || pAnimation.isPlaying)
		{
			yield return null;
		}
		
		// Final message
		simRacePlayerInfo.SetNosLabelText(won ? "ID_UI_PRERESULT_WIN" : "ID_UI_PRERESULT_LOSE");
		messageState[0] = MessageStateEnum.Over;
		
		yield return new WaitForSeconds(1.5f);

		WindowManager.WindowInitInfo initData = new WindowManager.WindowInitInfo();
		
		SimRace_Screen.ResultsInfo info = new SimRace_Screen.ResultsInfo();
		info.won = won;
		info.raceRewards = raceRewards;
		info.data = _raceData;
		initData.data = info;

		// The screen swaps only once the blocker has faded in over 0.15 s, so the change happens
		// behind it.
		bool blockerReady = false;

		FullScreenBlocker.SetColor(Color.clear);
		FullScreenBlocker.Show(0.15f, SafeAction.Wrap(this, ()=>{blockerReady = true;}));
		
		while(!blockerReady)
		{
			yield return null;
		}
		
		WindowManager.Instance.Replace(FastWindowLayer.Screen, "SimRaceResults_Screen",initData);

		yield break;
	}

	/// <summary>
	/// Start the race.
	/// </summary>
	private void StartRace()
	{
		StartCoroutine(StartRaceEnum());
	}
	private IEnumerator CountDownSoundEnum()
	{
		if(_audioEmitter == null || _raceCountdown == null)
		{
			EB.Debug.LogWarning("No AudioEmitter or AudioEvent set!");
			yield break;
		}
		// Countdown imitation
		
		// Needed third countdown start
		yield return new WaitForSeconds(0.8f);
		_audioEmitter.Play(_raceCountdown);
		
		yield return new WaitForSeconds(1f);
		_audioEmitter.Play(_raceCountdown);
		
		yield return new WaitForSeconds(1f);
		_audioEmitter.Play(_raceCountdown);
		yield break;
	}

	private void HaveValidData(bool won, RaceDBSparxAPI.RaceRewards raceRewards)
	{
		this.won = won;
		this.raceRewards = raceRewards;
		dataValid = true;
		
	}
	
	private IEnumerator EasyShake(float wait, float tim, float amount)
	{
		
		float shake = tim;
		float shakeAmount = amount;

		Transform camTransform = EB.Util.FindComponent<Transform>(this.gameObject);

		if(camTransform != null)
		{
			Vector3 originalPos = camTransform.localPosition;


			yield return new WaitForSeconds(wait);
			
			
			while(true)
			{
				// Steps about once per 60 fps frame, moving only along x. The loop ends once the
				// shake time runs out or the transform is destroyed.
				yield return new WaitForSeconds(0.016666668f);
				
				if (camTransform == null)
				{
					yield break;
				}
				
				if (shake > 0)
				{
					camTransform.localPosition = originalPos + UnityEngine.Vector3.right * UnityEngine.Random.Range(-shakeAmount,shakeAmount);
					shake -= 0.016666668f;
				}
				else
				{
					shake = 0.0f;
					camTransform.localPosition = originalPos;
					break;
				}
				
			}
			

			// Puts the transform back at its starting position after the shake.
			camTransform.localPosition = originalPos;
		}
	}

	/// <summary>
	/// Waits for valid race simulation data, sets up the drift arrows,
	/// plays the countdown and then starts the race.
	/// </summary>
	/// <returns>
	/// The for valid data.
	/// </returns>
	private IEnumerator WaitForValidData()
	{
		// Wait for race data to be valid.
		if (!dataValid)
		{
			// Still display a busy blocker so the user knows to wait whilst the stuff happens.
			BusyBlockerManager.Instance.AddBlocker(FastBlockerFlag.ServerTransaction);

			while(!dataValid)
			{
				yield return null;
			}
			
			BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.ServerTransaction);
		}

		SetupArrows(_raceData.RaceType.ToString().ToUpper());
		
			
			UITransition sTransition = EB.Util.FindComponent<UITransition>(this.gameObject);
			sTransition.PlayTransitionByName("Countdown");
			raceCountDown.SetActive(true);
			
			StartCoroutine(CountDownSoundEnum());
			
			// 4.1 s covers the countdown transition; the three beeps start at 0.8 s and are 1 s
			// apart, so the last one plays at 2.8 s.
			yield return new WaitForSeconds(4.1f);

		// set racing to true, indicating that the race has started
		racing = true;
		StartRace();
		
	}
	
	private void SetupArrows(string raceType)
	{
		Animation pAnimation = EB.Util.FindComponent<Animation>(playerInfo);
		
		int[] animArrowPositions = {
			0, // - when the arrows become visible
			96, // - when the left position arrow is in the middle
			192, // - when the middle arrow is in the middle
			288  // - when the right arrow is in the middle
		};
		
		// used to toggle whether or not any arrows are on
		bool arrowsOn = false;
		
		for(int i = 0; i < 4; i++)
		{
			// Add 64 to the animArrowPosition[i] so that you start counting when the arrows become visible
			float samplePosition = (float)(animArrowPositions[i] - (-64)) * 10.0f / 394.0f; // need floats for accuracy

			pAnimation[winPlayerAnimName].time = samplePosition;
			pAnimation[winPlayerAnimName].enabled = true;
			// Samples the win animation at each arrow time only to read the arrow angle the
			// animation sets at that pose; the animation is stopped again straight after.
			pAnimation.Play(winPlayerAnimName, PlayMode.StopAll);
			pAnimation.Sample();
			
			// Get the angle of the arrow
			float angle = simRacePlayerInfo.arrow;
			
			pAnimation.Stop();
			pAnimation[winPlayerAnimName].enabled = false;

			// An angle under 0.5 in size means no arrow at this position. A positive angle shows
			// the right-hand arrow, otherwise the left-hand one.
			if(Mathf.Abs(angle) >= 0.5f)
			{
				if(!arrowsOn)
				{
					EB.Util.GetObjectExactMatch(this.gameObject, "DriftArrows").SetActive(true);

					arrowsOn = true;
				}
				
				// to Left?
				string LeftRight = (angle > 0) ? "R" : "L";
				
				// Get the left animation arrow
				string goName = ("DriftArrow" + string.Format("{0}",i+1) + LeftRight);
				EB.Util.GetObjectExactMatch(this.gameObject, goName).SetActive(true);
			}
		}
		
		// Resets the player to the pose at time 0 so the probing above leaves no visible trace
		// before the race starts.
		pAnimation[winPlayerAnimName].time = 0;
		pAnimation[winPlayerAnimName].enabled = true;
		pAnimation.Sample();
		pAnimation[winPlayerAnimName].enabled = false;
	}

	protected override void WindowReady ()
	{
		base.WindowReady();
		FullScreenBlocker.Hide(0.15f);
	}
	
	#region implemented abstract members of Window

	public override void OnBackClicked ()
	{

	}

	protected override void SetupWindow ()
	{
		base.SetupWindow();
		
		// Find all the objects
		playerInfo = EB.Util.GetObjectExactMatch(this.gameObject, "PlayerInfo");
		opponentInfo = EB.Util.GetObjectExactMatch(this.gameObject, "OpponentInfo");
		raceProgressBar = EB.Util.GetObjectExactMatch(this.gameObject, "RaceProgressBar");
		raceCountDown = EB.Util.GetObjectExactMatch(this.gameObject, "RaceCountDown");
		raceCountDown_3 = EB.Util.GetObjectExactMatch(this.gameObject, "RaceCountDown_3");
		raceCountDown_2 = EB.Util.GetObjectExactMatch(this.gameObject, "RaceCountDown_2");
		raceCountDown_1 = EB.Util.GetObjectExactMatch(this.gameObject, "RaceCountDown_1");
		raceCountDown_GO = EB.Util.GetObjectExactMatch(this.gameObject, "RaceCountDown_GO");
		raceCountDown_3Widget = raceCountDown_3.GetComponent<UIWidget>();
		raceCountDown_2Widget = raceCountDown_2.GetComponent<UIWidget>();
		raceCountDown_1Widget = raceCountDown_1.GetComponent<UIWidget>();
		raceCountDown_GOWidget = raceCountDown_GO.GetComponent<UIWidget>();
		
		// Get the slider for the progress of the race
		raceProgressBarUISlider = EB.Util.FindComponent<UISlider>(raceProgressBar);
		
		// Get the Player Info stuff
		simRacePlayerInfo 	 = EB.Util.FindComponent<SimRacePlayerInfo>(playerInfo);
		
		// Get all the opponent info
		simRaceOpponentInfo = EB.Util.FindComponent<SimRaceOpponentInfo>(opponentInfo);
		
		// Initialize slider to 0 progress
		raceProgressBarUISlider.sliderValue = 0.0f;
		
		raceCountDown_3Widget.alpha = 0.0f;
		raceCountDown_2Widget.alpha = 0.0f;
		raceCountDown_1Widget.alpha = 0.0f;
		raceCountDown_GOWidget.alpha = 0.0f;
		
		UIUtils.SetLabelContents(this.gameObject, "FinishLabel", "ID_UI_SIMRACE_FINISH", true);
		UIUtils.SetLabelContents(this.gameObject, "RaceCountDown_GO", "ID_UI_HUD_GO",true);
		UIUtils.SetLabelContents(this.gameObject, "WinLabel","ID_UI_PRERESULT_WIN",true);
		UIUtils.SetLabelContents(this.gameObject, "LoseLabel","ID_UI_PRERESULT_LOSE",true);
		
		_audioEmitter = GetComponent<AudioEmitter>();
		if(_audioEmitter == null)
		{
			_audioEmitter = gameObject.AddComponent<AudioEmitter>();
		}
		
		// Setup Percentage completed label.
		GameObject percObj = EB.Util.GetObjectExactMatch(this.gameObject, "RacePercentage");
		// Reset here so Update's change check starts from 0%.
		percent = 0;

		if(percObj != null)
		{
			percentLabel = EB.Util.FindComponent<UILabel>(percObj);
			percentLabel.text = Localizer.Format("ID_UI_COMMON_PERCENT", 0);
		}
		
		// Send information about the player to the simracePlayerInfo.
		SimRaceUtils.SetPlayerData(simRacePlayerInfo);
		
		// Setup the opponent info; including third person information.
		SimRaceUtils.SetupOpponentData(simRaceOpponentInfo, _raceData, RankedRacesManager.Instance.Opponent);
		
		// Start moving the text around a bit, to indicate fast moving
		StartCoroutine(EasyShake(0.9f, 0.15f, 3f));
	}

		#endregion
}
