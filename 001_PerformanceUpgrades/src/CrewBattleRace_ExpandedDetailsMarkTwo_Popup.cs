/*
 * Shows a crew battle leaderboard popup that switches between an overall view and up to five city
 * views, and can open a rewards over-popup for the current choice. SetupWindow reads InitInfo from
 * the window's init data and drops null cities. It then binds click handlers on the overall
 * button, the city buttons, the fader and the rewards label, and ends by calling UpdateState. Each
 * selection click changes the shared _initInfo (selected and cityIndex) and calls UpdateState.
 * UpdateState highlights the chosen button, sets the title and rewards text, builds the competitor
 * list and passes it to the CrewBattle_ExpandedTopContenders component.
 */
using System.Collections.Generic;
using EB;
using EB.Sparx;
using FF7;
using UnityEngine;
using Debug = EB.Debug;

public class CrewBattleRace_ExpandedDetailsMarkTwo_Popup : Window
{
	/// <summary>
	/// Arrives as the window's init data. cityIndex -1 stands for the overall view, and selected
	/// decides which branch UpdateState uses to build competitors.
	/// </summary>
	public class InitInfo
	{
		public Selected selected;
		public int      cityIndex = -1;
		public FF7.CrewBattleEvent.City[] crewBattleCities;
		public CrewBattleEvent overallEvent;
	}

	public enum Selected
	{
		Overall,
		City
	}
	
	/// <summary>
	/// City buttons are looked up by name for indexes 0 to 4. Buttons past the number of cities are
	/// hidden.
	/// </summary>
	private const  int    _numCities         = 5;
	private const  string _cityButtonPrefix  = "City";

	private InitInfo _initInfo = null;
	private FF7.CrewBattleEvent.City        _selectedCity = null;
	/// <summary>
	/// Slot i matches crewBattleCities[i] after null entries have been removed.
	/// </summary>
	private GameObject[]                    _cityButtons  = new GameObject[_numCities];
	private GameObject                      _topContendersScrollView = null;
	private GameObject                      _tcButton;
	private UITransition                    _viewRewardsTransition;
	private CrewBattle_ExpandedTopContenders    _tc;
	#region Helper methods
	
	/// <summary>
	/// Copies the non-null cities in order into a new array, so city indexes line up with buttons
	/// without gaps. For example, [A, null, B] becomes [A, B], and button 1 then shows B.
	/// </summary>
	private void CleanseCrewBattleCities()
	{
		List<CrewBattleEvent.City> tempArray = new List<CrewBattleEvent.City>();
		
		if (_initInfo != null && _initInfo.crewBattleCities != null)
		{
			foreach (CrewBattleEvent.City city in _initInfo.crewBattleCities)
			{
				if (city != null)
				{
					tempArray.Add(city);
				}
			}
		}
		_initInfo.crewBattleCities = tempArray.ToArray();
	}

	#endregion

	#region Setup

	protected override void SetupWindow()
	{
		// Uses an "as" cast, so init data of any other type leaves _initInfo null.
		_initInfo = windowInfo.initData.data as InitInfo;

		// Must run before the button loop, because labels and visibility are indexed into the
		// compacted array.
		CleanseCrewBattleCities();

		_topContendersScrollView = Util.GetObjectExactMatch(gameObject, "DynamicScrollView_TopContenders");
		// When the top contenders component is present, its object replaces the scroll view found
		// by name.
		_tc = Util.FindComponent<CrewBattle_ExpandedTopContenders>(gameObject);
		if (_tc != null)
		{
			_topContendersScrollView = _tc.gameObject;
		}
		_tcButton  = Util.GetObjectExactMatch(gameObject, "TopContenders_Btn");
		GameObject tmp = Util.FindComponent<BoxCollider>(_tcButton).gameObject;
		// Resetting cityIndex to -1 clears every city highlight and switches the rewards text and
		// ranges to the overall ones.
		UIEventListener.Get(tmp).onClick += (ignored) =>
		{
			_initInfo.cityIndex = -1;
			_initInfo.selected  = Selected.Overall;
			UpdateState();
		};


		for (int i = 0; i < _numCities; i++)
		{
			_cityButtons[i] = Util.GetObjectExactMatch(gameObject, _cityButtonPrefix + i + "Btn");

			tmp = Util.FindComponent<BoxCollider>(_cityButtons[i]).gameObject;
			// The clicked object's name is read one character past the "City" prefix, so
			// "City3Btn" gives cityIndex 3. Only single-digit indexes work. If the parse fails,
			// TryParse writes 0.
			UIEventListener.Get(tmp).onClick += (cityButton) =>
			{
				string objName = cityButton.name;
				string indexChar = objName.Substring(_cityButtonPrefix.Length, 1);

				int.TryParse(indexChar, out _initInfo.cityIndex);

				_initInfo.selected = Selected.City;

				UpdateState();
			};

			GameObject cityNameLabel = Util.GetObjectExactMatch(_cityButtons[i], "CityNameLabel");
			UILabel label = cityNameLabel.GetComponent<UILabel>();

			// Cities and buttons pair by position; any button with no city behind it is
			// deactivated.
			if (_initInfo.crewBattleCities != null && _initInfo.crewBattleCities.Length > i)
			{
				label.text = _initInfo.crewBattleCities[i].LocalizedName;
			}
			else
			{
				// No city info available for this city - hide this button
				_cityButtons[i].SetActive(false);
			}
		}

		GameObject fader = Util.GetObjectExactMatch(gameObject, "Fader");
		tmp = Util.FindComponent<BoxCollider>(fader).gameObject;
		UIEventListener.Get(tmp).onClick += (ignored) =>
		{
			OnBackClicked();
		};

		GameObject viewRewardsCont = Util.GetObjectExactMatch(gameObject, "ViewRewardsContainer");
		_viewRewardsTransition = Util.FindComponent<UITransition>(viewRewardsCont);
		GameObject viewRewardsLabelObj = Util.GetObjectExactMatch(viewRewardsCont, "ViewRewardsLabel");

		if (viewRewardsLabelObj != null)
		{
			// Sets the initial text from cityIndex; UpdateState sets it again on every selection
			// change.
			string rewardsText = (_initInfo.cityIndex == -1) ? "ID_UI_CREW_BATTLE_OVERALL_REWARDS" : "ID_UI_CREW_BATTLE_CITY_REWARDS";
			UIUtils.SetLabelContents(viewRewardsLabelObj, "ViewRewardsLabel", rewardsText);

			GameObject boxCollider = Util.FindComponent<BoxCollider>(viewRewardsLabelObj).gameObject;
			if (boxCollider != null)
			{
				// Reads cityIndex at click time. It starts from the overall ranked ranges and
				// swaps in the city's ranges only for a valid index, so -1 gives the overall
				// ranges and the overall title.
				UIEventListener.Get(boxCollider).onClick += (rewardsLinkObj) =>
				{
					Debug.Log("selected index: " + _initInfo.cityIndex);
					FF7.CrewBattleEvent.City[] cities = _initInfo.crewBattleCities;
					EB.Sparx.EventsEvent.RankedRangesInfo rankedRanges = _initInfo.overallEvent.RankedRanges;
					if (cities != null && cities.Length > _initInfo.cityIndex && _initInfo.cityIndex >= 0)
					{
						FF7.CrewBattleEvent.City selectedCity = cities[_initInfo.cityIndex];
						Debug.Log("city: " + selectedCity);
						rankedRanges = selectedCity.RankedRanges;
					}

					string title      = (_initInfo.cityIndex == -1) ? "ID_UI_CREW_BATTLE_OVERALL_REWARDS_TITLE" : "ID_UI_CREW_BATTLE_CITY_REWARDS_TITLE";
					var    initInfo   = new CrewBattleReward_OverPopup.InitInfo(rankedRanges, title);
					// The close callback is wrapped against the WindowManager instance and only
					// logs any closing data.
					WindowManager.Instance.Open(FastWindowLayer.OverPopup, "CrewBattleReward_OverPopup", initInfo, SafeAction.Wrap<WindowManager.WindowInfo>(WindowManager.Instance, (info) =>
					{
						if (info.closingData != null)
						{
							Debug.Log("crewbattlereward_popup: " + info.closingData.data);
						}
					}));
				};
			}
		}

		// Plays the ENABLED transition once here; later calls from UpdateState pass no force and
		// return early.
		UpdateViewRewardsState(forceUpdate: true);
		UpdateState();
	}

	#endregion

	#region Handlers

	#region Update state methods
	
	/// <summary>
	/// Checks the transition and init info first, logging an error for each that is missing. It
	/// changes the transitions only when forceUpdate is true.
	/// </summary>
	private void UpdateViewRewardsState(bool forceUpdate = false)
	{
		if (_viewRewardsTransition == null)
		{
			Debug.LogError("UpdateViewRewardsState > _viewRewardsTransition invalid!");
			return;
		}
		
		if (_initInfo == null)
		{
			Debug.LogError("UpdateViewRewardsState > _initInfo invalid!");
			return;
		}

		if (!forceUpdate)
		{
			// Already set up - nothing to do
			return;
		}

		UITransition.Transition tranOn  = _viewRewardsTransition.GetTransition("ENABLED");
		UITransition.Transition tranOff = _viewRewardsTransition.GetTransition("DISABLED");
		tranOn.Play(null);
		tranOff.Pause();
	}

	/// <summary>
	/// Starts from the display count and subtracts the rank threshold for a bracket increase and
	/// the number of decreasing crews, clamping at 0. For example, a display count of 10, a
	/// threshold of 3 and 2 decreasing crews give 10 - 3 - 2 = 5.
	/// </summary>
	private int GetNumContendersWhoseRankWillNotChange(int numContendersWhoseBracketWillDecrease)
	{
		int numContendersWhoseRankWillNotChange = CrewBattleEvent.CrewBattleLeaderboardNumContedersToDisplay;

		if (CrewBattleEvent.CrewBattleMinRankForIncreaseBracket > 0)
		{
			numContendersWhoseRankWillNotChange -= CrewBattleEvent.CrewBattleMinRankForIncreaseBracket;
		}

		if (numContendersWhoseBracketWillDecrease > 0)
		{
			numContendersWhoseRankWillNotChange -= numContendersWhoseBracketWillDecrease;
		}

		// Can't be less than this number!
		if (numContendersWhoseRankWillNotChange < 0)
		{
			numContendersWhoseRankWillNotChange = 0;
		}

		return numContendersWhoseRankWillNotChange;
	}

	/// <summary>
	/// Collects every entry that has a later entry with the same Rank, then removes the collected
	/// ones. For example, ranks 1, 2, 2 leave 1 and the second 2.
	/// </summary>
	private void RemoveDuplicates(List<EventsEvent.CompetitorRank> competitors)
	{
		List<EventsEvent.CompetitorRank> duplicates = new List<EventsEvent.CompetitorRank>();
		
		for (int i = 0; i < competitors.Count; i++)
		{
			EventsEvent.CompetitorRank competitorRank = competitors[i];
			
			int foundOccurranceIndex = competitors.FindIndex(i + 1, competitor => competitor.Rank == competitorRank.Rank);
			if (foundOccurranceIndex != -1)
			{
				Debug.LogError("RemoveDuplicates: going to remove duplicate rank for: " + competitorRank);
				duplicates.Add(competitorRank);
			}
		}
		
		foreach (EventsEvent.CompetitorRank competitorRank in duplicates)
		{
			competitors.Remove(competitorRank);
		}
	}
	
	private void UpdateState()
	{
		// The highlight object is looked up before the null check on _initInfo.
		GameObject overallTexture = Util.GetObjectExactMatch(_tcButton, "GlassButtonOn");

		if (_initInfo == null)
		{
			return;
		}

		// Called without force, so after setup this only runs the validity checks.
		UpdateViewRewardsState();

		bool isOverall = _initInfo.selected == Selected.Overall;
		NGUITools.SetActive(overallTexture, isOverall);

		string     title      = EB.Localizer.Format("ID_UI_CREW_BATTLE_LEADERBOARD_TITLE");
		UIUtils.SetLabelContents(gameObject, "TitleLabel", title);

		// Lights only the button whose index equals cityIndex; in overall mode cityIndex is -1, so
		// none is lit.
		for (int i = 0; i < _numCities; i++)
		{
			GameObject cityTexture = Util.GetObjectExactMatch(_cityButtons[i], "GlassButtonOn");
			NGUITools.SetActive(cityTexture, _initInfo.cityIndex == i);
		}

		GameObject viewRewardsLabelObj = Util.GetObjectExactMatch(gameObject, "ViewRewardsLabel");
		if (viewRewardsLabelObj != null)
		{
			string rewardsText = (_initInfo.cityIndex == -1) ? "ID_UI_CREW_BATTLE_OVERALL_REWARDS" : "ID_UI_CREW_BATTLE_CITY_REWARDS";
			UIUtils.SetLabelContents(viewRewardsLabelObj, "ViewRewardsLabel", rewardsText);
		}

		if (_tc == null)
		{
			return;
		}
		
		List<EventsEvent.CompetitorRank> competitors = new List<EventsEvent.CompetitorRank>();
		if (isOverall && _initInfo.overallEvent != null)
		{
			if (_initInfo.overallEvent != null && _initInfo.overallEvent.State != EventsEvent.EventState.Finalized)
			{
				UIUtils.SetLabelContents(gameObject, "TitleLabel", title + " (" + Localizer.Format("ID_UI_CREW_BATTLE_EVENT_NOT_FINALIZED") + ")");
			}

			List<EventsEvent.CompetitorRank> tcCompetitors = new List<EventsEvent.CompetitorRank>(_initInfo.overallEvent.TopContenders);

			// Counts top contenders whose rank is above the decrease threshold and no greater than
			// the total contender count.
			int numCrewsWhoseBracketWillDecrease = 0;
			for (int i = 0; i < tcCompetitors.Count; i++)
			{
				if (tcCompetitors[i].Rank > CrewBattleEvent.CrewBattleMinRankForDecreaseBracket &&
					tcCompetitors[i].Rank <= CrewBattleEvent.CrewBattleLeaderboardTotalContenders)
				{
					numCrewsWhoseBracketWillDecrease++;
				}
			}

			Debug.Log("Overall: " + _initInfo.overallEvent.ServerName + " num top: " + tcCompetitors.Count);

			int numContendersWhoseBracketWillNotChange = GetNumContendersWhoseRankWillNotChange(numCrewsWhoseBracketWillDecrease);

			int numContendersAddedWhoseBracketWillNotChange = 0;
			// Keeps every competitor that is in range for display. It also keeps, in list order,
			// up to the computed number of other competitors.
			for (int i = 0; i < tcCompetitors.Count; i++)
			{
				EventsEvent.CompetitorRank competitor = tcCompetitors[i];

				if (CrewBattle_LeaderboardItem.ItemData.InRangeForDisplay(competitor.Rank))
				{
					competitors.Add(competitor);
				}
				else if (numContendersAddedWhoseBracketWillNotChange < numContendersWhoseBracketWillNotChange)
				{
					competitors.Add(competitor);
					numContendersAddedWhoseBracketWillNotChange++;
				}
			}
		}
		else if (_initInfo.cityIndex != -1 && _initInfo.cityIndex < _initInfo.crewBattleCities.Length)
		{
			FF7.CrewBattleEvent.City crewBattleCity = _initInfo.crewBattleCities[_initInfo.cityIndex];

			if (crewBattleCity.CityStatus() != CrewBattleEvent.RaceStatus.Finished)
			{
				UIUtils.SetLabelContents(gameObject, "TitleLabel", title + " (" + Localizer.Format("ID_UI_CREW_BATTLE_EVENT_NOT_FINALIZED") + ")");
			}

			List<EventsEvent.CompetitorRank> topContenders = new List<EventsEvent.CompetitorRank>(crewBattleCity.TopContenders);

			Debug.Log("UpdateState(): crewBattleCity: " + crewBattleCity.ServerName + " TopContenders: " + topContenders.Count + " and " + crewBattleCity.LocalContenders.Count);
			
			// Copies top contenders in their given order, stopping at the leaderboard display
			// count.
			for (int i = 0; i < topContenders.Count && competitors.Count < CrewBattleEvent.CrewBattleLeaderboardNumContedersToDisplay; i++)
			{
				EventsEvent.CompetitorRank competitor = topContenders[i];
				competitors.Add(competitor);
			}
		}
		else
		{
			Debug.LogError("neither overall nor a valid sub-event city were selected");
		}

		// Removes duplicate ranks before the list is sent. The overall event's score report is
		// passed in both the overall and the city view.
		RemoveDuplicates(competitors);
		_tc.Init(competitors.ToArray(), _initInfo.overallEvent.Report, isOverall);
    }
	
	#endregion

	#endregion
}
