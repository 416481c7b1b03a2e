/*
 * Challenge banner that lets the player choose a grind race by city and by race type (drag, drift
 * or street). Init wires the three mode buttons and defaults to street. InitCity then builds the
 * city list from the available grind races, sets up the navigation arrows and scroll dots, and
 * picks a starting city. RefreshPractice enables a mode button for each grind race in the current
 * city. It also applies the race that matches both city and mode to the subtitle, icon, difficulty
 * and city art, and passes it to RaceSelected. Arrow clicks play a transition and then call
 * UpdateCity, and _cityTransitioning blocks a second switch while one is running. Token progress
 * is set up in Init, and after the transition in it is refreshed and may trigger a gacha spin
 * before OnTransitionInComplete.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Banner containing the option to select a grind race.
/// </summary>
public class RaceSelect_Challenge : RaceSelect_Banner
{
	public Color _scrollDotActiveColor;
	public Color _scrollDotInactiveColor;
	public GameObject _scrollDotPrefab;
	/// <summary>
	/// Horizontal spacing of the scroll dots: dot i sits at x = 14 * i by default, so three cities
	/// give x 0, 14 and 28.
	/// </summary>
	public float _scrollDotOffset = 14f;
	
	/// <summary>
	/// Filled only by InitCity, with each city once, in order of first appearance; index i here
	/// matches dot i in _scrollDots.
	/// </summary>
	private List<string> _cities = new List<string>();
	private List<GameObject> _scrollDots = new List<GameObject>();
	
	private RaceDB.RACE_TYPE _practiceType;
	private string _raceCity;
	private GameObject _dragBtn;
	private GameObject _driftBtn;
	private GameObject _streetBtn;
	/// <summary>
	/// Neighbours of the current city, computed in RefreshCity with wrap-around and read when an
	/// arrow transition finishes.
	/// </summary>
	private int _prevCityIndex;
	private int _nextCityIndex;
	/// <summary>
	/// True from the start of a city transition until its completion callback, so repeated arrow
	/// taps are ignored.
	/// </summary>
	private bool _cityTransitioning;
	private RaceSelect_PrizeProgress _prog;
	
// API
	public override void Init(Window parent, 
		EB.Action<RaceDB.RaceData, Profile.RaceEventMetadata> onRaceSelectedCB, 
		RaceSelect_Screen.SelectionType selectionType,
		EB.Action onTransitionInCompleteCB)
	{
		base.Init(parent, onRaceSelectedCB, selectionType, onTransitionInCompleteCB);

		GameObject gameMode = EB.Util.GetObjectExactMatch(this.gameObject, "GameMode");
		if (gameMode != null)
		{
			_dragBtn = EB.Util.GetObjectExactMatch(gameMode, "Drag");
			GameObject box = EB.Util.FindComponent<BoxCollider>(_dragBtn).gameObject;
			// Clicks on a mode whose Disabled child is active do nothing; RefreshPractice decides
			// which children are active.
			UIEventListener.Get(box).onClick += delegate(GameObject go)
			{
				if (!IsButtonDisabled(_dragBtn))
				{
					OnModeSelect(RaceDB.RACE_TYPE.DRAG);
				}
			};
			
			_driftBtn = EB.Util.GetObjectExactMatch(gameMode, "Drift");
			box = EB.Util.FindComponent<BoxCollider>(_driftBtn).gameObject;
			UIEventListener.Get(box).onClick += delegate(GameObject go)
			{
				if (!IsButtonDisabled(_driftBtn))
				{
					OnModeSelect(RaceDB.RACE_TYPE.DRIFT);
				}
			};
			
			_streetBtn = EB.Util.GetObjectExactMatch(gameMode, "Street");
			box = EB.Util.FindComponent<BoxCollider>(_streetBtn).gameObject;
			UIEventListener.Get(box).onClick += delegate(GameObject go)
			{
				if (!IsButtonDisabled(_streetBtn))
				{
					OnModeSelect(RaceDB.RACE_TYPE.STREET);
				}
			};
		}
		
		// Street is set before InitCity and RefreshPractice so that the first refresh selects a
		// street race.
		_practiceType = RaceDB.RACE_TYPE.STREET;
		
		// InitCity must run before RefreshPractice, because RefreshPractice matches races against
		// _raceCity.
		InitCity();
		RefreshPractice();
		
		// init the token gacha progress
		_prog = EB.Util.FindComponent<RaceSelect_PrizeProgress>(gameObject);
		if (_prog != null)
		{
			int tokenCount = 0;
			// With no selected race the progress starts at a token count of 0.
			if (_selectedRaceData != null)
				tokenCount = EB.Sparx.Hub.Instance.GachaManager.GetTokenCount(_selectedRaceData.GachaTokenReward);

			_prog.Init(tokenCount, !Profile.Instance.PlayedChallengeTransition, true);
		}

		GameObject description = EB.Util.GetObjectExactMatch(this.gameObject, "RandomDescriptionLabel");
		if (description != null)
		{
			UILabel label = description.GetComponent<UILabel>();

			string desText = EB.Localizer.Format("ID_UI_RANDOM_CHANCEOF_RACE", 20);
			if (label != null && string.IsNullOrEmpty(desText) == false)
			{
				label.text = desText;
			}
		}
	}

	protected override void TransitionInComplete()
	{
		// The flag is only ever raised here; it is never cleared in this class.
		if (Profile.Instance.AccessedChallengeRace == false)
		{
			Profile.Instance.AccessedChallengeRace = true;
		}

		if (_selectedRaceData != null)
		{
			int tokenCount = EB.Sparx.Hub.Instance.GachaManager.GetTokenCount(_selectedRaceData.GachaTokenReward);
			// OnTransitionInComplete fires only after the progress refresh, and after a gacha spin
			// if one is due; with no _prog it is called at once.
			if (_prog != null && _selectedRaceData != null)
			{
				_prog.Refresh(tokenCount, EB.SafeAction.Wrap(this, delegate() {
					if (_prog.CanDoGachaSpin(_selectedRaceData.GachaTokenReward, _selectedRaceData.GachaTokenBox))
					{
						_prog.CheckForGachaSpin(_selectedRaceData.GachaTokenReward, _selectedRaceData.GachaTokenBox, EB.SafeAction.Wrap(this, delegate() {
							OnTransitionInComplete();
						}));
					}
					else
					{
						OnTransitionInComplete();
					}
				}));
			}
			else
			{
				OnTransitionInComplete();
			}
		}
		else
		{
			OnTransitionInComplete();
		}
	}

	public override void Show()
	{
		// Returns to street unless the race currently held by RaceManager is a grind race; in that
		// case its type is kept so the same mode is reselected.
		_practiceType = RaceDB.RACE_TYPE.STREET;
		if (RaceManager.Instance.RaceData != null &&
			RaceManager.Instance.RaceData.RaceCategory == RaceDB.RACE_CATEGORY.GRIND)
		{
			_practiceType = RaceManager.Instance.RaceData.RaceType;
		}
		
		base.Show();
		// Runs after base.Show so the buttons and selected race reflect the _practiceType chosen
		// above.
		RefreshPractice();
	}

	private void SetupModeButtons()
	{
		
	}
	
	private void InitCity()
	{
		// The starting city is picked in priority order: RaceManager's current city if it is in
		// the list, otherwise a ladder race's city that is already collected, otherwise the first
		// city collected.
		string activeCity = string.Empty;
		if (RaceManager.Instance.RaceData != null)
			activeCity = RaceManager.Instance.RaceData.RaceCity;
		
		List<string> races = RaceDB.GetNextAvailableRaceIDList();
		
		foreach(string raceId in races)
		{
			RaceDB.RaceData raceData = RaceDB.GetRaceData(raceId);
			if ( raceData != null )
			{
				// Contains keeps each city once, in the order its first grind race appears.
				if (!_cities.Contains(raceData.RaceCity) && raceData.RaceCategory == RaceDB.RACE_CATEGORY.GRIND)
				{
					_cities.Add(raceData.RaceCity);
				}
				
				// Used only when there is no active city. A later match overwrites an earlier one.
				// A ladder race listed before any grind race of its city is not matched, because
				// that city is not yet in _cities.
				if (raceData.RaceCategory == RaceDB.RACE_CATEGORY.LADDER && _cities.Contains(raceData.RaceCity) && string.IsNullOrEmpty(activeCity))
				{
					_raceCity = raceData.RaceCity;
				}
			}
		}
		
		if (string.IsNullOrEmpty(activeCity) == false && _cities.Contains(activeCity))
		{
			_raceCity = activeCity;
		}
		
		if (string.IsNullOrEmpty(_raceCity) && _cities.Count > 0)
		{
			_raceCity = _cities[0];
		}
		
		// The handlers are assigned with = and not +=, so each replaces any handler already on the
		// arrow.
		if (_cities.Count > 1)
		{
			GameObject navigateNext = EB.Util.GetObjectExactMatch(this.gameObject, "NavArrowGroupNext");
			GameObject boxNext = EB.Util.FindComponent<BoxCollider>(navigateNext).gameObject;
			UIEventListener.Get(boxNext).onClick = delegate(GameObject go)
			{
				NextCity();
			};
			
			GameObject navigatePrev = EB.Util.GetObjectExactMatch(this.gameObject, "NavArrowGroupPrev");
			GameObject boxPrev = EB.Util.FindComponent<BoxCollider>(navigatePrev).gameObject;
			UIEventListener.Get(boxPrev).onClick = delegate(GameObject go)
			{
				PrevCity();
			};
		}
		else
		{
			GameObject nextNavGroup = EB.Util.GetObjectExactMatch(this.gameObject, "NavArrowGroupNext");
			NGUITools.SetActive(nextNavGroup, false);
			
			GameObject prevNavGroup = EB.Util.GetObjectExactMatch(this.gameObject, "NavArrowGroupPrev");
			NGUITools.SetActive(prevNavGroup, false);
		}
	
		// create the scroll dots
		GameObject scrollDots = EB.Util.GetObjectExactMatch(this.gameObject, "ScrollDots");
		if (_scrollDotPrefab != null && scrollDots != null)
		{
			// One dot per city is parented under ScrollDots and named by its index, which
			// UpdateCityScrollDots relies on to match dots with cities.
			for (int i = 0; i < _cities.Count; ++i)
			{
				GameObject m = (GameObject)GameObject.Instantiate(_scrollDotPrefab);
				m.transform.parent = scrollDots.transform;
				float xOffset = _scrollDotOffset * i;
				m.transform.localPosition = new Vector3(xOffset, 0, 0);
				m.transform.localScale = Vector3.one;
				m.name = "CityScrollDot" + i;
				_scrollDots.Add(m);
			}
		}
	}
	
	private void NextCity()
	{
		if (_cityTransitioning == false)
		{
			_cityTransitioning = true;
			UIAudioManager.Instance.PlayAudio("ff7_ui_photo_switch_location");
			// The city changes only once the transition has finished, using _nextCityIndex as
			// computed at the last RefreshCity.
			_transitions.PlayTransitionByName("ChallengeSelectNextCity", EB.SafeAction.Wrap(this, delegate() { 
				_cityTransitioning = false;
				UpdateCity(_nextCityIndex);
			}), false);
		}
	}
	
	private void PrevCity()
	{
		if (_cityTransitioning == false)
		{
			_cityTransitioning = true;
			UIAudioManager.Instance.PlayAudio("ff7_ui_photo_switch_location");
			_transitions.PlayTransitionByName("ChallengeSelectPrevCity", EB.SafeAction.Wrap(this, delegate() { 
				_cityTransitioning = false;
				UpdateCity(_prevCityIndex);
			}), false);
		}
	}
	
	private void UpdateCity(int cityIndex)
	{
		// An out-of-range index is ignored and leaves the current city and mode unchanged.
		if (cityIndex < _cities.Count && cityIndex >= 0)
		{
			_raceCity = _cities[cityIndex];
			// For the city "abudhabi" a chosen drift mode falls back to street before the refresh.
			if (_raceCity == "abudhabi" && _practiceType == RaceDB.RACE_TYPE.DRIFT)
			{
				_practiceType = RaceDB.RACE_TYPE.STREET;
			}
			RefreshPractice();
		}
	}

	private void UpdateCityScrollDots()
	{
		for(int i = 0; i < _scrollDots.Count; ++i)
		{
			// The dot for the city equal to _raceCity gets the active colour, and every other dot
			// gets the inactive colour.
			if (i < _cities.Count)
			{
				if (_cities[i] == _raceCity)
				{
					EB.UIUtils.ApplyTints(_scrollDots[i], string.Empty, _scrollDotActiveColor);
				}
				else
				{
					EB.UIUtils.ApplyTints(_scrollDots[i], string.Empty, _scrollDotInactiveColor);
				}
			}
		}
	}

	private void RefreshCity(string activeCity)
	{
		GameObject city = EB.Util.GetObjectExactMatch(gameObject, "CityGroup");
		if (city != null)
		{
			EB.UIUtils.SetLabelContents(city, "CityNameLabel", RaceDB.GetCityLabel(activeCity), true);
			EB.UIUtils.SetTextureRef(city, RaceDB.GetCityTexturePath(activeCity));
		}

		if (_transitions == null)
		{
			Debug.LogError("Cannot find transitions!");
			return;
		}

		// Example: with cities [a, b, c] and the active city a, prev becomes 2 (c) and next
		// becomes 1 (b). If the active city is not found, both indices keep their previous values.
		for (int i = 0; i < _cities.Count; ++i)
		{
			string cityName = _cities[i];
			if (cityName == activeCity)
			{
				_prevCityIndex = i - 1;
				if (_prevCityIndex < 0)
				{
					_prevCityIndex = _cities.Count - 1;
				}
				
				_nextCityIndex = i + 1;
				if (_nextCityIndex >= _cities.Count)
				{
					_nextCityIndex = 0;
				}
				
				break;
			}
		}
		
		GameObject nextCity = EB.Util.GetObjectExactMatch(gameObject, "CityNextGroup");
		if (nextCity != null)
		{
			// The neighbour groups show the cities the arrows will move to, so the art is ready
			// before the slide transition plays.
			EB.UIUtils.SetLabelContents(nextCity, "CityNextNameLabel", RaceDB.GetCityLabel(_cities[_nextCityIndex]), true);
			EB.UIUtils.SetTextureRef(nextCity, RaceDB.GetCityTexturePath(_cities[_nextCityIndex]));
		}

		GameObject prevCity = EB.Util.GetObjectExactMatch(gameObject, "CityPrevGroup");
		if (prevCity != null)
		{
			EB.UIUtils.SetLabelContents(prevCity, "CityPrevNameLabel", RaceDB.GetCityLabel(_cities[_prevCityIndex]), true);
			EB.UIUtils.SetTextureRef(prevCity, RaceDB.GetCityTexturePath(_cities[_prevCityIndex]));
		}

		// set transition slots to default positions after art swap, which may have changed size
		UITransition.Transition trans;
		trans = _transitions.GetTransition("ChallengeSelectNextCity");
		trans.JumpToStart();
		trans = _transitions.GetTransition("ChallengeSelectPrevCity");
		trans.JumpToStart();
		
		UpdateCityScrollDots();
	}
	
	private void OnModeSelect(RaceDB.RACE_TYPE raceType)
	{
		// Picking the mode that is already active does nothing and plays no sound.
		if (raceType != _practiceType)
		{
			_practiceType = raceType;
			RefreshPractice();
			UIAudioManager.Instance.PlayAudio("ff7_ui_button_next");
		}
	}
	
	private void RefreshPractice()
	{	
		// All three buttons start disabled; only race types that have a grind race in the current
		// city are re-enabled below.
		DisableRaceModeButton(_dragBtn);
		DisableRaceModeButton(_driftBtn);
		DisableRaceModeButton(_streetBtn);
		
		List<string> races = RaceDB.GetNextAvailableRaceIDList(RaceDB.RACE_CATEGORY.GRIND);
		
		foreach(string raceId in races)
		{
			RaceDB.RaceData raceData = RaceDB.GetRaceData(raceId);
			// validate race type
			if (raceData != null && raceData.RaceCity == _raceCity)
			{
				switch (raceData.RaceType)
				{
				case RaceDB.RACE_TYPE.DRAG:
					if (_practiceType == RaceDB.RACE_TYPE.DRAG)
					{
						// An available mode is enabled as selected if it is the current practice
						// type, and as unselected otherwise.
						ToggleRaceModeButton(_dragBtn, true);
					}
					else
					{
						ToggleRaceModeButton(_dragBtn, false);
					}
					break;
				case RaceDB.RACE_TYPE.DRIFT:
					if (_practiceType == RaceDB.RACE_TYPE.DRIFT)
					{
						ToggleRaceModeButton(_driftBtn, true);
					}
					else
					{
						ToggleRaceModeButton(_driftBtn, false);
					}
					break;
				case RaceDB.RACE_TYPE.STREET:
					if (_practiceType == RaceDB.RACE_TYPE.STREET)
					{
						ToggleRaceModeButton(_streetBtn, true);
					}
					else
					{
						ToggleRaceModeButton(_streetBtn, false);
					}
					break;
				default:
					EB.Debug.LogError("Unsupported race type. Was {0}", raceData.RaceType);
					break;
				}
			}
			
			// If several races match city and mode, each is applied in turn and the last one is
			// left showing. If none match, nothing is selected and RefreshCity is not called.
			if (raceData != null && 
				raceData.RaceCategory == RaceDB.RACE_CATEGORY.GRIND &&
				raceData.RaceType == _practiceType &&
				raceData.RaceCity == _raceCity)
			{
				EB.UIUtils.SetLabelContents(gameObject, "SubtitleLabel", raceData.Description, true);
				GameObject missionTex = EB.Util.GetObjectExactMatch(gameObject, "MissionTex");
				if (missionTex != null)
				{
					UITextureRef texRef = EB.Util.FindComponent<UITextureRef>(missionTex);
					if (texRef != null)
					{
						// The icon path is the fixed RaceSelect texture folder plus the race's
						// RaceIcon value.
						texRef.baseTexturePath = "Bundles/UITextures/RaceSelect/" + raceData.RaceIcon;
					}
				}
				SetRaceDifficulty(DifficultyGauge.Difficulty.NORMAL);
				RefreshCity(raceData.RaceCity);
				RaceSelected(raceData, null);
			}
		}
	}
	
	private bool IsButtonDisabled(GameObject button)
	{
		GameObject disabled = EB.Util.GetObjectExactMatch(button, "Disabled");
		// A button counts as disabled only while its Disabled child is active in the hierarchy.
		return disabled.activeInHierarchy;
	}
	
	private void ToggleRaceModeButton(GameObject button, bool selected)
	{
		GameObject selectedGo = EB.Util.GetObjectExactMatch(button, "Selected");
		GameObject unselected = EB.Util.GetObjectExactMatch(button, "Unselected");
		GameObject disabled = EB.Util.GetObjectExactMatch(button, "Disabled");
	
		// Disabled is always hidden here; exactly one of Selected or Unselected is then shown,
		// depending on selected.
		NGUITools.SetActive(disabled, false);
		
		if (selectedGo != null)
		{
			NGUITools.SetActive(selectedGo, selected);
		}

		if (unselected != null)
		{
			NGUITools.SetActive(unselected, (selected == false));
		}
	}
	
	private void DisableRaceModeButton(GameObject button)
	{
		GameObject selectedGo = EB.Util.GetObjectExactMatch(button, "Selected");
		GameObject unselected = EB.Util.GetObjectExactMatch(button, "Unselected");
		GameObject disabled = EB.Util.GetObjectExactMatch(button, "Disabled");

		// Only the Disabled state remains visible, which IsButtonDisabled then reports as
		// disabled.
		NGUITools.SetActive(selectedGo, false);
		NGUITools.SetActive(unselected, false);
		NGUITools.SetActive(disabled, true);
	}

	public override void RefreshCarInfo()
	{
		base.RefreshCarInfo();

		// The difficulty display is refreshed after the base car info refresh, since the active
		// car can change.
		SetRaceDifficulty(DifficultyGauge.Difficulty.NORMAL);
	}
}
