using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using EB;
using EB.Sparx;
using System.Linq;
using Debug = EB.Debug;

/// <summary>
/// Displays the active crew-battle event on the race-select screen.
/// </summary>
public class RaceSelect_CrewBattle : RaceSelect_Banner
{
	private const string kClassSpritePrefix = "Class";

	private const int _numRacesDisplayed = 3;
	private const int _numFramesToWaitToReposition = 3;
	private const string kNextCityTransitionName = "ChallengeSelectNextCity";
	private const string kPrevCityTransitionName = "ChallengeSelectPrevCity";

	// we check to see if we want to make a server request to silently fetch more data
	// (in order to get the next city) - we don't want to make the request CONSTANTLY hence this value:
	private const int _minTimeIntervalBetweenFetchNext = 60;
	
	private GameObject _cityGroup;
	private GameObject _prevCityObj;
	private GameObject _nextCityObj;
	
	private GameObject _bannerTextureActive;
	private GameObject _bannerTextureInactive;
	
	private GameObject _nextArrow;
	private GameObject _prevArrow;
	
	//current city infos
	//top:
	private UILabel _eventTimeRangeLabel;
	
	//during pending event:
	private GameObject _pendingEventStartInfo;
    private UILabel _pendingEventTimerLabel;
	
	private GameObject _allianceBracket;
	private UITextureRef _allianceBracketTexture;
	
	//for completed
	private GameObject[] _completedRaces = new GameObject[_numRacesDisplayed];

	private UILabel[] _numericRankLabel = new UILabel[_numRacesDisplayed];
	private AllianceEmblem[] _emblems = new AllianceEmblem[_numRacesDisplayed];
	private UILabel[] _completedRaceCrewNameLabel = new UILabel[_numRacesDisplayed];
	private UISprite[] _classRequirementSprites = new UISprite[_numRacesDisplayed];
	
	//for in-progress
	private GameObject _currentCityInfoObj;
	private GameObject _currentCityComplete;
    private GameObject _popupLink;
	private GameObject _raceInfo;
	
	private GameObject _completedRaceInfo;
	private AlignUIElements _completedRaceAlignElements;
	
	private GameObject _incompleteRaceInfo;
	private UILabel _incompleteRaceBannerLabel;
	//incompleteRace - icon:lockicon
	private GameObject[] _incompleteRaces = new GameObject[_numRacesDisplayed];
	private GameObject[] _incompleteRaceTypeIconObjs = new GameObject[_numRacesDisplayed];
	private UILabel[] _incompleteRaceTypeIconLabels = new UILabel[_numRacesDisplayed];
	private GameObject[] _incompleteRaceActiveBg = new GameObject[_numRacesDisplayed];
	private GameObject[] _incompleteRaceInactiveBg = new GameObject[_numRacesDisplayed];
	private UILabel[] _incompleteRaceTimerLabels = new UILabel[_numRacesDisplayed];
	private GameObject[] _incompleteEventRaceLockIconObj = new GameObject[_numRacesDisplayed];
	private GameObject[] _incompleteEventRaceCompleteIconObj = new GameObject[_numRacesDisplayed];
	private GameObject[] _incompleteEventRaceInfoIconObj = new GameObject[_numRacesDisplayed];

	private UILabel _eliteCarLabel;
	
	private RaceContext _selectedRaceContext;
	
	private FF7.CrewBattleEvent.City _raceCity;
	
	private int _prevCityIndex = 0;
	private int _nextCityIndex = 0;
	private bool _cityTransitioning = false;
	
	RaceContext[] _raceDatum = new RaceContext[_numRacesDisplayed];
	
	private List<FF7.CrewBattleEvent.City> _cities = new List<FF7.CrewBattleEvent.City>();
	
	private FF7.CrewBattleEvent _crewBattleEvent;

    private bool _isAnimating = false;
	
	//we set a few icons to hidden until we have updated those positions
	private List<GameObject> _completedRaceIconsToSetVisible = new List<GameObject>();
	
	/// <summary>
	/// Time of the last RaceDB fetch request. It is used to space requests at least 60 seconds
	/// apart.
	/// </summary>
	private int _lastTimeAttemptedFetchNext = EB.Time.Now;
	
	UITransition _leaderboardTransition = null;
	
	int _lastRewardedLevel = 0;

	bool mScreenVisible = false;
	bool _updatingInProgressRaceTimer = false;
	bool _updatingPendingEventTimer = false;

	// gui-drag specific
	GameObject _draggerObj;
	Vector2 _dragDelta = Vector2.zero;

	/// <summary>
	/// Status and city seen on the previous timer tick. They are used to notice when the shown city
	/// changes status.
	/// </summary>
	FF7.CrewBattleEvent.RaceStatus _currentStatus = FF7.CrewBattleEvent.RaceStatus.Invalid;
	FF7.CrewBattleEvent.City _cityTimerCountdown = null;
	
	public override void Init(Window parent, EB.Action<RaceDB.RaceData, Profile.RaceEventMetadata> onRaceSelectedCB, RaceSelect_Screen.SelectionType selectionType, EB.Action onTransitionInComplete)
	{
		base.Init(parent, onRaceSelectedCB, selectionType, onTransitionInComplete);
		
		_cityGroup = Util.GetObjectExactMatch(this.gameObject, "CityGroup");
		
		_prevCityObj = Util.GetObjectExactMatch(this.gameObject, "CityPrevGroup");
		_nextCityObj = Util.GetObjectExactMatch(this.gameObject, "CityNextGroup");
		
		_nextArrow = Util.GetObjectExactMatch(this.gameObject, "NavArrowGroupNext");
		_prevArrow = Util.GetObjectExactMatch(this.gameObject, "NavArrowGroupPrev");
		
		_bannerTextureActive = Util.GetObjectExactMatch(_cityGroup, "BannerTextureActive");
		_bannerTextureInactive = Util.GetObjectExactMatch(_cityGroup, "BannerTextureInactive");
		
		_pendingEventStartInfo = Util.GetObjectExactMatch(_cityGroup, "EventStartInfo");
		var pendingTimerObj = Util.GetObjectExactMatch(_pendingEventStartInfo, "TimerLabel");
		_pendingEventTimerLabel = pendingTimerObj.GetComponent<UILabel>();

		var season = Util.GetObjectExactMatch(this.gameObject, "Season");
		_allianceBracket = Util.GetObjectExactMatch(season, "SeasonIcon");
		_allianceBracketTexture = _allianceBracket.GetComponent<UITextureRef>();

		var timerObj = Util.GetObjectExactMatch(season, "TimerLabel");
		_eventTimeRangeLabel = timerObj.GetComponent<UILabel>();
		
		_currentCityInfoObj = Util.GetObjectExactMatch(_cityGroup, "Info");
		
		_currentCityComplete = Util.GetObjectExactMatch(_cityGroup, "Complete");
        _popupLink = Util.GetObjectExactMatch(_cityGroup, "PopupLink");
        var popupLabel = Util.GetObjectExactMatch(_popupLink, "PopUpLabel");
		UIEventListener.Get(popupLabel).onClick = SpawnLeaderboardOrRewardsPopup;
        var icon = Util.GetObjectExactMatch(_popupLink, "IconLabel");
		UIEventListener.Get(icon).onClick = SpawnLeaderboardOrRewardsPopup;
		
		_raceInfo = Util.GetObjectExactMatch(this.gameObject, "RaceInfo");
		
		_completedRaceInfo = Util.GetObjectExactMatch(_raceInfo, "Complete");

        //init rank UI's
        for (int i = 0; i < _numRacesDisplayed; i++)
        {
            _completedRaces[i] = Util.GetObjectExactMatch(_completedRaceInfo, "Rank" + i);

            var numericRankLabel = Util.GetObjectExactMatch(_completedRaces[i], "RankLabel");
            _numericRankLabel[i] = numericRankLabel.GetComponent<UILabel>();

            _emblems[i] = Util.FindComponent<AllianceEmblem>(_completedRaces[i]);

            var nameLabel = Util.GetObjectExactMatch(_completedRaces[i], "CrewNameLabel");
            _completedRaceCrewNameLabel[i] = nameLabel.GetComponent<UILabel>();
        }
		
		//like the Card widget - for rearranging "Name Label @ VS Name Label" element positions (where they are passed in world-co-ordinates)
		_completedRaceAlignElements = Util.FindComponent<AlignUIElements>(_completedRaceInfo);
		if (_completedRaceAlignElements == null)
		{
			Debug.LogError("UpdateCompletedCityTopContenderEmblem(..): couldn't find AlignElements");
		}
		
		_incompleteRaceInfo = Util.GetObjectExactMatch(_raceInfo, "Incomplete");
		
		var bannerObj = Util.GetObjectExactMatch(_incompleteRaceInfo, "Banner");
		var bannerLabel = Util.GetObjectExactMatch(bannerObj, "BannerLabel");
		_incompleteRaceBannerLabel = bannerLabel.GetComponent<UILabel>();
		
		var eliteCarLabelObj = Util.GetObjectExactMatch(bannerObj, "EliteCarLabel");
		if(eliteCarLabelObj != null)
			_eliteCarLabel = Util.FindComponent<UILabel>(eliteCarLabelObj);
		
		for (int i = 0; i < _numRacesDisplayed; i++)
		{
			string raceObjectName = "Race" + i;
			
			_incompleteRaces[i] = Util.GetObjectExactMatch(_incompleteRaceInfo, raceObjectName);

			_incompleteRaceTypeIconObjs[i] = Util.GetObjectExactMatch(_incompleteRaces[i], "RaceTypeLabel");
			_incompleteRaceTypeIconLabels[i] = _incompleteRaceTypeIconObjs[i].GetComponent<UILabel>();
			
			_incompleteRaceActiveBg[i] = Util.GetObjectExactMatch(_incompleteRaces[i], "ActiveBG");
			_incompleteRaceInactiveBg[i] = Util.GetObjectExactMatch(_incompleteRaces[i], "InactiveBg");

			var timerObjInProgress = Util.GetObjectExactMatch(_incompleteRaceActiveBg[i], "Timer");
			_incompleteRaceTimerLabels[i] = timerObjInProgress.GetComponent<UILabel>();
			_incompleteEventRaceLockIconObj[i] = Util.GetObjectExactMatch(_incompleteRaces[i], "LockIcon");
			_incompleteEventRaceCompleteIconObj[i] = Util.GetObjectExactMatch(_incompleteRaces[i], "CompleteIcon");
			
			_incompleteEventRaceInfoIconObj[i] = Util.GetObjectExactMatch(_incompleteRaces[i], "InfoIconLabel");
			
			UIEventListener.Get(_incompleteEventRaceInfoIconObj[i]).onClick = RaceInfoClicked;

			var activeClassObj = Util.GetObjectExactMatch(_incompleteRaces[i], "ClassIcon");

			if (activeClassObj != null)
			{
				_classRequirementSprites[i] = Util.FindComponent<UISprite>(activeClassObj);
			}
		}

		SetupClickDrag();
	}

	private void SetupClickDrag()
	{
		_draggerObj = Util.GetObjectExactMatch(gameObject, "Dragger");

		if (_draggerObj == null)
		{
			Debug.LogError("wasn't able to find the 'Dragger' object - used for the click-drag to move between cities");
			return;
		}

		var dargEventListener = Util.FindComponent<BasicInputHandler>(_draggerObj);

		dargEventListener.EventListener.onDrag += SafeAction.Wrap<GameObject, Vector2>(this, (obj, delta) =>
			{
				// Only the last drag delta is kept. The drag end uses it to choose a direction.
				_dragDelta = delta;
			}
		);

		dargEventListener.EventListener.onDragEnd += SafeAction.Wrap<GameObject>(this, (obj) =>
		{
			// A drag to the right (positive x) goes to the previous city. Zero or a leftward drag
			// goes to the next city.
			if (_dragDelta.x > 0)
			{
				PrevCity();
			}
			else
			{
				NextCity();
			}
		});
	}

	private void UpdateCrewBracket()
	{
		string bracketName = FF7.CrewBattleEvent.GetCrewBracket();
		
		Debug.Log("UpdateCrewBracket: bracket: " + bracketName);
		
		// An empty bracket, or a bracket with no client icon, hides the bracket emblem.
		if (string.IsNullOrEmpty(bracketName))
		{
			_allianceBracket.SetActive(false);
		}
		else
		{
			bracketName = bracketName.ToLower();
			string bracketClientIcon = UITuning.Instance.GetCrewBattleBracketClientIcon(bracketName);

			Debug.Log("UpdateCrewBracket: clientIcon: " + bracketClientIcon);

			if (string.IsNullOrEmpty(bracketClientIcon))
			{
				_allianceBracket.SetActive(false);
			}
			else
			{
				var texturePath = bracketClientIcon;
				
				// The texture path gets a suffix for the current UI resolution. A missing
				// UIResolutionManager uses the SD variant.
				if(UIResolutionManager.Instance != null && UIResolutionManager.Instance.CurrentResolution == UIResolutionManager.Resolution.HD)
					texturePath = bracketClientIcon + "_HD";
				else
					texturePath = bracketClientIcon + "_SD";
				
				_allianceBracketTexture.baseTexturePath = texturePath;
				_allianceBracket.SetActive(true);
			}
		}
	}

	//it sets _crewBattleEvent
	private void InitEvent()
	{
		IEnumerable<FF7.CrewBattleEvent> crewBattleEvents = FF7.CrewBattleEvent.GetCrewBattleEvents(false);

		//just grab first active crew-battle event:
		foreach (var crewEvent in crewBattleEvents)
		{
			Debug.Log("InitEvent(): crewBattleEvent: "
				+ crewEvent.Id
				+ " valid: " + crewEvent.IsValid
				+ " unlocked: " + crewEvent.Unlocked);
			
			if (!crewEvent.IsValid
				|| !crewEvent.Unlocked)
			{
				continue;
			}
			
			_crewBattleEvent = crewEvent;
			break;
		}
	
		if (_crewBattleEvent == null)
		{
			return;
	
		}
		
		UpdateCrewBracket();
		
		// The start and end times are posix seconds from the server. The label shows the localized
		// month key and day of each, for example start month JAN day 5 and end month JAN day 12.
		DateTime startTimeUtc = EB.Time.FromPosixTime(_crewBattleEvent.Start);
		string abbrvMonthLocKeyStart = GetLocalizedAbbreviatedMonth(startTimeUtc.Month);
		abbrvMonthLocKeyStart = Localizer.Format(abbrvMonthLocKeyStart);
		string abbrvMonthStart = abbrvMonthLocKeyStart;
		
		DateTime endTimeUtc = EB.Time.FromPosixTime(_crewBattleEvent.End);
		string abbrvMonthLocKeyEnd = GetLocalizedAbbreviatedMonth(endTimeUtc.Month);
		abbrvMonthLocKeyEnd = Localizer.Format(abbrvMonthLocKeyEnd);
		string abbrvMonthEnd = abbrvMonthLocKeyEnd;
		
		string timeRange = string.Format("{0} {1} - {2} {3}", abbrvMonthStart, startTimeUtc.Day, abbrvMonthEnd, endTimeUtc.Day);
		
		_eventTimeRangeLabel.text = timeRange;
	}

	private void UpdateSelectedRaceUi()
	{
		// With no city, -1 marks every panel inactive.
		int selectedRaceIndex = _raceCity != null ? _raceCity.SelectedRaceIndex : -1;

		Debug.Log("UpdateSelectedRaceUi: selectedRaceIndex: " + selectedRaceIndex);

		for (int raceUiIndex = 0; raceUiIndex < _numRacesDisplayed; raceUiIndex++ )
		{
			bool shouldBeActive = raceUiIndex == selectedRaceIndex;
			_incompleteRaceActiveBg[raceUiIndex].SetActive(shouldBeActive);
			_incompleteRaceInactiveBg[raceUiIndex].SetActive(!shouldBeActive);
		}
	}

	private void InactiveRaceSelected(GameObject inactiveBgGameObj)
	{
		Debug.Log("Inactive BG: " + inactiveBgGameObj.name);
		
		//find first index of matching inactive bg:
		int raceUiIndex = 0;
		bool found = false;

		for (; raceUiIndex < _incompleteRaceActiveBg.Length; raceUiIndex++ )
		{
			var inactiveBgToCheck = _incompleteRaceInactiveBg[raceUiIndex];
			
			if (inactiveBgGameObj == inactiveBgToCheck)
			{
				found = true;
				break;
			}
		}
		
		if (!found)
		{
			return;
		}
		
		// _raceDatum can hold fewer races than there are panels, so a tapped panel may have no
		// race.
		if (raceUiIndex >= _raceDatum.Length)
		{
			return;
		}

		// Only active races can be selected by tapping.
		if (_raceDatum[raceUiIndex]._raceStatus != FF7.CrewBattleEvent.RaceStatus.Active)
		{
			return;
		}
		
		UpdateSelectedRace(raceUiIndex);
		
		UpdateSelectedRaceUi();
	}

	private void RaceInfoClicked(GameObject raceInfoGameObjToMatch)
	{
		Debug.Log("Race info: " + raceInfoGameObjToMatch.name);

		int raceUiIndex = 0;
		bool found = false;
		
		for (; raceUiIndex < _incompleteRaceActiveBg.Length; raceUiIndex++ )
		{
			var infoIconObject = _incompleteEventRaceInfoIconObj[raceUiIndex];
			if (infoIconObject == raceInfoGameObjToMatch)
			{
				found = true;
				break;
			}
		}
		
		if (!found)
		{
			return;
		}
		
		if (raceUiIndex >= _raceDatum.Length)
		{
			return;
		}

		var initInfo = new CrewBattleDetail_Popup.InitInfo(_raceDatum[raceUiIndex]);
		WindowManager.Instance.Open(FastWindowLayer.Popup, "CrewBattleDetail_Popup", initInfo, SafeAction.Wrap<WindowManager.WindowInfo>(WindowManager.Instance, info =>
		{
			if(info.closingData != null)
			{
				Debug.Log("crewbattledetail_popup: " + info.closingData.data);
			}
		})
		, false);
	}

	private void GetRefreshedEventAndCities(CrewBattleRace_ExpandedDetailsMarkTwo_Popup.InitInfo initInfo)
	{
		if (_crewBattleEvent == null)
		{
			return;
		}

		//we can't use _crewBattleEvent - because sparx localhost server doesn't return the start time - which is used for checking if race has started
		var allEvents = EB.Sparx.Hub.Instance.EventsManager.GetAllEvents<FF7.CrewBattleEvent>();
		foreach(var cbEvent in allEvents)
		{
			if (cbEvent.Id == _crewBattleEvent.Id)
			{
				initInfo.overallEvent = cbEvent;
				break;
			}
		}

		if (initInfo.overallEvent == null)
		{
			// Falls back to the cached event when the event manager has none with the same Id.
			initInfo.overallEvent = _crewBattleEvent;
		}

		var citiesWithEliteCars = new List<FF7.CrewBattleEvent.City>();
		
		foreach(var curCity in initInfo.overallEvent.Cities)
		{
			citiesWithEliteCars.Add(curCity);
		}
		
		initInfo.crewBattleCities = citiesWithEliteCars.ToArray();
	}

	private void SpawnLeaderboardOrRewardsPopup(GameObject go)
	{
		FF7.CrewBattleEvent currentEvent = null;

		if (_selectedRaceContext != null)
		{
			currentEvent = _selectedRaceContext._crewBattleEvent;
		}
		else
		{
			currentEvent = this._crewBattleEvent;
		}

		Debug.Log("EB.Time.Now: " + EB.Time.Now + " currentEvent.End: " + currentEvent.End);

		Debug.Log("RaceSelect_CrewBattle: spawning expanded details pop-up: race");

		var initInfo = new WindowManager.WindowInitInfo();
		initInfo.sourceName = "RaceSelect_CrewBattle";
		
		CrewBattleRace_ExpandedDetailsMarkTwo_Popup.InitInfo crewInitInfo = new CrewBattleRace_ExpandedDetailsMarkTwo_Popup.InitInfo();

		GetRefreshedEventAndCities(crewInitInfo);

		initInfo.data = crewInitInfo;
		WindowManager.Instance.Open(FastWindowLayer.Popup, "CrewBattleRace_ExpandedDetailsMarkTwo_Popup", initInfo);
	}

	//useful in 2 cases:
	//
	//we need to re-call this function if we un-pause the game and swapped cities (so that we can re-fetch the track data
	//to have  orientation correct)
	//
	//we need to re-run this routine if we get the next city and it was handled via backend
	//(e.g. we had all events unlocked) - we need the map to refresh (so we gotta notify the screen to refresh
	//the call to NotifyRaceScreen(.. new data ..) will result
	//in the map refreshing (race-select screen _citySelectedCB)
	private void NotifyRaceSelectScreen()
	{
		// With no event or no city, the screen is told that nothing is selected.
		if (_crewBattleEvent == null
			|| _raceCity == null)
		{
			RaceSelected(null, null);
			return;
		}

		Debug.Log("NotifyRaceSelectScreen(): selectedRaceIndex: " + (_raceCity != null ? _raceCity.SelectedRaceIndex.ToString() : "null") + " _selectedRaceContext: " + _selectedRaceContext );
		
		//update race and race-metadata:
		if (_selectedRaceContext != null)
		{
			RaceSelected(_selectedRaceContext._raceData, new Profile.RaceEventMetadata(
                                                                parentEvent: _crewBattleEvent,
                                                                subEventRaceId: _selectedRaceContext._raceMetaData.UniqueId,
                                                                citySubEvent: _selectedRaceContext._raceCity)
                								   );
		}
		else
		{
			RaceContext raceContext = null;

			// With no explicit selection, the screen is told about the first race in the list.
			if (_raceDatum.Length > 0)
			{
				raceContext = _raceDatum[0];
			}
			
			if (raceContext != null)
			{
				RaceSelected(raceContext._raceData, new Profile.RaceEventMetadata(
                                                        parentEvent: _crewBattleEvent,
                                                        subEventRaceId: raceContext._raceMetaData.UniqueId,
                                                        citySubEvent: raceContext._raceCity)
                    						);
			}
			else
			{
				RaceSelected(null, null);
			}
		}
	}
	
	private void UpdateSelectedRace(int raceIndex)
	{
		if (_raceCity != null)
		{
			// The raw index is stored on the city before it is range-checked. Any value, including
			// -1, reaches SelectedRaceIndex, which then makes every panel show its inactive
			// background.
			_raceCity.SelectedRaceIndex = raceIndex;
		}

		// An index outside _raceDatum, or having no city, clears the selection.
		// NotifyRaceSelectScreen then falls back to the first race.
		if (raceIndex < 0 || raceIndex >= _raceDatum.Length || (_raceCity == null))
		{
			_selectedRaceContext = null;
		}
		else
		{
			if (_raceDatum[raceIndex]._raceStatus == FF7.CrewBattleEvent.RaceStatus.Active)
			{
				_selectedRaceContext = _raceDatum[raceIndex];
			}
			else
			{
				//we start looking after the tapped race, wrapping around (e.g. if race 1 is selected - then look at 2nd, then 0th)
				int backwardsIndex = raceIndex + 1;
				_selectedRaceContext = null;

				// Searches for an active race, starting after the tapped one and wrapping around.
				// With 3 races and raceIndex 1 it checks 2, then 0, and stops before coming back
				// to 1. With raceIndex 2 it starts at 3, which is reset to 0 straight away. The
				// loop ends with backwardsIndex equal to raceIndex, or at the active race it
				// found.
				for(; backwardsIndex != raceIndex; backwardsIndex++)
				{
					if (backwardsIndex >= _raceDatum.Length)
					{
						backwardsIndex = 0;

						// Needed when raceIndex is 0: the wrap lands on the tapped index, so
						// without this check the loop would test it again.
						if (backwardsIndex == raceIndex)
						{
							break;
						}
					}

					var race = _raceDatum[backwardsIndex];

					if (race._raceStatus == FF7.CrewBattleEvent.RaceStatus.Active)
					{
						_selectedRaceContext = race;
						break;
					}
				}

				// The city stores the index the search stopped at, not the tapped index. The
				// highlight in UpdateSelectedRaceUi therefore follows the active race that was
				// picked.
				if (_raceCity != null)
				{
					_raceCity.SelectedRaceIndex = backwardsIndex;
				}

				raceIndex = backwardsIndex;
			}
		}
		
		Debug.Log("UpdateSelectedRace(..): selectedRaceIndex: " + raceIndex + " _selectedRaceContext: " + _selectedRaceContext);
	}

	private void DisplayRaceInfoIcons(bool show = true)
	{
		_completedRaceInfo.SetActive(show);
		_incompleteRaceInfo.SetActive(show);
	}
	
	//we have this because:
	//when we delay initialisation we can create instances of FF7.CrewBattleEvent and FF7.CrewBattleEvent.City
	private void UpdateEventReferences()
	{
		//get latest event
		var activeCrewBattleEvents = FF7.CrewBattleEvent.GetCrewBattleEvents(true);
		foreach (var curBattleEvent in activeCrewBattleEvents)
		{
			// The reference is only replaced when the event has the same Id but is a different
			// instance.
			if (_crewBattleEvent != null && curBattleEvent.Id == _crewBattleEvent.Id && _crewBattleEvent != curBattleEvent)
			{
                _crewBattleEvent = curBattleEvent;
				break;
			}
		}
		
		if(_crewBattleEvent != null)
		{
			// Snapshot of the previous list, so each city's SelectedRaceIndex can be carried over
			// to the new instances by ServerName.
			var citiesWithElites = _cities.ToArray();
			this._cities = new List<FF7.CrewBattleEvent.City>();

			// A null first entry stands for the pending-event page. It keeps the same layout that
			// InitCity builds.
			if (_crewBattleEvent.IsPendingCrewBattleEvent)
			{
				Debug.Log("_crewBattleEvent.IsPendingCrewBattleEvent");
				_cities.Add(null);
			}

			bool matchedEvent = false;
			
			foreach (var city in _crewBattleEvent.Cities)
			{
				this._cities.Add(city);
				
				// Matches on ServerName and FirstDayStartTime together because the same city can
				// appear more than once in an event. Only the first match is used.
				if(_raceCity != null && !matchedEvent && city.ServerName == _raceCity.ServerName && city.FirstDayStartTime == _raceCity.FirstDayStartTime)
				{
					_raceCity = city;
					matchedEvent = true;
				}

				foreach(var cityWithElite in citiesWithElites)
				{
					if (cityWithElite == null)
						continue;

					if (city.ServerName == cityWithElite.ServerName)
					{
						city.SelectedRaceIndex = cityWithElite.SelectedRaceIndex;
						break;
					}
				}
			}

			// If the shown city is no longer in the event, the first city of the event is shown
			// instead.
			if (_raceCity != null && !matchedEvent && _crewBattleEvent != null)
			{
				foreach (var city in _crewBattleEvent.Cities)
				{
					_raceCity = city;
					break;
				}
				
				Debug.LogWarning("CrewBattleEvent.UpdateEventReferences(): wasn't able to find a matching crew-battle city - so resorting to first city in the list: " + _raceCity);
			}
		}
	}

	//_raceCity, _crewBattleEvent, _cities are updated first
	//this sets _raceDatum

	private void RefreshRaceData()
	{
		Debug.Log("RaceSelect_CrewBattle.RefreshRaceData()");

		// Must run first. It replaces _crewBattleEvent and _raceCity with the latest instances,
		// and the reference comparison below relies on that.
		UpdateEventReferences();

		int selectedRaceIndex = _raceCity != null ? _raceCity.SelectedRaceIndex : -1;

		if (_crewBattleEvent != null)
		{
			int crewBattleRaceIndexJustCompleted = -1;
			int crewBattleRaceIndex = 0;

			var raceDataList = new List<RaceContext>();

            foreach (var city in _crewBattleEvent.Cities)
			{
                //Service side returns the city in the form of servername, i.e [lower-case][space][UpperCase]
                //For exmaple, 'miami Beach'. For data lookup purpose, we still use 'name' which is [tag, first upper case]
                //for example, 'Miami Beach'
                var raceCityName = city.Name;

                Debug.Log("RaceSelect_CrewBattle.RefreshRaceData(): city: " + raceCityName + " trying to match: " + (_raceCity != null ? _raceCity.Name : "null"));

                // Only the displayed city's races are collected. Cities are compared by reference,
                // so UpdateEventReferences must first swap _raceCity for the matching instance in
                // the current event.
                if (_raceCity != city)
                {
                    continue;
                }

                FF7.CrewBattleEvent.RaceStatus citystatus = city.CityStatus();

                Debug.Log("cityStatus: " + citystatus);

                //validated from server end.
                //sequential based on both cities and races, so we ll have all available races here in sequential order
                foreach (var activeRaces in city.Races)
				{
                    foreach (var metaData in activeRaces.Races)
					{
						var raceUid = metaData.Name;

						Debug.Log("RaceSelect_CrewBattle.RefreshRaceData(): race: " + raceUid);

						var raceData = RaceDB.GetRaceData(raceUid);

						if (raceData == null)
						{
							Debug.Log("RaceSelect_CrewBattle.RefreshRaceData(): no race data for: " + raceUid + " cityStatus: " + citystatus);
							
							// Races missing from RaceDB are only requested for cities that have
							// not finished. A finished city will never get new races.
							if(citystatus != FF7.CrewBattleEvent.RaceStatus.Finished)
							{
								// Asks the server for more races at most once every
								// _minTimeIntervalBetweenFetchNext (60) seconds.
								// _lastTimeAttemptedFetchNext starts at construction time, so the
								// first request can only happen 60 seconds after this component is
								// created.
								if(EB.Time.Now - _minTimeIntervalBetweenFetchNext > _lastTimeAttemptedFetchNext)
								{
									_lastTimeAttemptedFetchNext = EB.Time.Now;
                                    
									Debug.Log("CrewBattle RefreshRaceData(): going to call RaceDBManager.Instance.FetchNextAvailableRacesAndUpdateRaceDB");

									//make this container eventually correct by requesting those races (otherwise they will always be missing)
									RaceDBManager.Instance.FetchNextAvailableRacesAndUpdateRaceDB();
								}
							}
						}
						else
						{
							Debug.Log("RaceSelect_CrewBattle.RefreshRaceData(): race category: " + raceData.RaceCategory);

							if (raceData != null
								&& raceData.RaceCategory == RaceDB.RACE_CATEGORY.CREW_BATTLE)
							{
								Debug.Log("CrewBattle: crewBattleRaceIndex: " + crewBattleRaceIndex + " Profile last completed: " + Profile.Instance.JustFinishedSubEventRaceUid + " current race: " + metaData.UniqueId);

                                //ensure that we handle the case where we get back a race that we already have in our
                                //list (we see this when we complete a race - and request next city - it can get us the current race as well as
                                //the next race)
                                if (!string.IsNullOrEmpty(Profile.Instance.JustFinishedSubEventRaceUid)
                                    && Profile.Instance.JustFinishedSubEventRaceUid == metaData.UniqueId)
								{
									// Remembers where the race just finished by the player sits in
									// this list, so the selection can step past it below.
									crewBattleRaceIndexJustCompleted = crewBattleRaceIndex;
								}
								
								// Only the first race in an active city is auto-selected, and only
								// when nothing is selected yet (-1).
								if (selectedRaceIndex == -1
									&& (citystatus == FF7.CrewBattleEvent.RaceStatus.Active))
								{
									//we select the first race that has already started
									selectedRaceIndex = crewBattleRaceIndex;
								}
								
								//determine status of this specific race
								int raceIndexToReturn;
								// Each race takes its status from its own active-race group. A
								// city can therefore list finished, active and pending races
								// together.
								FF7.CrewBattleEvent.RaceStatus raceStatusActive = FF7.CrewBattleEvent.RaceCityActive(city, raceCityName, activeRaces, out raceIndexToReturn);
								raceDataList.Add(new RaceContext(_crewBattleEvent, city, activeRaces, raceData, raceStatusActive, metaData));
								crewBattleRaceIndex += 1;
							}
						}
					}
				}
			}

			_raceDatum = raceDataList.ToArray();

			bool validRaceData = _raceDatum.Length > 0;

            if (!validRaceData)
			{
				selectedRaceIndex = -1;
			}

			//show popup icon initially
			if (_popupLink != null)
			{
				_popupLink.SetActive(_raceCity != null);
			}

			Debug.Log("RefreshRaceData(): crewBattleRaceIndexJustCompleted: " + crewBattleRaceIndexJustCompleted + " _raceDatum: " + _raceDatum.Length);
			
			//if we just completed a race - this occurs when we complete the final race in the event - we still have
			//the previous race selected, but we need to update the selected race index to reflect we want the next one, to be up and active (e.g. Miami on Saturday)
			if (crewBattleRaceIndexJustCompleted != -1)
			{
				// Moves the selection past the race just finished, wrapping to the first one. With
				// 3 races and index 2 just completed, 2 + 1 = 3 is out of range, so 0 is selected.
				selectedRaceIndex = crewBattleRaceIndexJustCompleted + 1;

				if (selectedRaceIndex >= _raceDatum.Length)
				{
					selectedRaceIndex = 0;
				}
				
				Debug.Log("RefreshRaceData(): raceIndexToUse: " + selectedRaceIndex);
			}

			UpdateSelectedRace(selectedRaceIndex);
			UpdateRaceInfo();
		}
		else
		{
			//_crewBattleEvent is null

			var activeCrewBattleEvents = FF7.CrewBattleEvent.GetCrewBattleEvents(true);
			foreach (var curBattleEvent in activeCrewBattleEvents)
			{
				Debug.Log("RaceSelect_CrewBattle.RefreshRaceData(): valid CrewBattleEvent: " + curBattleEvent.Id + " and " + curBattleEvent.Type);
			}
			
			//we hit this when a race exists (e.g. the PS3 race needs to play before you can play any more crew-battle races)
			//but there are not cities for the current crew-battle event
		}

		if (_selectedRaceContext == null)
		{
			Debug.Log("RaceSelect_CrewBattle.RefreshRaceData(): wasn't able to find any 'crew_battle' races");

			UpdateRaceInfo();
		}
		
		NotifyRaceSelectScreen();
	}

	//to be overwritten.  Client initialization works here.
	public override void Show()
	{
		base.Show();

		Debug.Log("RaceSelect_CrewBattle.Show()");

		BuildScreen();

		// show intro popup if this is the first time we're seeing the screen
		if( !Profile.Instance.AccessedCrewBattle)
		{
			Profile.Instance.AccessedCrewBattle = true;
			WindowManager.Instance.Open(FastWindowLayer.Popup, "CrewBattleIntro_Popup", null, SafeAction.Wrap<WindowManager.WindowInfo>(WindowManager.Instance, info =>
			{
				if(info.closingData != null)
				{
					Debug.Log("crewbattleintro_popup: " + info.closingData.data);
				}
			})
			, false);
		}

		NotifyRaceSelectScreen();
	}

	void OnDisable()
	{
		Debug.Log("RaceSelect_CrewBattle.OnDisable()");
		mScreenVisible = false;
	}

	void OnEnable()
	{
		Debug.Log("RaceSelect_CrewBattle.OnEnable()");

		mScreenVisible = true;
		StartCoroutine(UpdateTimerCoroutine ());
	}

	private void HaveUiReflectCrewBattleEventActive(bool crewBattleEventRunning)
	{
		var seasonObj = Util.GetObjectExactMatch(this.gameObject, "Season");
		if (seasonObj != null)
		{
			seasonObj.SetActive(crewBattleEventRunning);
		}
		
		var racInfoObj = Util.GetObjectExactMatch(this.gameObject, "RaceInfo");
		if (racInfoObj != null)
		{
			racInfoObj.SetActive(crewBattleEventRunning);
		}
		
		var chooseCityGroupObj = Util.GetObjectExactMatch(this.gameObject, "ChooseCityGroup");
		if (chooseCityGroupObj != null)
		{
			chooseCityGroupObj.SetActive(crewBattleEventRunning);
		}
		
		var selectObj = Util.GetObjectExactMatch(this.gameObject, "RaceSelect_Online_Leaders");
		if (selectObj != null)
		{
			selectObj.SetActive(crewBattleEventRunning);
		}
		
		var piReqObj = Util.GetObjectExactMatch(this.gameObject, "MinPiReq");
		if (piReqObj != null)
		{
			piReqObj.SetActive(crewBattleEventRunning);
		}
		
		var classReqObj = Util.GetObjectExactMatch(this.gameObject, "ClassRequirement");
		if (classReqObj != null)
		{
			classReqObj.SetActive(crewBattleEventRunning);
		}
		
		var myRankObj = Util.GetObjectExactMatch(this.gameObject, "MyRank");
		if (myRankObj != null)
		{
			myRankObj.SetActive(crewBattleEventRunning);
		}
		
		var standInObj = Util.GetObjectExactMatch(this.gameObject, "NoActiveCrewBattleEvent");

		// This object is assumed to exist. The others above are optional.
		standInObj.SetActive(!crewBattleEventRunning);
	}
	
	private void UpdateRaceInfoForUnfinishedCity()
	{
		_incompleteRaceBannerLabel.text = string.Empty;
		
		for (int i = 0; i < _numRacesDisplayed; i++)
		{
			_incompleteRaceTimerLabels[i].text = string.Empty;

			//by default all "Inactive Races" state icons should be hidden
			_incompleteEventRaceLockIconObj[i].SetActive(false);
			_incompleteEventRaceCompleteIconObj[i].SetActive(false);
			
			//we have 1 less race than we have UI panels
			if (i >= _raceDatum.Length)
			{
				_incompleteRaceActiveBg[i].SetActive(false);
				_incompleteRaceInactiveBg[i].SetActive(true);
				
				_incompleteRaceTypeIconLabels[i].text = string.Empty;

				_incompleteEventRaceInfoIconObj[i].SetActive(false);
				
				if (_classRequirementSprites[i] != null)
				{
					_classRequirementSprites[i].spriteName = string.Empty;
				}
			}
			else
			{
				RaceContext race = _raceDatum[i];
				
				if (race != null)
				{
					_incompleteRaceTypeIconLabels[i].text = FastUtils.RaceTypeIconFontChar(race._raceData.RaceType);

					int raceIndexToReturn;

					//so we can show the race as selected - for the additional configured time after it has finished
					FF7.CrewBattleEvent.RaceStatus raceTypeActive = FF7.CrewBattleEvent.RaceCityActive(race._raceCity, race._raceData.RaceCity, race._activeRace, out raceIndexToReturn);
					
					if (raceTypeActive == FF7.CrewBattleEvent.RaceStatus.Finished)
					{
						_incompleteEventRaceCompleteIconObj[i].SetActive(true);
					}
					else if (raceTypeActive == FF7.CrewBattleEvent.RaceStatus.Pending)
					{
						_incompleteEventRaceLockIconObj[i].SetActive(true);
					}
					
					_incompleteEventRaceInfoIconObj[i].SetActive(true);

					if (_classRequirementSprites[i] != null)
					{
						string classDisplayName = CarDB.GetCarClassName(race._raceMetaData.ClassReq);
						
						if (!string.IsNullOrEmpty(classDisplayName))
						{
							// The sprite name is the prefix followed by the class name. An unknown
							// class clears the sprite.
							_classRequirementSprites[i].spriteName = kClassSpritePrefix + classDisplayName;
						}
						else
						{
							_classRequirementSprites[i].spriteName = string.Empty;
						}
					}
				}
			}
		}
		
		Debug.Log("UpdateRaceForUnfinishedCity: selectedRaceIndex: " + (_raceCity != null ? _raceCity.SelectedRaceIndex : -1));
		
		UpdateSelectedRaceUi();

	}

	private System.Collections.IEnumerator RepositionEmblems()
	{
		//we need to wait several frames before the layout for our icons final:
		int frameCount = 0;
		
		// Waits _numFramesToWaitToReposition (3) frames before showing the panels.
		while (frameCount < _numFramesToWaitToReposition)
		{
			yield return null;
			++frameCount;
		}
		
		//now that we know our exact positions - unhide our icons:
		while (_completedRaceIconsToSetVisible.Count > 0)
		{
			var completedRaceIcon = _completedRaceIconsToSetVisible[0];
			
			// The icon is removed before it is shown, so the while loop always ends, including
			// when the same panel was queued twice.
			_completedRaceIconsToSetVisible.Remove(completedRaceIcon);
			
			completedRaceIcon.SetActive(true);
		}
	}

	/// <summary>
	/// Contenders still waiting for their alliance details to load before they can fill an emblem
	/// panel.
	/// </summary>
	private List<EventsEvent.CompetitorRank> _topCompetitors = new List<EventsEvent.CompetitorRank>();
	
	//emblem for completed city
	//make all _completedRaces gameobjects active
	//
	//this is an async function call, and since the UI initialisation code makes other UI elements active/visible
	//we don't want our _completedRaces icons to be visible until we have a chance to position them, which happens
	//asynchronously
	//
	//(we want the previous icons inside the _completedRaces object to animate in before this container icon animates in)
	//(if we iterate through it)
	private void UpdateCompletedCityTopContenderEmblems(string err, EB.Sparx.AlliancesDB db)
	{
		int iconIndex = -1;
		
		EB.Sparx.EventsEvent.CompetitorRank rankToRemove = null;
		
		// Each callback fills only one panel: the first competitor whose alliance has already
		// loaded and whose rank fits a panel. That competitor is then removed, so the next
		// callback moves on to the following one.
		foreach (var competitor in _topCompetitors)
		{
			//as competitors and ranks are ordered in easily gettable format - we just loop then from "lowest" to "highest":
			iconIndex = competitor.Rank - 1;
			
			Debug.Log("UpdateCompletedCityTopContenderEmblems(..): iconIndex: " + iconIndex + " competitor: " + competitor.Name + " " + JSON.Stringify(competitor.Source));
			
			Alliance alliance = EB.Sparx.Hub.Instance.AlliancesManager.DB.GetAlliance(competitor.UserID);
			
			//because we load this function asynchronously - we don't know that _crewBattleNameAndRanks will always have valid frames at that point
			if(alliance == null)
			{
				Debug.LogWarning("UpdateCompletedCityTopContenderEmblems(..): CrewBattle: wasn't able to find alliance for: " + competitor.UserID 
				                +
				                ".  This can happen if the _topCompetitors container was populated with query and async function hasn't returned yet");
				// The alliance may not have loaded yet. The competitor stays in the list and is
				// filled by a later callback.
				continue;
			}
			
			if (iconIndex >= 0 && iconIndex < _numRacesDisplayed)
			{
                _numericRankLabel[iconIndex].text = competitor.Rank.ToString();
				
				AllianceEmblemHelper.Recipe recipe = new AllianceEmblemHelper.Recipe(alliance.data);
				
				Debug.Log("emblem[" + iconIndex + "]: recipe: " + recipe.ToJson());

				if (_emblems[iconIndex] == null)
				{
					EB.Debug.LogWarning("UpdateCompletedCity-CrewEmblems: missing emblem for index " + iconIndex);
				}
				else
				{
					_emblems[iconIndex].Initialize(recipe, AlliancesDefinitions.Axis.None, null);
				}

                _completedRaceCrewNameLabel[iconIndex].text = alliance.name;

				_completedRaceIconsToSetVisible.Add(_completedRaces[iconIndex]);
				
				rankToRemove = competitor;
				
				break;
            }
            else
            {
				Debug.Log("UpdateCompletedCityTopContenderEmblems(..): invalid icon index: " + iconIndex);
            }
        }

		//we remove the rank (so we don't support matching until we have filled up our available emblem placeholders)
		if (rankToRemove != null)
		{
			// Removed here, outside the foreach loop, because changing _topCompetitors while
			// iterating it would throw.
			_topCompetitors.Remove(rankToRemove);
			StartCoroutine(RepositionEmblems());
		}
    }
	
	private void UpdateRaceInfoForCompletedCity(FF7.CrewBattleEvent.City citySubEvent)
	{
		//we init here, so that our iconIndex calculation returns the right value so that we don't end up updating
		//the inappropriate index later in the async callback function:
		
		_topCompetitors = new List<EventsEvent.CompetitorRank>();

		for (int i = 0;i <  _numRacesDisplayed; ++i)
		{
			//we need to set this one active later, after we update the emblem position:
			_completedRaces[i].SetActive(false);
			
			foreach (var curRank in citySubEvent.TopContenders)
			{
				Debug.Log("UpdateRaceInfoForCompletedCity(..): rank: " + curRank.Rank + " i: " + i);

				//we iterate from "lowest" to "highest" value:
				if (curRank.Rank - 1 == i)
				{
					//we keep track of our ranks, by adding them to this container
					_topCompetitors.Add(curRank);
					
					//we need to defer this, since we could end up
					//recreating our _allAlliances container
					EB.Sparx.Hub.Instance.AlliancesManager.GetAllianceDetails(curRank.UserID, SafeAction.Wrap<string, EB.Sparx.AlliancesDB>(this, UpdateCompletedCityTopContenderEmblems));

					break;
				}
			}
		}
	}
	
	private void UpdateIconsUnderCity(bool cityCompleted)
	{
		_completedRaceInfo.SetActive(cityCompleted);
		_currentCityComplete.SetActive(cityCompleted);
		_incompleteRaceInfo.SetActive(!cityCompleted);
	}

	private void DisableAllCityAndRaceWidgets()
	{
		//raceInfo:
		
		//all the completed city ones
		_completedRaceInfo.SetActive(false);
		_currentCityComplete.SetActive(false);
		
		//all the race ones:
		_incompleteRaceInfo.SetActive(false);
	}

    void UpdateRaceInfo() {
		
		RaceContext atLeastOneValidRace = null;
		
		if (_crewBattleEvent == null)
		{
			Debug.Log("UpdateRaceInfo(): (_crewBattleEvent == null)");

			HaveUiReflectCrewBattleEventActive(false);
			return;
		}

		foreach(var race in _raceDatum)
		{
			if (race != null)
			{
				atLeastOneValidRace = race;
				break;
			}
		}

		// Events in READY or COLLECTING_REWARDS may have no races, and no error is logged for
		// them.
		if (atLeastOneValidRace == null
			&& (_crewBattleEvent.State != EventsEvent.EventState.READY
			&& _crewBattleEvent.State != EventsEvent.EventState.COLLECTING_REWARDS))
		{
			Debug.LogError("UpdateRaceInfo(): we have a crew-battle event (state: " + _crewBattleEvent.State + ") - but no valid races");
		}

		HaveUiReflectCrewBattleEventActive(true);
		
		bool cityCompleted = RefreshCity();
		
		Debug.Log("RaceSelect_CrewBattle.UpdateRaceInfo(): city: " + (_raceCity != null ? _raceCity.Name : string.Empty ) + " cityCompleted: " + cityCompleted);
		
		// A finished city shows its top crews. An unfinished city shows its race rows. With no
		// city (the pending page), both sets of widgets are hidden.
		if (!cityCompleted)
		{
			UpdateRaceInfoForUnfinishedCity();
			UpdateIconsUnderCity(cityCompleted);
		}
		//until end of all the races the city is not completed.
		else if(_raceCity != null)
		{
			UpdateRaceInfoForCompletedCity(_raceCity);
			UpdateIconsUnderCity(cityCompleted);
		}
		else
		{
			DisableAllCityAndRaceWidgets();
		}

        Debug.Log("RaceSelect_CrewBattle.UpdateRaceInfo(): cityCompleted: " + cityCompleted);
    }
	
	IEnumerator UpdateTimerCoroutine ()
	{
		Debug.Log("RaceSelect_CrewBattle.UpdateTimerCoroutine(): start");

		// Ticks once per second until OnDisable clears mScreenVisible. OnEnable starts a new loop
		// each time the screen becomes enabled.
		while (mScreenVisible) {
			UpdateTimer();
			yield return new WaitForSeconds (1.0f);
		}
		
		Debug.Log("RaceSelect_CrewBattle.UpdateTimerCoroutine(): end");
	}

	private void BuildScreen()
	{
		InitEvent ();
		InitCity();
		RefreshRaceData();
	}

	//we defer the screen refresh (like we defer UpdateRaceInfo, sometimes) - to avoid a crash.
	//we observed this specific crash on Android on PS3 track ending:
	//NullReferenceException: object reference not set to an instance of an object
	//RaceSelect_CrewBattle.UpdateRaceInfo () (at Assets/Scripts/Screen/Map/RaceSelect_CrewBattle.cs:993)
	//RaceSelect_CrewBattle.UpdateTimer () (at Assets/Scripts/Screen/Map/RaceSelect_CrewBattle.cs:2080)
	//RaceSelect_CrewBattle.UpdateTimerCoroutine () (at Assets/Scripts/Screen/Map/RaceSelect_CrewBattle.cs:1614)
	//UnityEngine.MonoBehaviour:StartCoroutine(String)
	private IEnumerator DeferredRefreshScreen(bool entireScreen = false)
	{
		//when DB gets updated - there is a frame when it returns null - so defer point to the next frame
		yield return 1;

		Debug.Log("DeferredUpdateRaceInfo(): finished wait on a frame - about to refresh entireScreen: " + entireScreen);

		if (entireScreen)
		{
			BuildScreen();
		}
		else
		{
			UpdateRaceInfo();
		}
	}
	
	void UpdateTimer()
	{
		if (_crewBattleEvent == null)
		{
			return;
		}

		//update the countdown to the current city
		//
		//we could theoretically be pending this event - this should be very short-lived  (a couple seconds in fact)
		//since we would just spent the race-request...
		
		int cityTimerEnd = 0; //we init to 0, in case cityStatus is Finished, one wants to disable the timer.
		FF7.CrewBattleEvent.RaceStatus cityStatus = FF7.CrewBattleEvent.RaceStatus.Invalid;
		
		if (_raceCity != null)
		{
			cityStatus = _raceCity.CityStatus();
			
			//we display the race start-time center banner countdown timer
			if (cityStatus == FF7.CrewBattleEvent.RaceStatus.Pending && _raceCity.FirstDayStartTime >= EB.Time.Now )
			{
				cityTimerEnd = _raceCity.FirstDayStartTime;
			}
			else if (cityStatus == FF7.CrewBattleEvent.RaceStatus.Active && EB.Time.Now < _raceCity.LastDayFinishTime)
			{
				cityTimerEnd = _raceCity.LastDayFinishTime;
			}
		}

		if(_raceCity != null)
		{
			if(_incompleteRaceBannerLabel != null)
			{
				// Seconds remaining until cityTimerEnd. A cityTimerEnd of 0 means no countdown,
				// and the banner text is cleared.
				int secondsToStartForNextRace = cityTimerEnd != 0 ? cityTimerEnd - EB.Time.Now : 0;

				if(secondsToStartForNextRace != 0)
				{
						if(cityStatus == FF7.CrewBattleEvent.RaceStatus.Pending)
						{
							_incompleteRaceBannerLabel.text = Localizer.Format("ID_UI_CREW_BATTLE_CITY_STARTS_IN_TIMER", Localizer.FormatTime(secondsToStartForNextRace));
						}
						else if(cityStatus == FF7.CrewBattleEvent.RaceStatus.Active)
						{
							_incompleteRaceBannerLabel.text = Localizer.Format("ID_UI_CREW_BATTLE_CITY_ENDS_IN_TIMER", Localizer.FormatTime(secondsToStartForNextRace));
						}
						else
						{
							_incompleteRaceBannerLabel.text = string.Empty;
						}
				}
				else
				{
					_incompleteRaceBannerLabel.text = string.Empty;
				}

				// Refreshes only when the status changed for the same city that was shown on the
				// previous tick. Swapping cities changes _cityTimerCountdown, which resets the
				// comparison without triggering a refresh.
				if (_currentStatus != cityStatus
					&& _cityTimerCountdown == _raceCity)
				{
					// A city that goes from Pending or Active to anything else redraws the race
					// panels one frame later.
					if (_currentStatus == FF7.CrewBattleEvent.RaceStatus.Pending)
					{
						Debug.Log("UpdateTimer(): Going to refresh due to stale screen: " + _currentStatus);

						StartCoroutine(DeferredRefreshScreen());
					}

					if (_currentStatus == FF7.CrewBattleEvent.RaceStatus.Active)
					{
						Debug.Log("UpdateTimer(): Going to refresh due to stale screen: " + _currentStatus);

						StartCoroutine(DeferredRefreshScreen());
					}
				}

				_currentStatus = cityStatus;
				_cityTimerCountdown = _raceCity;
			}
		}

		//if racecity is null
		else
		{
			//we have a pending event, so we
			//might not have a race-city that we chosen to display
			//in that case, we display the countdown to the start of the event
			
			int eventStartTimer = _crewBattleEvent.Start;
			int secondsUntilEventStart = eventStartTimer - EB.Time.Now;
			
			// While the event start is in the future, the flag records that a countdown was shown.
			if (_pendingEventTimerLabel != null && secondsUntilEventStart > 0)
			{
				_updatingPendingEventTimer = true;
				_pendingEventTimerLabel.text = EB.Localizer.FormatTime(secondsUntilEventStart);
			}
			else
			{
				// Once the countdown reaches zero, the whole screen is rebuilt exactly once.
				// Clearing the flag stops it from rebuilding every second after that.
				if (_updatingPendingEventTimer)
				{
					_updatingPendingEventTimer = false;

					StartCoroutine(DeferredRefreshScreen(entireScreen: true));
				}
			}
		}
	}
	
	bool ActiveCrewBattleExists()
	{
		IEnumerable<FF7.CrewBattleEvent> crewBattleEvents = FF7.CrewBattleEvent.GetCrewBattleEvents (true);
		
		// True when at least one active crew-battle event exists.
		if (crewBattleEvents.GetEnumerator().MoveNext())
		{
			return true;
		}

		return false;
	}

	//returns -1 if not found
	//note we store a reference to the city that has ended - so that we can select its competitor and rank
	int FindFirstOccurenceOfCity(string name)
	{
        // Returns the index of the first city with this Name. Null entries are skipped.
        for (int i = 0; i < _cities.Count; i++)
		{
            //null entries stand for the pending event
            if (_cities[i] == null)
                continue;
            if (_cities[i].Name == name)
				return i;
        }
		
		return -1;
	}

	private void InitCity()
	{
		// Rebuilt from scratch, so the list index always matches the swipe position.
		_cities.Clear ();
		
		if (_crewBattleEvent == null)
		{
			Debug.LogWarning("InitCity(): No event");
			return;
		}
		
		if (_crewBattleEvent.IsPendingCrewBattleEvent)
		{
			Debug.Log("_crewBattleEvent.IsPendingCrewBattleEvent");
			_cities.Add(null);
		}
		
		foreach (var curCity in _crewBattleEvent.Cities)
		{
			// Duplicates in the event's city list are skipped, so each city gets one swipe page.
			if (_cities.Contains(curCity))
			{
				Debug.LogWarning("InitCity(): already have " + curCity.Name + " in our _cities container");
				continue;
			}
			
			_cities.Add(curCity);
			
			Debug.Log("InitCity(): added city: " + curCity.SubEventName + " start: " + curCity.Start + " size: " + _cities.Count);
			
			//if we pick the right city - that is okay - b/c we handle any overlap where "victoria" (warm)
			//also happens to be "victoria" (cold)
			//we don't want to pick the first "victoria" we come across - we want to pick "active" one if a city
			//is active!
			
			//only update this the first time we cycle thru all cities
			if(_raceCity == null)
			{
				//we need to see if the user just completed a race - if this is the case - then we look for the race the user just completed:
				if (curCity.CityStatus() == FF7.CrewBattleEvent.RaceStatus.Active
					&& string.IsNullOrEmpty(Profile.Instance.JustFinishedSubEventRaceUid) == false)
				{
					// Blindly search for the matching uid. 
					// Theoratically the server return the race within the max number of days
					// of the city. So it may be possible that a race return of city A happens
					//to be in city B.
					string curSubEventUid = Profile.Instance.JustFinishedSubEventRaceUid;
					
					Debug.Log("CrewBattle InitCity(): SubEventUid: " + curSubEventUid);
					
					//it seems in the simulator - cities have no active races - if they aren't active - (but the server puts all the races back so I dunno if this will happen in real life)
                    foreach (var activeRaces in curCity.Races)
                    {
                        foreach (var metaData in activeRaces.Races)
					    {
						    // Matched by UniqueId across every active-race group of the city.
						    if (metaData.UniqueId == curSubEventUid)
						    {
							    Debug.Log("CrewBattle InitCity(): found matching race UID!");
							    _raceCity = curCity;
							    break;
						    }
						    else if (_raceCity != null)
						    {
							    break;
						    }
					    }

                        if (_raceCity != null)
                        {
                            break;
                        }
                    }
				}
				else
				{
					//this will be hit if user hasn't just completed a race (so it won't pick a city that
					//was just completed - even if its status is active?)
					Debug.Log("CrewBattle InitCity(): user didn't just complete a crew-battle race (in a city that is still active)");
					
					FF7.CrewBattleEvent.RaceStatus activeCity = curCity.CityStatus();
					
					// Otherwise the first active city is used. _raceCity is set only once, so
					// later active cities do not replace it.
					if (activeCity == FF7.CrewBattleEvent.RaceStatus.Active)
					{
						_raceCity = curCity;
					}
				}
			}
		}
		
        //when we don't launch directly from completing an event - (e.g. by tapping event icon on map screen)
		//then we need to make sure we populate the city properly
		if (!_crewBattleEvent.IsPendingCrewBattleEvent && _raceCity == null)
		{
			FF7.CrewBattleEvent.City firstNonPendingCity = null;
			
			foreach (var city in _crewBattleEvent.Cities)
			{
				//we have not found a city, but we start at the first city in the list
				if (firstNonPendingCity == null)
				{
					firstNonPendingCity = city;
				}

				var cityStatus = city.CityStatus();
				
				//if city is pending - then show that one
				if (cityStatus == FF7.CrewBattleEvent.RaceStatus.Pending)
				{
					_raceCity = city;
				}
				
				if (_raceCity != null)
				{
					break;
				}
			}
			
			//if we didn't find an active or pending city - then show first in the list
			if (_raceCity == null)
			{
				_raceCity = firstNonPendingCity;
			}
		}

		// Arrows are only wired when there is more than one entry. Otherwise they are hidden.
		if(_cities.Count > 1 )
		{
			var nextArrowButton =  Util.FindComponent<BoxCollider>(_nextArrow).gameObject;
			UIEventListener.Get(nextArrowButton).onClick = ((GameObject go) => { NextCity(); });
			
			var prevArrowButton =  Util.FindComponent<BoxCollider>(_prevArrow).gameObject;
			UIEventListener.Get(prevArrowButton).onClick = ((GameObject go) => { PrevCity(); });
		}
		else
		{
			NGUITools.SetActive(_nextArrow, false);
			NGUITools.SetActive(_prevArrow, false);
		}
	}
	
	private void NextCity()
	{
		// _nextCityIndex is set by RefreshCity. When it equals _cities.Count there is no next
		// city.
		if(_nextCityIndex >= _cities.Count)
		{
			return;
		}
        // Ignores taps and drags while a transition is playing. The flag is cleared in the
        // completion callback, just before the city switches.
        if (!_cityTransitioning)
        {
            _cityTransitioning = true;

            DisplayRaceInfoIcons(false);
			
			UIAudioManager.Instance.PlayAudio("ff7_ui_photo_switch_location", AudioEmitter.PlayMode.NextInLoop);
  
               _transitions.PlayTransitionByName(kNextCityTransitionName, SafeAction.Wrap(this, () => {
                                                                                                      	_cityTransitioning = false;
                                                                                                      	UpdateCity(_nextCityIndex);
                                                                                              }), false);
        }
    }
    
    private void PrevCity()
    {
        // _prevCityIndex is -1 when the first entry is shown.
        if (_prevCityIndex >= 0)
        {

            if (!_cityTransitioning)
            {
            
                _cityTransitioning = true;

                DisplayRaceInfoIcons(false);
               UIAudioManager.Instance.PlayAudio("ff7_ui_photo_switch_location", AudioEmitter.PlayMode.NextInLoop);

                _transitions.PlayTransitionByName(kPrevCityTransitionName, SafeAction.Wrap(this, () => {
					                                                                     _cityTransitioning = false;
					                                                                     Debug.Log("RaceSelect_CrewBattle.PrevCity(): _prevCityIndex: " + _prevCityIndex);
					                                                                     UpdateCity(_prevCityIndex);
					                                                                 }), false);
            }
        }
	}
	
	private void UpdateCity(int cityIndex)
	{
		Debug.Log("RaceSelect_CrewBattle.UpdateCity(..): cityIndex: " + cityIndex + " _cities.Count: " + _cities.Count);

		// Out-of-range indices are ignored. A null entry is valid and shows the pending-event
		// page.
		if(cityIndex < _cities.Count && cityIndex >= 0)
		{
			_raceCity = _cities[cityIndex];
			
			Debug.Log("RaceSelect_CrewBattle.UpdateCity(): " + (_raceCity == null ? "show pending event screen" : _raceCity.Name));
			
			RefreshRaceData();
		}
	}

	private static string GetLocalizedAbbreviatedMonth(int month)
	{
		// Expects a month from 1 to 12. Any other value is returned as its number.
		switch (month)
		{
			case 1:
				return "ID_UI_COMMON_DATETIME_ABBRV_MONTH_JAN";
			case 2:
				return "ID_UI_COMMON_DATETIME_ABBRV_MONTH_FEB";
			case 3:
				return "ID_UI_COMMON_DATETIME_ABBRV_MONTH_MAR";
			case 4:
				return "ID_UI_COMMON_DATETIME_ABBRV_MONTH_APR";
			case 5:
				return "ID_UI_COMMON_DATETIME_ABBRV_MONTH_MAY";
			case 6:
				return "ID_UI_COMMON_DATETIME_ABBRV_MONTH_JUNE";
			case 7:
				return "ID_UI_COMMON_DATETIME_ABBRV_MONTH_JULY";
			case 8:
				return "ID_UI_COMMON_DATETIME_ABBRV_MONTH_AUG";
			case 9:
				return "ID_UI_COMMON_DATETIME_ABBRV_MONTH_SEPT";
			case 10:
				return "ID_UI_COMMON_DATETIME_ABBRV_MONTH_OCT";
			case 11:
				return "ID_UI_COMMON_DATETIME_ABBRV_MONTH_NOV";
			case 12:
				return "ID_UI_COMMON_DATETIME_ABBRV_MONTH_DEC";
		}

		return month.ToString();
	}
	
	private bool UpdateCityGroup(GameObject cityObj, FF7.CrewBattleEvent.City activeCity)
	{
		// A missing cityObj reports the city as completed.
		bool cityCompleted = true;
		
		if (cityObj == null)
		{
			return cityCompleted;
		}
		
		// Hides the city visuals for a preview slot that has no city. The return value is false.
		if (activeCity == null)
		{
			var cityTexObj = Util.GetObjectExactMatch(cityObj, "CityTex");
			cityTexObj.SetActive(false);
			
			var cityTitleObj = Util.GetObjectExactMatch(cityObj, "CityTitle");
			cityTitleObj.SetActive(false);
			
			var popupLink = Util.GetObjectExactMatch(cityObj, "PopupLink");
			popupLink.SetActive(false);
			
			var overlayObj = Util.GetObjectExactMatch(cityObj, "Overlay");
			overlayObj.SetActive(false);

			var lockIconObj = Util.GetObjectExactMatch(cityObj, "LockIcon");
			lockIconObj.SetActive(false);

			var bannerActive = Util.GetObjectExactMatch(cityObj, "BannerTextureActive");
			bannerActive.SetActive(false);

			return false;
		}
		
		var currentCityTitleObj = Util.GetObjectExactMatch(cityObj, "CityTitle");

		var cityNameObj = Util.GetObjectExactMatch(currentCityTitleObj, "CityNameLabel");
		var cityTitleLabel = cityNameObj.GetComponent<UILabel>();
		cityTitleLabel.text = activeCity.LocalizedFullName;
		
		var currentCityTexObj = Util.GetObjectExactMatch(cityObj, "CityTex");
		UIUtils.SetTextureRef(currentCityTexObj, RaceDB.GetCityTexturePath(activeCity.Name));
		
		Debug.Log("activeCity.End: " + activeCity.End + " EB.Time.Now: " + EB.Time.Now);
        int cityStart = activeCity.FirstDayStartTime;
        int cityEnd = activeCity.LastDayFinishTime;

        var cityStatus = activeCity.CityStatus();

        cityCompleted = cityStatus == FF7.CrewBattleEvent.RaceStatus.Finished;

        Debug.Log("UpdateCityGroup(): city: " + activeCity.ServerName + " " + activeCity.SubEventName + " start: " + activeCity.FirstDayStartTime
         + " end: " + activeCity.LastDayFinishTime + " cityCompleted: " + cityCompleted + " now: " + EB.Time.Now);
		
		var popupLinkObj = Util.GetObjectExactMatch(cityObj, "PopupLink");
		var popupLabelObj = Util.GetObjectExactMatch(popupLinkObj, "PopUpLabel");
		var popupLabel = popupLabelObj.GetComponent<UILabel>();
		popupLabel.text = "ID_UI_CREW_BATTLE_CITY_LEADERBOARD";
		
		//center timer
		
		//times come from the server in GMT
        var startTimeGmt = EB.Time.FromPosixTime(cityStart);
		string abbrvMonthLocKeyStart = GetLocalizedAbbreviatedMonth(startTimeGmt.Month);
		abbrvMonthLocKeyStart = Localizer.Format(abbrvMonthLocKeyStart);
		string abbrvMonthStart = abbrvMonthLocKeyStart;
		
        var endTimeGmt = EB.Time.FromPosixTime(cityEnd);
		string abbrvMonthLocKeyEnd = GetLocalizedAbbreviatedMonth(endTimeGmt.Month);
		abbrvMonthLocKeyEnd = Localizer.Format(abbrvMonthLocKeyEnd);
		string abbrvMonthEnd = abbrvMonthLocKeyEnd;
		
		string timeRange = string.Format("{0} {1} - {2} {3}", abbrvMonthStart, startTimeGmt.Day, abbrvMonthEnd, endTimeGmt.Day);
		
		var cityTimeObj = Util.GetObjectExactMatch(cityObj, "CityTimerLabel");
		var cityTimeLabel = cityTimeObj.GetComponent<UILabel>();
		cityTimeLabel.text = timeRange;
		
		// The city is locked until its first day's start time.
		bool cityLocked = EB.Time.Now < cityStart;
		
		var lockIcon = Util.GetObjectExactMatch(cityObj, "LockIcon");
		lockIcon.SetActive(cityLocked);
		
		var cityLockedLabel = Util.GetObjectExactMatch(cityObj, "CityLockedLabel");
		cityLockedLabel.SetActive(cityLocked);

		Debug.Log("cityTitleLabel.alpha: " + cityTitleLabel.alpha);
		
		// Finished cities have their title drawn at full alpha. All others are drawn dimmer.
		if (cityCompleted)
		{
			cityTitleLabel.alpha = 1.0f;
		}
		else
		{
			cityTitleLabel.alpha = 0.3686275f;
		}
		
		return cityCompleted;
	}
	
	//loops through cities and setups next and previous cities
	//returns if the current city is complete
	private bool RefreshCity()
	{
		bool cityCompleted = false;
		// A null _raceCity means the pending-event page is shown, and that page has no race
		// panels.
		bool cityPending = (_raceCity == null);

		if (cityPending)
		{
			_raceInfo.SetActive(false);
		}
		else
		{
			var rootCity = Util.GetObjectExactMatch(this.gameObject, "CityGroup");
			cityCompleted = UpdateCityGroup(rootCity, _raceCity);
			
			if(_bannerTextureActive != null && _bannerTextureInactive != null)
			{
				int cityStart = _raceCity.FirstDayStartTime;
				// The active banner is shown only after the city's first start and before the city
				// has finished.
				bool bannerActive = !cityCompleted 
					&& EB.Time.Now > cityStart;
				
				_bannerTextureActive.SetActive(bannerActive);
                _bannerTextureInactive.SetActive(!bannerActive);
            }
        }

		if (_eliteCarLabel != null && _raceCity != null)
		{
			string eliteCarName = string.Empty;

			CarDB.CarMetaData metaData = CarDB.GetCarMetaData(_raceCity.EliteCar);

			//if this car is not even in the metadata (e.g. not in HUB)
			if (metaData != null)
			{
				eliteCarName = metaData.friendlyName;

				_eliteCarLabel.text = Localizer.Format("ID_UI_RACE_SELECT_ELITE_CAR_BONUS", eliteCarName);
			}

			// Visibility follows whether an elite car is set, whether or not its metadata was
			// found.
			NGUITools.SetActive(_eliteCarLabel.gameObject, !string.IsNullOrEmpty(_raceCity.EliteCar));
		}
		
		//when pending event is active - we don't display any city properties:
		_pendingEventStartInfo.SetActive(cityPending);
		_currentCityInfoObj.SetActive(!cityPending);

		for(int i = 0; i < _cities.Count; i ++)
		{
			if(_cities[i] == _raceCity)
			{
				Debug.Log("RaceSelect_CrewBattle.RefreshCity(..): city: " + (_raceCity != null ? _raceCity.Name : string.Empty));

				// Neighbours of the shown entry. With entries [null, A, B] and A shown, prev is 0
				// (the pending page) and next is 2.
				_prevCityIndex = i - 1;
				
				bool prevCityActive = _prevCityIndex >=0;

                _prevCityObj.SetActive(prevCityActive);
				_prevArrow.SetActive(prevCityActive);

                _nextCityIndex =	i + 1;

				bool nextCityActive = _nextCityIndex < _cities.Count;
				
                _nextCityObj.SetActive(nextCityActive);
				_nextArrow.SetActive(nextCityActive);

                break;
			}
		}

		if (_prevCityIndex >= 0 && _prevCityIndex < _cities.Count)
		{
			
            // The pending-event entry has no city, so the preview's city visuals are hidden.
            if(_cities[_prevCityIndex] == null)
			{
	                //put the pending event screen here.
    			    Debug.Log("show pending event screen here ");
                    UpdateCityGroup(_prevCityObj, null);
			}
			else
			{
		        UpdateCityGroup(_prevCityObj, _cities[_prevCityIndex]);
     	    }
		}

		// A null next entry is not drawn. Only index 0 can be null, and it is never a next entry.
		if (_nextCityIndex >= 0 
			&& _nextCityIndex < _cities.Count
			&& _cities[_nextCityIndex] != null)
		{
			UpdateCityGroup(_nextCityObj, _cities[_nextCityIndex]);
		}
		
		if (_transitions == null)
		{
			Debug.LogError("Cannot find transitions!");
			return cityCompleted;
		}

		UITransition.Transition nextCityTransition = _transitions.GetTransition(kNextCityTransitionName);
		
		if (nextCityTransition == null)
		{
			Debug.LogWarning("Can't find transition: " + kNextCityTransitionName);
		}
		else
		{
			// Both transitions are reset to their start so the next swipe plays from the
			// beginning.
			nextCityTransition.JumpToStart();
		}
		
		UITransition.Transition prevCityTransition = _transitions.GetTransition(kPrevCityTransitionName);
		
		if (prevCityTransition == null)
		{
			Debug.LogWarning("Can't find transition: " + kPrevCityTransitionName);
		}
		else
		{
			prevCityTransition.JumpToStart();
		}
		
		return cityCompleted;
	}
	
	/// <summary>
	/// Everything needed to show and launch one crew-battle race: the event, the city, the
	/// active-race group it came from, the race data, its status when the list was built, and the
	/// server metadata. One instance per row in _raceDatum.
	/// </summary>
	public class RaceContext
	{
		public FF7.CrewBattleEvent _crewBattleEvent;
		public FF7.CrewBattleEvent.City _raceCity;
		public FF7.CrewBattleEvent.ActiveRaces _activeRace;
		public RaceDB.RaceData _raceData;
		public FF7.CrewBattleEvent.RaceStatus _raceStatus;
		public FF7.CrewBattleEvent.RaceMetaData _raceMetaData;
		
		public RaceContext(FF7.CrewBattleEvent crewBattleEvent, FF7.CrewBattleEvent.City raceCity, FF7.CrewBattleEvent.ActiveRaces activeRace, RaceDB.RaceData raceData,
			FF7.CrewBattleEvent.RaceStatus raceStatus, FF7.CrewBattleEvent.RaceMetaData raceMetaData)
		{
			_crewBattleEvent = crewBattleEvent;
			_raceCity = raceCity;
			_activeRace = activeRace;
			_raceData = raceData;
			_raceStatus = raceStatus;
			// Stores the references as given.
			_raceMetaData = raceMetaData;
		}
	}
}
