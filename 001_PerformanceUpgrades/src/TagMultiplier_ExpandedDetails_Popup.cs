/*
 * Drives a popup that switches between a milestone view, a friends or crew-contributors view and a
 * leaderboard view for one event. SetupWindow reads the InitInfo passed as window data and looks
 * up child objects by name. It then passes the event's data to the child list scripts, wires the
 * tab, fader and rewards buttons, and fills the points labels before drawing the first view. Each
 * tab click writes a new LeaderboardState into the shared InitInfo and calls UpdateState, which
 * rebuilds visibility, highlights and titles from that state. ShowViewRewards opens a separate
 * rewards popup over this one.
 */
using UnityEngine;
using System;
using EB;
using EB.Sparx;

public class TagMultiplier_ExpandedDetails_Popup : Window
{
	/// <summary>
	/// Passed to the window as its init data; LeaderboardState picks the first view and is then
	/// overwritten by tab clicks, while lastRewardedLevel is not set by the constructor and stays 0
	/// unless the caller assigns it.
	/// </summary>
	public class InitInfo
	{
		public TagMultiplier_ExpandedDetails_Popup.LeaderboardStates	LeaderboardState;
		public EventsEvent												Event;
		public int lastRewardedLevel;

		public InitInfo(TagMultiplier_ExpandedDetails_Popup.LeaderboardStates leaderboardState, EventsEvent tagMultiplierEvent)
		{
			LeaderboardState = leaderboardState;
			Event = tagMultiplierEvent;
		}
	}

	private InitInfo			_initInfo;
	private GameObject			_milestoneScrollView;
	private DynamicScrollView	_milestoneDynamicScrollView;
	private GameObject			_topContendersScrollView;
	private GameObject			_topContributorsScrollView;
	private UIPanel				_topFriendsSoloScrollViewPanel;
	private GameObject			_topCrewsScrollView;
	private GameObject			_tcButton;
	private GameObject			_milestoneButton;
	private GameObject			_friendButton;
	private GameObject			_topContenderCount;
	private GameObject			_topContenderCountLabel;
	private GameObject			_milestonePointsContainer;
	private UILabel				_currentPointsLabel;
	private GameObject			_nextPointsLabelObj;
	private UILabel				_nextPointsLabel;

	private CrewBattle_ExpandedTopFriendsSolo _topFriendsScript;

	/// <summary>
	/// Both alphas are on a 0–255 scale and are divided by 255 in SetupWindow, so the disabled
	/// value 60 becomes an NGUI alpha of about 0.235.
	/// </summary>
	public float RewardLabelEnabledAlpha = 255;
	public float RewardLabelDisabledAlpha = 60;

	/// <summary>
	/// ANIMATING has no case in UpdateState, so setting it leaves every view as it was.
	/// </summary>
	public enum LeaderboardStates : int
	{
		MILESTONE = 0,
		FRIENDS,
		LEADERBOARD,
		ANIMATING,
	}

	protected override void SetupWindow()
	{
		// The window must be opened with an InitInfo here: `as` yields null for any other type,
		// and every later read of _initInfo depends on it.
		_initInfo = (this.windowInfo.initData.data as InitInfo);

		_milestoneScrollView			= Util.GetObjectExactMatch(gameObject, "MilestoneContainer");
		_milestoneDynamicScrollView		= Util.FindComponent<DynamicScrollView>(_milestoneScrollView);
		_topContendersScrollView		= Util.GetObjectExactMatch(gameObject, "TopContendersContainer");
		_topContributorsScrollView		= Util.GetObjectExactMatch(gameObject, "TopContributorsContainer");
		_topFriendsSoloScrollViewPanel	= Util.FindComponent<UIPanel>(gameObject, "TopFriendsSoloContainer");
		_topCrewsScrollView				= Util.GetObjectExactMatch(gameObject, "TopCrewsContainer");
		// The TopFriendsSoloContainer panel must exist, because its gameObject is read without a
		// null check.
		_topFriendsScript				= Util.FindComponent<CrewBattle_ExpandedTopFriendsSolo>(_topFriendsSoloScrollViewPanel.gameObject);

		// The rewards label and arrow are dimmed when there is no event, matching ShowViewRewards,
		// which opens nothing in that case.
		float newAlpha = _initInfo.Event != null ? RewardLabelEnabledAlpha : RewardLabelDisabledAlpha;
		newAlpha /= 255.0f;

		GameObject viewRewardsLabel = Util.GetObjectExactMatch(gameObject, "ViewRewardsLabel");
		if (viewRewardsLabel != null)
		{
			UILabel rewardsLabel = Util.FindComponent<UILabel>(viewRewardsLabel);
			if (rewardsLabel != null)
			{
				rewardsLabel.alpha = newAlpha;
			}
		}
		GameObject arrow = Util.GetObjectExactMatch(gameObject, "Arrow");
		if (arrow != null)
		{
			UISprite arrowSprite = Util.FindComponent<UISprite>(arrow);
			if (arrowSprite != null)
			{
				arrowSprite.alpha = newAlpha;
			}
		}

		// The contender count row stays visible only when the event reports at least one
		// contender.
		_topContenderCount = Util.GetObjectExactMatch(gameObject, "TopCount");
		_topContenderCountLabel = Util.GetObjectExactMatch(_topContenderCount, "TopCountLabel");
		if (_topContenderCount != null)
		{
			if ((_initInfo.Event != null) && (_initInfo.Event.TotalContenders > 0))
			{
				_topContenderCount.SetActive(true);
				UIUtils.SetLabelContents(_topContenderCount, "TopCountLabel", _initInfo.Event.TotalContenders);
			}
			else
			{
				// resize scrollviews so they no longer reserve space for the top contender count.
				if ( _milestoneScrollView != null )
				{
					UIPanel scrollViewPanel = Util.FindComponent<UIPanel>(_milestoneScrollView);
					if (scrollViewPanel != null )
					{
						// NGUI reads baseClipRegion as centre x, centre y, width, height, so this
						// sets a 566 by 625 clip centred on the panel.
						Vector4 viewSize = new Vector4(0, 0, 566, 625);
						scrollViewPanel.baseClipRegion = viewSize;
					}
				}
				if ( _topContendersScrollView != null )
				{
					UIPanel scrollViewPanel = Util.FindComponent<UIPanel>(_topContendersScrollView);
					if (scrollViewPanel != null )
					{
						Vector4 viewSize = new Vector4(0, 0, 566, 625);
						scrollViewPanel.baseClipRegion = viewSize;
					}
				}				
				_topContenderCount.SetActive(false);
			}
		}

		// The milestone script is initialised even with a null Event, unlike the list scripts
		// below.
		TagMultiplier_ExpandedMilestone	milestoneScript 		= Util.FindComponent<TagMultiplier_ExpandedMilestone>(gameObject);
		if (milestoneScript != null)
		{			
			milestoneScript.Init(_initInfo.lastRewardedLevel, _initInfo.Event);
		}

		CrewBattle_ExpandedTopContenders tcScript = Util.FindComponent<CrewBattle_ExpandedTopContenders>(gameObject);
		if (tcScript != null && _initInfo.Event != null)
		{
			// These steps read from Event, so they are skipped when there is no event.
			tcScript.Init(_initInfo.Event.TopContenders.ToArray(), _initInfo.Event.Report, false, false);
		}
		CrewBattle_ExpandedTopFriendsSolo tfScript = Util.FindComponent<CrewBattle_ExpandedTopFriendsSolo>(gameObject);
		if (tfScript != null && _initInfo.Event != null)
		{
			tfScript.Init(_initInfo.Event.TopContenders.ToArray(), _initInfo.Event.Report, false, false);
		}
		CrewBattle_TopCrews	tcCrewsScript = Util.FindComponent<CrewBattle_TopCrews>(gameObject);
		// The top-crews list is filled only for crew competitions.
		if (tcCrewsScript != null && _initInfo.Event != null && _initInfo.Event.CompType == EventsEvent.CompetitionType.CREW)
		{
			tcCrewsScript.Init(_initInfo.Event.TopContenders.ToArray());
		}
		CrewBattle_ExpandedTopContributors tConScript	= Util.FindComponent<CrewBattle_ExpandedTopContributors>(gameObject);
		if (tConScript != null && _initInfo.Event != null)
		{
			tConScript.Init(_initInfo.Event.Report.Contributions);
		}

		// Each button's click target is the object carrying its BoxCollider, so every named button
		// must exist and have one.
		_tcButton			= Util.GetObjectExactMatch(gameObject, "TopContenders_Btn");
		GameObject buttonObj = Util.FindComponent<BoxCollider>(_tcButton).gameObject;
		UIEventListener.Get(buttonObj).onClick += (ignored) =>
		{
			_initInfo.LeaderboardState = LeaderboardStates.LEADERBOARD;
			UpdateState();					
		};

		_friendButton		= Util.GetObjectExactMatch(gameObject, "Friends_Btn");
		buttonObj = (Util.FindComponent<BoxCollider>(_friendButton)).gameObject;
		UIEventListener.Get(buttonObj).onClick += (ignored) =>
		{
			_initInfo.LeaderboardState = LeaderboardStates.FRIENDS;
			UpdateState();					
		};

		_milestoneButton	= Util.GetObjectExactMatch(gameObject, "Milestone_Btn");
		buttonObj = (Util.FindComponent<BoxCollider>(_milestoneButton)).gameObject;
		UIEventListener.Get(buttonObj).onClick += (ignored) =>
		{
			// Unlike the other tabs, a repeat click on Milestone does nothing, so the milestone
			// list is not rebuilt by RecreateScrollView again.
			if (_initInfo.LeaderboardState != LeaderboardStates.MILESTONE)
			{
				_initInfo.LeaderboardState = LeaderboardStates.MILESTONE;
				UpdateState();					
			}
		};		

		GameObject fader = Util.GetObjectExactMatch(gameObject, "Fader");
		buttonObj = (Util.FindComponent<BoxCollider>(fader)).gameObject;
		UIEventListener.Get(buttonObj).onClick += (ignored) =>
		{
			OnBackClicked();					
		};

		GameObject viewRewardsButton = Util.GetObjectExactMatch(gameObject, "ViewRewardsContainer");
		buttonObj = (Util.FindComponent<BoxCollider>(viewRewardsButton)).gameObject;
		UIEventListener.Get(buttonObj).onClick += (obj) =>
		{
			ShowViewRewards();
		};

		_milestonePointsContainer = Util.GetObjectExactMatch(gameObject, "Points");
		if (_milestonePointsContainer != null)
		{
			GameObject currentPointsLabelObj = Util.GetObjectExactMatch(_milestonePointsContainer, "CurrentPointsLabel");
			_currentPointsLabel = currentPointsLabelObj.GetComponent<UILabel>();
			_nextPointsLabelObj = Util.GetObjectExactMatch(_milestonePointsContainer, "NextPointsLabel");
			_nextPointsLabel = _nextPointsLabelObj.GetComponent<UILabel>();	
		}
		
		if(_initInfo.Event != null)
		{
			if (_currentPointsLabel != null)
			{
				_currentPointsLabel.text = Localizer.Format("ID_UI_VALUE_POINTS", _initInfo.Event.Report.Score) ;
			}
			if (_nextPointsLabel != null)
			{
				// The loop takes the first milestone, in the order Array.Sort gives, whose Points
				// exceed the current score; with ascending order, milestones 100, 250, 500 and a
				// score of 250 give 500, and a score of 600 finds none.
				EventsEvent.MilestoneInfo.Milestone[] rewardMilestones = _initInfo.Event.Milestones.Milestones.ToArray();
				
				Array.Sort(rewardMilestones);
				EB.Debug.Log("MilestoneInfo: " + _initInfo.Event.Milestones + " num: " + rewardMilestones.Length);				
							
				// Staying 0 means no milestone lies above the score, and the next-points label is
				// then hidden.
				int rewardMilestonePoints = 0;
				for(int i = 0; i < rewardMilestones.Length; i++)
				{
					EventsEvent.MilestoneInfo.Milestone m = rewardMilestones[i];
					if (_initInfo.Event.Report != null 
						&& m.Points > _initInfo.Event.Report.Score)
					{						
						rewardMilestonePoints = m.Points;
						break;
					}
				}
				
				// reward has a value
				if (rewardMilestonePoints > 0)
				{
					_nextPointsLabelObj.SetActive(true);
					_nextPointsLabel.text = Localizer.Format("ID_UI_NEXT_MILESTONE_POINTS", rewardMilestonePoints);
				}
				else if (_nextPointsLabelObj != null)
				{
					_nextPointsLabelObj.SetActive(false);
				}
			}
		}

		// Draws the view chosen by the caller's initial LeaderboardState.
		UpdateState();
	}

	/// <summary>
	/// Shows one content view for the current state, lights only the matching tab's GlassButtonOn
	/// child and sets the title labels; crew versus solo decides which list fills the leaderboard
	/// and friends views.
	/// </summary>
	private void UpdateState()
	{
		bool isCompletedState	= false;
		if (_initInfo.Event != null)
		{
			isCompletedState	= _initInfo.Event.State == EventsEvent.EventState.Complete
									|| _initInfo.Event.State == EventsEvent.EventState.COMPLETE_PENDING
									|| _initInfo.Event.State == EventsEvent.EventState.Finalized;
		}

		// These highlight children are looked up again on every call rather than cached.
		GameObject tcButtonOn		= Util.GetObjectExactMatch(_tcButton, "GlassButtonOn");
		GameObject milestoneButtonOn= Util.GetObjectExactMatch(_milestoneButton, "GlassButtonOn");
		GameObject friendButtonOn	= Util.GetObjectExactMatch(_friendButton, "GlassButtonOn");

		// With no event the views are treated as solo.
		bool isCrew = (_initInfo.Event != null && _initInfo.Event.CompType == EventsEvent.CompetitionType.CREW);
		switch(_initInfo.LeaderboardState)
		{
			case LeaderboardStates.LEADERBOARD:
			{
				if (_topFriendsScript != null)
				{
					_topFriendsScript.ToggleNoContendersLabel(false);
				}

				NGUITools.SetActive(_milestoneScrollView, 			false);
				NGUITools.SetActive(_topContributorsScrollView, 	false);
				// Crew events show the top-crews list here, solo events the top-contenders list.
				NGUITools.SetActive(_topContendersScrollView, 		!isCrew);
				if (_topFriendsSoloScrollViewPanel != null)
				{
					// The friends panel is hidden by zero alpha rather than deactivation, so its
					// object stays active in every state.
					_topFriendsSoloScrollViewPanel.alpha = 0.0f;
				}
				NGUITools.SetActive(_topCrewsScrollView, 			isCrew);

				NGUITools.SetActive(tcButtonOn, 		true);
				NGUITools.SetActive(milestoneButtonOn, 	false);
				NGUITools.SetActive(friendButtonOn, 	false);

				string raceTitleText = Localizer.Format("ID_UI_RACE_LEADERBOARDS");
				UIUtils.SetLabelContents(_topContenderCount, "TopCountTitleLabel", isCrew ? "ID_UI_CREW_TOP_CREWS" : "ID_UI_LEADERBOARD_TOP_RACERS");
				UIUtils.SetLabelContents(gameObject, "TitleLabel", raceTitleText);

				NGUITools.SetActive(_topContenderCount, 		true);
				NGUITools.SetActive(_topContenderCountLabel, 	true);
				NGUITools.SetActive(_milestonePointsContainer, 	false);

				break;
			}
			case LeaderboardStates.FRIENDS:
			{
				if (_topFriendsScript != null)
				{
					// The no-contenders label is shown only in the solo friends view; every other
					// state clears it.
					_topFriendsScript.ToggleNoContendersLabel(!isCrew);
				}
				NGUITools.SetActive(_milestoneScrollView, 					false);
				NGUITools.SetActive(_topContributorsScrollView,				isCrew);
				NGUITools.SetActive(_topContendersScrollView, 				false);
				if (_topFriendsSoloScrollViewPanel != null)
				{
					_topFriendsSoloScrollViewPanel.alpha = isCrew ? 0.0f : 1.0f;
				}
				NGUITools.SetActive(_topCrewsScrollView, 					false);

				NGUITools.SetActive(tcButtonOn, 							false);
				NGUITools.SetActive(milestoneButtonOn, 						false);
				NGUITools.SetActive(friendButtonOn, 						true);		

				string tagMultiplierText = Localizer.Format(isCrew ? "ID_UI_TAG_MULTIPLIER_TOP_CONTRIBUTORS" : "ID_UI_RACE_LEADERBOARDS");
				UIUtils.SetLabelContents(_topContenderCount, "TopCountTitleLabel", isCrew ? "ID_UI_CREW_MEMBERS" : "ID_UI_LEADERBOARD_TOP_FRIENDS");
				UIUtils.SetLabelContents(gameObject, "TitleLabel", tagMultiplierText);

				// The friends view keeps the count row for its title but hides the number label.
				NGUITools.SetActive(_topContenderCountLabel,   				false);
				NGUITools.SetActive(_topContenderCount,   					true);
				NGUITools.SetActive(_milestonePointsContainer, 				false);
				
				break;		
			}	
			case LeaderboardStates.MILESTONE:
			{	
				if (_topFriendsScript != null)
				{					
					_topFriendsScript.ToggleNoContendersLabel(false);
				}

				NGUITools.SetActive(_milestoneScrollView, 			true);
				NGUITools.SetActive(_topContendersScrollView, 		false);
				NGUITools.SetActive(_topContributorsScrollView, 	false);
				if (_topFriendsSoloScrollViewPanel != null)
				{
					_topFriendsSoloScrollViewPanel.alpha = 0.0f;
				}
				NGUITools.SetActive(_topCrewsScrollView, 			false);

				NGUITools.SetActive(tcButtonOn, 						false);
				NGUITools.SetActive(milestoneButtonOn, 					true);
				NGUITools.SetActive(friendButtonOn, 					false);

				string milestoneText = Localizer.Format("ID_UI_RACE_SELECT_TAG_MULTIPLIER_MILESTONES");
				UIUtils.SetLabelContents(gameObject, "TitleLabel", milestoneText);

				// The count row is hidden entirely in the milestone view, where the points
				// container takes its place.
				NGUITools.SetActive(_topContenderCount, 		false);
				NGUITools.SetActive(_milestonePointsContainer, 	true);
				if (_milestoneDynamicScrollView != null)
				{
					// The milestone list is rebuilt each time this view is entered.
					_milestoneDynamicScrollView.RecreateScrollView();
				}
				
				break;	
			}		
		}
	}

	/// <summary>
	/// Opens the rewards popup only when both the event and its report exist; the current-rank text
	/// is passed only for a positive score, otherwise null.
	/// </summary>
	private void ShowViewRewards()
	{
		if (_initInfo.Event != null && _initInfo.Event.Report != null)
		{
			string currentRankStr = null;
			if (_initInfo.Event.Report.Score > 0)
			{
				currentRankStr = Localizer.Format("ID_UI_TAG_MULTIPLIER_CURRENT_RANK", _initInfo.Event.Report.Rank);	
			}

			CrewBattleReward_OverPopup.InitInfo initInfo = new CrewBattleReward_OverPopup.InitInfo(_initInfo.Event.RankedRanges, "ID_UI_TAG_MULTIPLIER_PRIZES", currentRankStr);
			WindowManager.Instance.Open(FastWindowLayer.OverPopup, "CrewBattleReward_OverPopup", initInfo);
		}
	}
}
