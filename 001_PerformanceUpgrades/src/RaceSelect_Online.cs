/*
 * Runs the ranked online race-select panel. It finds the current elite event and the first PVP
 * race, then shows either a respect-point milestone bar or an elite rank view. Init looks up child
 * objects and wires tap handlers, and only after it has run does OnEnable rebuild the view through
 * RefreshUI. After the screen transitions in, FillProgress animates the bar from the previous RP
 * to the current RP; when the milestone changes, it chains the rank-label intro, a timed wait, and
 * then either a rewards popup or the outro and a refill from zero. RankedRacesManager's PreviousRP
 * and PrevLevelRewards carry progress from one visit to the next.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using StateData = EB.Sparx.EventsEvent.StateData;
using EventState = EB.Sparx.EventsEvent.EventState;
using LeaderboardRank = EB.Sparx.EventsEvent.LeaderboardRank;

public class RaceSelect_Online : RaceSelect_Event_Banner
{
	/// <summary>
	/// Passed to RankedRace_ExpandedDetails_Popup as leaderboardState; the handlers in this class
	/// pass MILESTONE or ELITE.
	/// </summary>
	public enum LeaderboardStates
	{
		MILESTONE,
		FRIENDS,
		ELITE,
		ANIMATING
	}
	
	/// <summary>
	/// Applied to each pooled elite reward item in HandleEliteRewardAssignment.
	/// </summary>
	public Vector3 EliteScrollViewItemScale = new Vector3( 0.75f, 0.75f, 1.0f );
	/// <summary>
	/// How long WaitForOutroRank waits, summed from Time.deltaTime, between the rank-label intro
	/// and the outro or rewards popup.
	/// </summary>
	public float MilestonePrizeShowWaitSeconds;

	/// <summary>
	/// First PVP race found by Init or RefreshRaceData and passed to every RaceSelected call; it
	/// keeps its old value when no PVP race is in the list.
	/// </summary>
	private RaceDB.RaceData _raceData;

	private GameObject _milestoneGroup;
	private GameObject _eliteGroup;

	private UILabel _nextMilestoneLabel;
	private UILabel _timerDescLabel;
	private UILabel _milestoneRewardsLabel;

	/// <summary>
	/// Set when an events refresh has been issued, or when the event was already complete on load,
	/// so OnTimerComplete refreshes at most once until InitializeEvent resets it.
	/// </summary>
	private bool _refreshedEvents;

	private UITransition.Transition _milestoneFill;
	private UITransition.Transition _introRankLabel;
	private UITransition.Transition _outroRankLabel;

	private UISprite _rankLevel;

	/// <summary>
	/// RP above the current band's lower threshold; with the band width and their ratio below,
	/// written by both InitRespect and FillProgress.
	/// </summary>
	private long _progressToNextThreshold;
	private long _totalToNextThreshold;
	private float _progressPercent;
	/// <summary>
	/// Resource category used both to drain level-ups and to filter timeline milestones.
	/// </summary>
	private const string _resourceType = "rp";

	private long _nextThreshold;

	private MilestoneTimeline _milestoneTimeline;
	private GameObject _milestonesCompleteContainer;
	/// <summary>
	/// Set by Init; until then OnEnable does nothing, because the child references are not found
	/// yet.
	/// </summary>
	private bool _initialized;

	protected override string TimerCompleteText { get { return "ID_UI_RACE_SELECT_SERIES_OVER"; } }
	protected override string TimerPendingText	{ get { return "ID_UI_RACE_SELECT_SERIES_STARTING"; } }

	void OnEnable()
	{
		if (_initialized)
		{
			RefreshUI();
		}
	}

	/// <summary>
	/// InitializeEvent runs first so CurrentEvent is settled before the timeline visibility and
	/// race data depend on it. A player who has just turned elite still gets the respect bar, so
	/// the final fill can animate; InitElite clears IsNewlyElite once it shows the elite view.
	/// </summary>
	void RefreshUI()
	{
		InitializeEvent();
		
		if (RankedRacesManager.Instance.IsElite() && !RankedRacesManager.Instance.IsNewlyElite)
		{
			InitElite();
		}
		else
		{
			InitRespect();
		}

		if (_milestoneTimeline != null)
		{
			// The timeline is hidden when there is no event, and it is only rebuilt while it is
			// active.
			NGUITools.SetActive(_milestoneTimeline.gameObject, CurrentEvent != null);
			
			if (NGUITools.GetActive(_milestoneTimeline.gameObject))
			{
				SetupTimeline();
			}
		}

		RefreshRaceData();
	}

	/// <summary>
	/// Called once before use: it runs the base setup, caches child objects found by exact name,
	/// wires the two tap areas, and selects the first PVP race.
	/// </summary>
	public override void Init(
		Window parent, 
		EB.Action<RaceDB.RaceData, Profile.RaceEventMetadata> onRaceSelectedCB, 
		RaceSelect_Screen.SelectionType selectionType,
		EB.Action onTransitionInComplete)
	{
		base.Init(parent, onRaceSelectedCB, selectionType, onTransitionInComplete);

		_initialized = true;
		// InitElite and InitRespect call SetActive on these groups without checking for null, so
		// the prefab needs both AlignGroup and AlignElite.
		_milestoneGroup = EB.Util.GetObjectExactMatch(gameObject, "AlignGroup");
		_eliteGroup = EB.Util.GetObjectExactMatch(gameObject, "AlignElite");
		_milestoneTimeline = EB.Util.FindComponent<MilestoneTimeline>(gameObject);
		_milestonesCompleteContainer = EB.Util.GetObjectExactMatch(gameObject, "EliteRewards");
		
		GameObject timerDescLabel = EB.Util.GetObjectExactMatch(gameObject, "TimerDescLabel");
		if (timerDescLabel != null)
		{
			_timerDescLabel = EB.Util.FindComponent<UILabel>(timerDescLabel);
		}

		GameObject nextMilestoneLabel = EB.Util.GetObjectExactMatch(gameObject, "NextMilestoneLabel");
		if (nextMilestoneLabel != null)
		{
			_nextMilestoneLabel = EB.Util.FindComponent<UILabel>(nextMilestoneLabel);
		}

		GameObject pvpStatusTap = EB.Util.GetObjectExactMatch(gameObject, "MyRankBG");
		if (pvpStatusTap != null)
		{
			// The click goes to whichever object holds the first BoxCollider under MyRankBG, so
			// the tap area is wherever that collider sits.
			BoxCollider col = EB.Util.FindComponent<BoxCollider>(pvpStatusTap);
			GameObject pvpStatusTapClick = col.gameObject;
			if (pvpStatusTapClick != null)
			{
				// A tap on the rank background opens the expanded details on the ELITE
				// leaderboard, seeded with the current milestone; the tap is ignored when there is
				// no event.
				UIEventListener.Get(pvpStatusTapClick).onClick = delegate (GameObject go)
				{
					if(CurrentEvent != null)
					{
						WindowManager.WindowInitInfo popupInit = new WindowManager.WindowInitInfo();
						popupInit.sourceName = "RaceSelect_Online";
						RankedRace_ExpandedDetails_Popup.InitInfo initInfo = new RankedRace_ExpandedDetails_Popup.InitInfo();
						initInfo.leaderboardState = LeaderboardStates.ELITE;
						initInfo.lastRewardedLevel = RankedRacesManager.Instance.GetCurrentMilestone();
						popupInit.data = initInfo;

						WindowManager.Instance.Open(FastWindowLayer.Popup, "RankedRace_ExpandedDetails_Popup", popupInit);
					}
				};
			}
		}

		GameObject milestoneRewardsLabel = EB.Util.GetObjectExactMatch(gameObject, "MilestoneRewardsLabel");
		if (milestoneRewardsLabel != null)
		{
			_milestoneRewardsLabel = EB.Util.FindComponent<UILabel>(milestoneRewardsLabel);

			GameObject pvpRewardsTap = EB.Util.GetObjectExactMatch(gameObject, "ModeBackground");
			if (pvpRewardsTap != null)
			{
				BoxCollider col = EB.Util.FindComponent<BoxCollider>(pvpRewardsTap);
				GameObject pvpRewardsTapClick = col.gameObject;
				if (pvpRewardsTapClick != null)
				{
					// Once the milestone timeline is complete, a tap on the rewards area shows the
					// event's elite prize ranges; before that, it opens the details popup on the
					// MILESTONE leaderboard.
					UIEventListener.Get(pvpRewardsTapClick).onClick = delegate (GameObject go)
					{
						if (CurrentEvent != null)
						{
							if(_milestoneTimeline != null && _milestoneTimeline.IsComplete())
							{
								if(CurrentEvent != null)
								{
									CrewBattleReward_OverPopup.InitInfo initRewardInfo = new CrewBattleReward_OverPopup.InitInfo(
																																CurrentEvent.RankedRanges, 
																																"ID_UI_RANKED_RACES_ELITE_PRIZES");
									WindowManager.Instance.Open(FastWindowLayer.OverPopup, "CrewBattleReward_OverPopup", initRewardInfo);
								}
							}
							else
							{
								WindowManager.WindowInitInfo popupInit = new WindowManager.WindowInitInfo();
								popupInit.sourceName = "RaceSelect_Online"; 
								RankedRace_ExpandedDetails_Popup.InitInfo initInfo = new RankedRace_ExpandedDetails_Popup.InitInfo();
								initInfo.leaderboardState = LeaderboardStates.MILESTONE;
								initInfo.lastRewardedLevel = RankedRacesManager.Instance.GetCurrentMilestone();
								popupInit.data = initInfo;
								WindowManager.Instance.Open(FastWindowLayer.Popup, "RankedRace_ExpandedDetails_Popup", popupInit);
							}
						}                    
					};
				}
			}
		}

		// The first PVP entry in list order wins; its soft-currency and upgrade-point wins fill
		// the rewards panel.
		List<string> idList = RaceDB.GetNextAvailableRaceIDList();

		// find the PVP event data
		foreach(string i in idList)
		{
			RaceDB.RaceData data = RaceDB.GetRaceData(i);
			if (data != null && data.RaceCategory == RaceDB.RACE_CATEGORY.PVP)
			{
				_raceData = data;
				GameObject rewards = EB.Util.GetObjectExactMatch(gameObject, "Rewards");
				if (rewards != null)
				{
					EB.UIUtils.SetLabelContents(rewards, "SoftCurrencyAmount", EB.Localizer.FormatNumber(data.SoftCurrencyWin, true));
					EB.UIUtils.SetLabelContents(rewards, "UpgradePointsAmount", EB.Localizer.FormatNumber(data.UpgradePointsWin, true));

					// Disable hard-currency win
					GameObject hardCurrency = EB.Util.GetObjectExactMatch(rewards, "HardCurrency");
					if (hardCurrency != null)
					{
						NGUITools.SetActive(hardCurrency, false);
					}

					AlignUIElements alignRewards = EB.Util.FindComponent<AlignUIElements>(rewards);
					if (alignRewards != null)
					{
						// Lays the reward entries out again after the hard-currency entry is
						// hidden.
						alignRewards.Reposition();
					}
				}
				RaceSelected(_raceData, new Profile.RaceEventMetadata(CurrentEvent, string.Empty, null));

				break;
			}
		}

		// The elite prize container starts hidden; EnableElitePrizes(true) shows it again.
		if (_milestonesCompleteContainer != null)
		{
			NGUITools.SetActive(_milestonesCompleteContainer, false);
		}

		// Builds the elite prize scroll list; GetElitePrize loads the event itself if CurrentEvent
		// is still null.
		SetElitePrize();
	}

	public override void Show()
	{
		// Set before base.Show, so the race can only be started while an event exists and is
		// running.
		RaceEnabled = CurrentEvent != null && IsCurrentEventRunning();
		
		base.Show();
		
		RaceSelected(_raceData, new Profile.RaceEventMetadata(CurrentEvent, string.Empty, null));

		if (_milestonesCompleteContainer != null)
		{
			NGUITools.SetActive(_milestonesCompleteContainer, false);
		}
	}

	/// <summary>
	/// The fill animates only for non-elite or newly elite players. The intro popup appears once
	/// per profile, and CheckName runs either after that popup's callback or straight away.
	/// </summary>
	protected override void TransitionInComplete()
	{
		if (!RankedRacesManager.Instance.IsElite() || (RankedRacesManager.Instance.IsElite() && RankedRacesManager.Instance.IsNewlyElite))
		{
			FillProgress();
		}

		if (!Profile.Instance.RankedRaceShown)
		{
			Profile.Instance.RankedRaceShown = true;

			WindowManager.Instance.Open(FastWindowLayer.Popup, "RankedRaceIntro_Popup", null, EB.SafeAction.Wrap<WindowManager.WindowInfo>(this, (winInfo) =>
			{
				CheckName();
			}));
		}
		else
		{
			CheckName();
		}
	}

	/// <summary>
	/// Measures RP inside the band of PrevLevelRewards. Example: thresholds 100 and 300, PreviousRP
	/// 150, CurrentRP 250 give a total of 200, a target of 0.75 and a start of 0.25, so the fill
	/// animates from 0.25 to 0.75. With afterRewards the start is forced to 0, which refills the
	/// new band after a rank change.
	/// </summary>
	void FillProgress(bool afterRewards = false)
	{
		// Returns before touching PreviousRP, so the change is still there to animate on a later
		// call.
		if (RankedRacesManager.Instance == null || RankedRacesManager.Instance.PrevLevelRewards == null)
		{
			return;
		}

		// When the player's event is not current, both values count as 0.
		int current = RankedRacesManager.Instance.IsPlayerEventCurrent() ? RankedRacesManager.Instance.CurrentRP : 0;
		int prev = RankedRacesManager.Instance.IsPlayerEventCurrent() ? RankedRacesManager.Instance.PreviousRP : 0;
		
		_progressToNextThreshold = current - RankedRacesManager.Instance.PrevLevelRewards.PreviousResourceThreshold;
		_totalToNextThreshold = RankedRacesManager.Instance.PrevLevelRewards.NextResourceThreshold - RankedRacesManager.Instance.PrevLevelRewards.PreviousResourceThreshold;
		// If both thresholds are equal this is a float division by zero, which gives infinity or
		// NaN rather than throwing.
		_progressPercent = (float)_progressToNextThreshold / _totalToNextThreshold;
		
		float prevProgressToNextThreshold = (float)(prev - RankedRacesManager.Instance.PrevLevelRewards.PreviousResourceThreshold);
		float prevProgressPercent = (float)prevProgressToNextThreshold / _totalToNextThreshold;
		bool progressChanged = current != prev;
		if (afterRewards)
		{
			prevProgressPercent = 0f;
			progressChanged = true;
		}
		
		// Recorded at once, so a repeat call with the same RP sees no change and just sets the
		// fill.
		RankedRacesManager.Instance.PreviousRP = current;

		if (_rankLevel != null)
		{
			if (!progressChanged)
			{
				_rankLevel.fillAmount = _progressPercent;
			}
			else
			{
				// _milestoneFill is cached only by InitRespect; the track is found by this exact
				// name.
				UITransition.Track fillTrack = _milestoneFill.GetTrackWithName("MIlestoneFill");
				// With no track, or no difference to animate, the fill is set directly.
				if (fillTrack != null && prevProgressPercent != _progressPercent)
				{
					fillTrack.StartFloat = prevProgressPercent;
					fillTrack.EndFloat = _progressPercent;
					
					_milestoneFill.Play(EB.SafeAction.Wrap(this, () =>
					{
						// go to next rank if applicable
						if (!afterRewards)
						{
							// A milestone change, or being elite, rolls the rank label over and
							// moves PrevLevelRewards to the new band, so the next
							// FillProgress(true) measures within it.
							if (RankedRacesManager.Instance.GetCurrentMilestone() != RankedRacesManager.Instance.GetPreviousMilestone(true) || RankedRacesManager.Instance.IsElite())
							{
								PlayChangeRankLabel();
								RankedRacesManager.Instance.UpdateCurrentLevelRewards();
								RankedRacesManager.Instance.PrevLevelRewards = RankedRacesManager.Instance.CurrentLevelRewards;
							}
						}
					}));
				}
				else
				{
					_rankLevel.fillAmount = _progressPercent;
				}
			}
		}

		// Runs straight after Play is started, before the completion callback, which assigns
		// PrevLevelRewards again after updating the rewards.
		RankedRacesManager.Instance.PrevLevelRewards = RankedRacesManager.Instance.CurrentLevelRewards;
	}

	/// <summary>
	/// Chain: intro transition, then the label rollover, then the timed wait, then
	/// PlayOutroRankLabel.
	/// </summary>
	void PlayChangeRankLabel()
	{
		_introRankLabel.Play(EB.SafeAction.Wrap(this, () =>
		{
			RollOverRankLabel();
			StartCoroutine(WaitForOutroRank());
		}));
	}

	/// <summary>
	/// Counts frame time rather than yielding a WaitForSeconds; like any Unity coroutine, it stops
	/// if this GameObject is deactivated.
	/// </summary>
	IEnumerator WaitForOutroRank()
	{
		float time = 0;
		while(time < MilestonePrizeShowWaitSeconds)
		{
			time += Time.deltaTime;
			yield return null;
		}
		
		PlayOutroRankLabel();
	}

	void PlayOutroRankLabel()
	{
		// When rewards are pending, the popup path plays the outro after the popup closes; elite
		// players get neither, because RollOverRankLabel has already switched them to the elite
		// view.
		if(!ShowMilestoneRewardsPopup() && !RankedRacesManager.Instance.IsElite())
		{
			_outroRankLabel.Play(EB.SafeAction.Wrap(this, () =>
			{
				FillProgress(true);
			}));
		}
	}

	/// <summary>
	/// Non-elite players see the new current milestone number; elite players have the whole panel
	/// switched by InitElite.
	/// </summary>
	void RollOverRankLabel()
	{
		if (!RankedRacesManager.Instance.IsElite())
		{
			EB.UIUtils.SetLabelContents(gameObject, "RankLabel", RankedRacesManager.Instance.GetCurrentMilestone());
		}
		else
		{
			InitElite();
		}
	}

	/// <summary>
	/// Drains every pending level-up for the rp resource. The null that ends the loop is also
	/// appended, and the null check below skips it. Returns true whenever any reward exists, and
	/// the caller then skips its own outro.
	/// </summary>
	bool ShowMilestoneRewardsPopup()
	{
		// get all outstanding milestone rewards
		List<EB.Sparx.LevelUpNode> newNodes = new List<EB.Sparx.LevelUpNode>();
		EB.Sparx.LevelUpNode next = null;
		do
		{
			next = EB.Sparx.Hub.Instance.LevelRewardsManager.GetNextLevelUp( _resourceType );

			newNodes.Add( next );
		}
		while( next != null );

		// attempt to show rewards popup
		List<EB.Sparx.RedeemerItem> redeemers = new List<EB.Sparx.RedeemerItem>();
		
		for (int idx=0; idx<newNodes.Count; ++idx)
		{
			if (newNodes[idx] != null && newNodes[idx].Rewards.Count > 0)
			{
				newNodes[idx].Rewards.ForEach( r => redeemers.Add( r ) );
			}
		}

		if( redeemers.Count > 0 )
		{
			if (_milestoneTimeline != null)
			{
				// The timeline transitions play first, then the reward popup. Its callback plays
				// the outro and refills from zero, and closing it switches to elite prizes if the
				// timeline is now complete. With no timeline, nothing is shown, but true is still
				// returned.
				_milestoneTimeline.PlayTransitions(EB.SafeAction.Wrap(this, () => 
				{
					WindowManager.WindowInitInfo initInfo = new WindowManager.WindowInitInfo();
					List<List<EB.Sparx.RedeemerItem>> rewards = new List<List<EB.Sparx.RedeemerItem>>();
					rewards.Add( redeemers );
					SecondaryReward_Popup.InitInfo secondaryRewardInitInfo = new SecondaryReward_Popup.InitInfo( rewards, SecondaryReward_Popup.RewardType.LadderMilestone );
					initInfo.data = secondaryRewardInitInfo;

					WindowManager.WindowInfo winInfo = WindowManager.Instance.Open(FastWindowLayer.Popup, "SecondaryReward_Popup", initInfo, EB.SafeAction.Wrap<WindowManager.WindowInfo>(this, (info) =>
					{
						_outroRankLabel.Play(EB.SafeAction.Wrap(this, () =>
						{
							FillProgress(true);
						}));
					}));

					winInfo.AddListenerOnce(WindowManager.WindowInfo.Event.CLICKED_CLOSE_BUTTON, EB.SafeAction.Wrap<WindowManager.WindowInfo>(this, (wi) =>
					{
						if (_milestoneTimeline.IsComplete())
						{
							EnableElitePrizes(true);
						}
					}));
				}));
			}

			return true;
		}
		else
		{
			return false;
		}
	}

	/// <summary>
	/// Keeps the event with the smallest State value; on a tie, the later event in the list
	/// replaces the earlier one.
	/// </summary>
	protected override void InitializeEvent()
	{
		CurrentEvent = null;

		List<EliteEvent> events = EB.Sparx.Hub.Instance.EventsManager.GetAllEvents<EliteEvent>();
		foreach( var e in events )
		{
			if( CurrentEvent == null || CurrentEvent.State >= e.State )
			{
				CurrentEvent = e;
			}
		}

		// An event that is already complete marks the refresh as done, so its timer expiry does
		// not refresh the events again.
		_refreshedEvents = IsCurrentEventComplete();
	}

	/// <summary>
	/// Returns true only when it switched to the elite view. It clears IsNewlyElite so that later
	/// RefreshUI calls go straight to InitElite. A rank of 0 or below shows the dash string ID
	/// instead of a number.
	/// </summary>
	bool InitElite()
	{
		if(RankedRacesManager.Instance.IsElite())
		{
			RankedRacesManager.Instance.IsNewlyElite = false;
			_eliteGroup.SetActive(true);
			_milestoneGroup.SetActive(false);
			_nextMilestoneLabel.gameObject.SetActive(false);

			int eliteRank = RankedRacesManager.Instance.GetEliteRank();
			string rankText = eliteRank > 0 ? eliteRank.ToString() : "ID_UI_COMMON_DASH";
			EB.UIUtils.SetLabelContents(gameObject, "EliteRankLabel", rankText);

			return true;
		}
		return false;
	}

	void InitRespect()
	{
		_eliteGroup.SetActive(false);
		_milestoneGroup.SetActive(true);
		
		// set current rank
		string overallRank = RankedRacesManager.Instance.IsPlayerEventCurrent() ? RankedRacesManager.Instance.GetPreviousMilestone(false).ToString() : "ID_UI_RANKED_RACES_UNRANKED";
		EB.UIUtils.SetLabelContents(gameObject, "RankLabel", overallRank);

		// set previous respect value
		int current = RankedRacesManager.Instance.IsPlayerEventCurrent() ? RankedRacesManager.Instance.PreviousRP : 0;

		Debug.LogWarning("current rp: " + current);

		// Level rewards are loaded lazily; if they are still missing, the bar, the transitions and
		// the next-milestone label are all left as they were.
		if (RankedRacesManager.Instance.CurrentLevelRewards == null)
		{
			RankedRacesManager.Instance.UpdateCurrentLevelRewards();
		}
		
		if (RankedRacesManager.Instance.CurrentLevelRewards == null)
		{
			return;
		}

		_progressToNextThreshold = current - RankedRacesManager.Instance.CurrentLevelRewards.PreviousResourceThreshold;
		_totalToNextThreshold = RankedRacesManager.Instance.CurrentLevelRewards.NextResourceThreshold - RankedRacesManager.Instance.CurrentLevelRewards.PreviousResourceThreshold;
		_progressPercent = (float)_progressToNextThreshold / _totalToNextThreshold;

		// The three transitions are cached only when the RankLevel sprite and a UITransition are
		// both found.
		_rankLevel = EB.Util.FindComponent<UISprite>(gameObject, "RankLevel");
		if (_rankLevel != null)
		{
			_rankLevel.fillAmount = _progressPercent;
			UITransition trans = EB.Util.FindComponent<UITransition>(gameObject);
			if (trans != null)
			{
				_milestoneFill = trans.GetTransition("Milestone");
				_introRankLabel = trans.GetTransition("IntroSetRankLabel");
				_outroRankLabel = trans.GetTransition("OutroSetRankLabel");
			}
		}

		EB.Sparx.LevelMilestoneStatus status = EB.Sparx.Hub.Instance.LevelRewardsManager.MilestoneStatus;
		List<EB.Sparx.LevelMilestone> milestones = status.milestones;

		int next = RankedRacesManager.Instance.GetNextMilestone();
		// A non-positive next milestone hides the label.
		if (next > 0)
		{
			_nextMilestoneLabel.text = EB.Localizer.Format("ID_UI_RACE_NEXT_MILESTONE_REWARD", next);
		}
		else
		{
			_nextMilestoneLabel.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Running shows "ends in", pending shows "starting", and any other case, including no event,
	/// shows "series over".
	/// </summary>
	private void SetTimerLabel()
	{
		if(_timerDescLabel != null)
		{
			if (CurrentEvent != null && IsCurrentEventRunning())
			{
				_timerDescLabel.text = "ID_UI_RACE_SELECT_ENDS_IN";
			}
			else if (CurrentEvent != null && IsCurrentEventPending())
			{
				_timerDescLabel.text = "ID_UI_RACE_SELECT_SERIES_STARTING";
			}
			else
			{
				_timerDescLabel.text = "ID_UI_RACE_SELECT_SERIES_OVER";
			}
		}
	}

	private void InitRaceInfo(RaceDB.RaceData raceData)
	{
		// Race details stay hidden unless the event is running, pending or complete and the race
		// exists and is not disabled.
		bool showInfo = IsCurrentEventRunning() || IsCurrentEventPending() || IsCurrentEventComplete();

		GameObject raceInfo = EB.Util.GetObjectExactMatch(gameObject, "RaceInfo");
		if (showInfo && raceData != null && !raceData.IsDisabled)
		{
			EB.UIUtils.SetLabelContents(raceInfo, "VariantLabel", UITuning.Instance.GetTrackVariantFriendlyName(raceData.SceneVariant));
			EB.UIUtils.SetLabelContents(raceInfo, "CityLabel", raceData.RaceCityLabel);
			EB.UIUtils.SetTextureRef(raceInfo, raceData.RaceCityTexturePath);

			string racerNumbersDisplay = raceData.RaceTypeLabel;
			string raceTypeIcon = raceData.RaceTypeIcon;

			EB.UIUtils.SetLabelContents(raceInfo, "GameModeLabel", racerNumbersDisplay);

			GameObject gameModeIconGO = EB.Util.GetObjectExactMatch(raceInfo, "GameModeIcon");
			UISprite gameModeIconSprite = EB.Util.FindComponent<UISprite>(gameModeIconGO);
			if (gameModeIconSprite != null)
			{
				gameModeIconSprite.spriteName = raceTypeIcon;
			}

			EB.Util.GetObjectExactMatch(raceInfo, "CityLabel").SetActive(true);
			EB.Util.GetObjectExactMatch(raceInfo, "CityTex").SetActive(true);
			EB.Util.GetObjectExactMatch(raceInfo, "DetailsAlign").SetActive(true);
			EB.Util.GetObjectExactMatch(raceInfo, "VariantLabel").SetActive(true);
		}
		else
		{
			EB.Util.GetObjectExactMatch(raceInfo, "CityLabel").SetActive(false);
			EB.Util.GetObjectExactMatch(raceInfo, "CityTex").SetActive(false);
			EB.Util.GetObjectExactMatch(raceInfo, "DetailsAlign").SetActive(false);
			EB.Util.GetObjectExactMatch(raceInfo, "VariantLabel").SetActive(false);
		}
	}

	/// <summary>
	/// Uses the same first-PVP rule as Init, then refreshes the timer text, the race button and the
	/// selection.
	/// </summary>
	private void RefreshRaceData()
	{
		List<string> idList = RaceDB.GetNextAvailableRaceIDList();
		
		// find the PVP event data
		foreach(string i in idList)
		{
			RaceDB.RaceData data = RaceDB.GetRaceData(i);
			if (data != null && data.RaceCategory == RaceDB.RACE_CATEGORY.PVP)
			{
				_raceData = data;
				InitRaceInfo(data);

				break;
			}
		}

		SetTimerLabel();
		
		RaceEnabled = IsCurrentEventRunning();
		RaceSelected(_raceData, new Profile.RaceEventMetadata(CurrentEvent, string.Empty, null));
	}

	/// <summary>
	/// Builds up to three consecutive milestone slots around the player's position, plus a final
	/// slot for the highest milestone.
	/// </summary>
	private void SetupTimeline()
	{
		int previous = RankedRacesManager.Instance.GetPreviousMilestone(false);
		int current = RankedRacesManager.Instance.GetCurrentMilestone();
		int next = RankedRacesManager.Instance.GetNextMilestone();

		EB.Sparx.LevelMilestoneStatus status = EB.Sparx.Hub.Instance.LevelRewardsManager.MilestoneStatus;
		List<EB.Sparx.LevelMilestone> milestones = status.milestones;
		
		List<MilestoneTimelineItem.ItemData> data = new List<MilestoneTimelineItem.ItemData>();

		Dictionary<int, List<EB.Sparx.RedeemerItem>> dNodes = new Dictionary<int, List<EB.Sparx.RedeemerItem>>();

		int maxMilestone = 0;
		int minMilestone = 1;
		int selectedIndex = 0;

		for (int i = 0; i < milestones.Count; i++)
		{
			EB.Sparx.LevelMilestone milestone = milestones[i];
			// Only rp milestones that have a redeemer whose Data does not contain "title" are
			// counted.
			if (milestone.category == _resourceType && milestone.redeemer != null
				&& !milestone.redeemer.Data.Contains("title"))
			{
				// Rewards at the same level are grouped; the max and min levels are updated only
				// the first time a level is seen.
				if (dNodes.ContainsKey(milestone.level))
				{
					dNodes[milestone.level].Add(milestone.redeemer);
				}
				else
				{
					List<EB.Sparx.RedeemerItem> newList = new List<EB.Sparx.RedeemerItem>();
					newList.Add(milestone.redeemer);
					dNodes[milestone.level] = newList;

					if (maxMilestone < milestone.level)
					{
						maxMilestone = milestone.level;
					}

					// Ends up as the last newly seen level at or below current, in list order; it
					// stays 1 if there is none.
					if (current >= milestone.level)
					{
						minMilestone = milestone.level;
					}
				}
			}
		}

		List<int> keys = new List<int>(dNodes.Keys);
		int startIndex = 0;

		// The window starts at current when that milestone was just reached, and otherwise at
		// next.
		if (keys.Contains(current) && current != previous)
		{
			startIndex = current;
		}
		else
		{
			startIndex = next;
		}

		// A start level that is not a key gives IndexOf -1, which clamps to 0.
		int index = Mathf.Max(keys.IndexOf(startIndex), 0);
		bool isEnd = false;
		// Keeps the window clear of the last key. Example: with 6 keys and a start index of 4,
		// index becomes 2 and keys 2 to 4 are shown. With 2 keys, index becomes -2, and the bounds
		// check below leaves only key 0.
		if (index > keys.Count - 4)
		{
			index = keys.Count - 4;
			isEnd = true;
		}
		
		for(int i = 0; i < 3; i++)
		{
			int checkIndex = index + i;
			if (checkIndex >= 0 && checkIndex < keys.Count)
			{
				int key = keys[index + i];
				if (dNodes.ContainsKey(key))
				{
					MilestoneTimelineItem.ItemData itemData = new MilestoneTimelineItem.ItemData(key, key <= current, false, dNodes[key]);
					data.Add(itemData);
				}
			}
		}

		// The highest milestone is always added last, flagged as the final slot.
		if (dNodes.ContainsKey(maxMilestone))
		{
			MilestoneTimelineItem.ItemData itemData = new MilestoneTimelineItem.ItemData(maxMilestone, maxMilestone <= current, true, dNodes[maxMilestone]);
			data.Add(itemData);
		}

		// Once the timeline reports complete, the panel switches to the elite prize view.
		_milestoneTimeline.SetupTimeline(previous, minMilestone, current, next, 
                                           data, isEnd, EB.SafeAction.Wrap(this, () =>
            {
				if (_milestoneTimeline.IsComplete())
				{
					EnableElitePrizes(true);
				}
            }));
	}

	private void SetElitePrize()
	{
		GameObject eliteRewardScrollView = EB.Util.GetObjectExactMatch(gameObject, "EliteRewardScrollView");
		if(eliteRewardScrollView != null)
		{
			DynamicScrollView dsv = EB.Util.FindComponent<DynamicScrollView>(eliteRewardScrollView);
			if(dsv != null)
			{
				// Items are bound lazily through HandleEliteRewardAssignment as the scroll view
				// assigns pooled objects.
				dsv.itemData = GetElitePrize();
				dsv.assignItemData = EB.SafeAction.Wrap<GameObjectItemPool.Item>(this, HandleEliteRewardAssignment);
				dsv.Initialize();
			}
		}
	}

	void HandleEliteRewardAssignment(GameObjectItemPool.Item item)
	{
		PackageDetail pkgDetail = EB.Util.FindComponent<PackageDetail>(item.gameObject);
		
		PackageDetail.ItemData packageItemData = item.data as PackageDetail.ItemData;
		pkgDetail.SetData(packageItemData, true);
		item.gameObject.transform.localScale = EliteScrollViewItemScale;
	}

	/// <summary>
	/// Collects the verified prizes of every ranked range whose Min is 1; returns an empty list
	/// when no event can be found.
	/// </summary>
	private List<PackageDetail.ItemData> GetElitePrize()
	{
		if(CurrentEvent == null)
		{
			InitializeEvent();
		}

		List<PackageDetail.ItemData> eliteItemData = new List<PackageDetail.ItemData>();

		if (CurrentEvent != null)
		{
			for(int i = 0; i < CurrentEvent.RankedRanges.RankedRanges.Count; i++)
			{
				EB.Sparx.EventsEvent.RankedRangesInfo.RankedRange range = CurrentEvent.RankedRanges.RankedRanges[i];
				if (range.Min == 1)
				{
					for (int p = 0; p < range.Prizes.Count; p++)
					{
						EB.Sparx.RedeemerItem rewardItem = range.Prizes[p];
						if (PackageDetail.VerifyRedeemer(rewardItem))
						{
							eliteItemData.Add(new PackageDetail.ItemData(rewardItem));
						}
					}
				}
			}
		}

		return eliteItemData;
	}

	/// <summary>
	/// Toggles between the milestone-rewards view and the elite-prize view: the label text, the
	/// prize container, the description, and the rank badge, which is hidden while enabled.
	/// </summary>
	private void EnableElitePrizes(bool enable)
	{
		if (_milestoneTimeline != null)
		{
			_milestoneTimeline.SetComplete(enable);
		}

		if (_milestoneRewardsLabel != null)
		{
			string newLabel = enable ? "ID_UI_RANKED_RACES_ELITE_PRIZES" :  "ID_UI_RACE_SELECT_MILESTONE_REWARDS";
			_milestoneRewardsLabel.text = newLabel;
		}

		if (_milestonesCompleteContainer != null)
		{
			NGUITools.SetActive(_milestonesCompleteContainer, enable);
		}

		if (CurrentEvent != null)
		{
			GameObject descriptionLabel = EB.Util.GetObjectExactMatch(gameObject, "LongDescriptionLabel");

			if (descriptionLabel != null)
			{
				// A null long description is shown as empty text.
				string description = enable ? "ID_UI_RANKED_RACE_ELITE_TOP_PRIZE" : (CurrentEvent.Description.LongDescription != null ? CurrentEvent.Description.LongDescription : string.Empty);
				UILabel dLabel = EB.Util.FindComponent<UILabel>(descriptionLabel);
				if (dLabel != null)
				{
					dLabel.text = description;
				}
			}
		}

		UISprite badgeSprite = EB.Util.FindComponent<UISprite>(gameObject, "RankIcon");
		if (badgeSprite != null)
		{
			badgeSprite.enabled = !enable;
		}
	}

	/// <summary>
	/// Refreshes the events at most once, waits a frame for the new events to exist, then rebuilds
	/// the UI and resumes timer updates.
	/// </summary>
	protected override void OnTimerComplete()
	{
		EB.Debug.Log("OnTimerComplete::Running {0}. Pending {1}. Complete {2}", IsCurrentEventRunning(), IsCurrentEventPending(), IsCurrentEventComplete());
		base.OnTimerComplete();
		
		if (!_refreshedEvents)
		{
			_refreshedEvents = true;
			
			EB.Sparx.Hub.Instance.EventsManager.Refresh( EB.SafeAction.Wrap<bool>(this,	
					(success) =>
			{
				// wait a frame so the new events can be created
				EB.Coroutines.NextFrame(EB.SafeAction.Wrap(this, () =>
				{
					RefreshUI();
					_shouldUpdateTimer = true;
				}));
			}));
		}
	}

	/// <summary>
	/// Visibility here depends only on whether CurrentEvent exists; NoEventContainer is shown in
	/// the opposite case to the rest.
	/// </summary>
	protected override void SetEventState(EventState state)
	{
		GameObject timer = EB.Util.GetObjectExactMatch(gameObject, "Timer");
		if (timer != null)
		{
			NGUITools.SetActive(timer, CurrentEvent != null);
		}

		GameObject timerBg = EB.Util.GetObjectExactMatch(gameObject, "TimerBG");
		if (timerBg != null)
		{
			NGUITools.SetActive(timerBg, CurrentEvent != null);
		}

		GameObject bottom = EB.Util.GetObjectExactMatch(gameObject, "Bottom");
		if (bottom != null)
		{
			NGUITools.SetActive(bottom, CurrentEvent != null);
		}

		GameObject moreBG = EB.Util.GetObjectExactMatch(gameObject, "MilestoneRewardsLabel");
		if (moreBG != null)
		{
			NGUITools.SetActive(moreBG, CurrentEvent != null);
		}

		GameObject moreText = EB.Util.GetObjectExactMatch(gameObject, "OpenIconLabel");
		if (moreText != null)
		{
			NGUITools.SetActive(moreText, CurrentEvent != null);
		}

		GameObject noEvent = EB.Util.GetObjectExactMatch(gameObject, "NoEventContainer");
		if (noEvent != null)
		{
			NGUITools.SetActive(noEvent, CurrentEvent == null);
		}

		GameObject mask = EB.Util.GetObjectExactMatch(gameObject, "RankIcon");
		if (mask != null)
		{
			NGUITools.SetActive(mask, CurrentEvent != null);
		}

		GameObject descriptionLabel = EB.Util.GetObjectExactMatch(gameObject, "LongDescriptionLabel");
		if (descriptionLabel != null)
		{
			NGUITools.SetActive(descriptionLabel, CurrentEvent != null);
		}
	}
}
