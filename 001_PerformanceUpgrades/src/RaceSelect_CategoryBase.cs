/*
 * Base behaviour for one race-mode category panel on the race select screen. Init must run first:
 * it stores the parent window, index, callbacks and "Recommended" badge, records the authored
 * colours of the panel's widgets, and wires clicks on the ModeBackground collider so a tap reports
 * this panel's index to the selection callback. Subclasses use the recorded colours with
 * DesaturateWidget, and use SetRaceDifficulty to set a difficulty slider. They start a race
 * through OnRace, which checks the active car's condition and then either opens the sim race
 * screen or closes the parent window and loads the race.
 */
using System;
using UnityEngine;

/// <summary>
/// Base for race game mode category.
/// </summary>
public class RaceSelect_CategoryBase : MonoBehaviour
{
	public Window _parent;

	public int YOffset;

	/// <summary>
	/// Added to the original colour's grayscale in DesaturateWidget; _desaturateAlpha is used there
	/// only when the original colour is white.
	/// </summary>
	public float _desaturateBrightness = 0.3f;
	public float _desaturateAlpha = 0.5f;

	protected Color _originalColorBg;
	protected Color _originalColorSubtitleBg;
	protected Color _originalColorTitle;
	protected Color _originalColorSubtitle;
	protected Color _originalColorDifficultyLabel;
	protected UITransition _transitions;
	/// <summary>
	/// Set by ShowRaceButtonInternal and read by CanExpand, so it tracks whether the RaceContainer
	/// is currently shown.
	/// </summary>
	protected bool _expanded;

	private bool _isRecommended;
	private GameObject _recommended;
	
	protected int _index;
	private EB.Action<string> _onRaceCb;
	private EB.Action<int> _onSelectedCb;
	private RaceSelect_CarInfo _carInfo;


	public virtual void Init(Window parent, bool isRecommended, int index, 
		EB.Action<int> onSelectedCb, EB.Action<string> onRaceCb, EB.Action<GameObject, Vector2> onDragCb)
	{
		_transitions = EB.Util.FindComponentUpwards<UITransition>(this.gameObject);
		_parent = parent;
		_isRecommended = isRecommended;
		_recommended = EB.Util.GetObjectExactMatch(this.gameObject, "Recommended");
		_onRaceCb = onRaceCb;
		_index = index;
		_onSelectedCb = onSelectedCb;

		// _recommended and _isRecommended are assigned above, so the badge appears here only for a
		// panel created as recommended.
		DisplayRecommended(true);
		
		// These colours are read before any tint is applied, so DesaturateWidget can put back the
		// authored colour when called with desaturate false.
		_originalColorBg = GetWidgetColor(this.gameObject, "ModeBackground");
		_originalColorSubtitleBg = GetWidgetColor(this.gameObject, "SubtitleBackground");
		_originalColorTitle = GetWidgetColor(this.gameObject, "TitleLabel");
		_originalColorSubtitle = GetWidgetColor(this.gameObject, "SubtitleLabel");
		_originalColorDifficultyLabel = GetWidgetColor(this.gameObject, "EasyLabel");

		_carInfo = EB.Util.FindComponent<RaceSelect_CarInfo>(this.gameObject);

		GameObject obj = EB.Util.GetObjectExactMatch(this.gameObject, "ModeBackground");
		// Click and drag listeners go on the object that carries the BoxCollider, because NGUI
		// delivers input events to collider objects.
		GameObject box = EB.Util.FindComponent<BoxCollider>(obj).gameObject;
		UIEventListener.Get(box).onClick += OnSelectionMade;
		if (onDragCb != null)
			UIEventListener.Get(box).onDrag += onDragCb;
	}

	private void OnSelectionMade(GameObject go)
	{	
		if (_onSelectedCb != null)
			_onSelectedCb(_index);
	}

	public void RefreshCarInfo()
	{
		if (_carInfo != null)
			_carInfo.Refresh();
	}

	public void ShowRaceButton()
	{
		ShowRaceButtonInternal(true);
	}

	public void HideRaceButton()
	{
		ShowRaceButtonInternal(false);
	}

	private void ShowRaceButtonInternal(bool show)
	{
		GameObject go = EB.Util.GetObjectExactMatch(this.gameObject, "RaceContainer");
		NGUITools.SetActive(go, show);

		// Kept in step with the container's visibility so CanExpand reflects what is on screen.
		_expanded = show;
	}

	public void DisplayRecommended(bool show)
	{
		if (_recommended != null)
		{
			NGUITools.SetActive(_recommended, (show && _isRecommended));
		}
	}

	public void RefreshAlignment()
	{
		ToggleSwitch toggle = EB.Util.FindComponent<ToggleSwitch>(this.gameObject);
		if (toggle != null)
			toggle.RefreshAlignment();
	}

#region utility
	protected Color GetWidgetColor(GameObject container, string widgetName)
	{
		GameObject widget = EB.Util.GetObjectExactMatch(container, widgetName);
		if (widget != null)
		{
			UIWidget sprite = widget.GetComponent<UIWidget>();
			if (sprite != null)
				return sprite.color;
		}
		// Returned when the widget or its UIWidget is not found; DesaturateWidget treats white as
		// a special case, so such a widget gets the reduced alpha.
		return Color.white;
	}

	protected void SetRaceDifficulty(GameObject container, RaceDB.RaceData data)
	{
		if (container != null && data != null)
		{
			// get the race's pi rating and the player's pi rating
			int raceDifficulty = data.PIRequirement;
			// Stays 0 when the active car id has no record, which makes any race with a
			// requirement above 10 read as hard.
			int playerDifficulty = 0;
			OwnedCarsManager.CarRecord car = OwnedCarsManager.Instance.GetCar(Profile.Instance.ActiveCarId);
			if (car != null)
			{
				playerDifficulty = car.pi;
			}

			DifficultySlider gauge = EB.Util.FindComponent<DifficultySlider>(container);

			float val = 0.5f;
			// The slider takes one of three values, with a 10-point dead band: race 150 vs player
			// 130 gives 1, player 130 vs race 115 gives 0, race 100 vs player 105 gives 0.5. A gap
			// of exactly 10 still gives 0.5.
			if ( raceDifficulty > playerDifficulty + 10 )
			{
				val = 1f;
			}
			else if ( playerDifficulty > raceDifficulty + 10 )
			{
				val = 0f;
			}

			if (gauge != null) gauge.SetValue(val);
		}
	}

	protected void OnRace(string raceId)
	{
		if ( CheckCarCondition() )
		{
			ToggleSwitch toggle = EB.Util.FindComponent<ToggleSwitch>(this.gameObject);

			// With the toggle on, the sim race screen opens over the current windows and the
			// parent stays open.
			if (toggle != null && toggle.ToggleState == true)
			{
				Profile.Instance.CurrentRaceId = raceId;

				WindowManager.Instance.Open
				(
					FastWindowLayer.Screen,
					"SimRace_Screen",
					null,
					null,
					false
				);
			}
			else
			{
				Profile.Instance.CurrentRaceId = raceId;
				// Screens are stored as deferred before the parent closes, and the race id is set
				// first so LoadRace can pick it up later.
				WindowManager.Instance.StoreScreensAsDeferred(false);
				if (_onRaceCb != null)
					_onRaceCb(this.name);

				// The one-shot CLOSE listener is in place before the parent window is closed, so
				// closing it leads to CloseAll and then LoadRace.
				_parent.windowInfo.AddListenerOnce(WindowManager.WindowInfo.Event.CLOSE,
					EB.SafeAction.Wrap<WindowManager.WindowInfo>(this, delegate(WindowManager.WindowInfo w)
					{
						WindowManager.Instance.CloseAll();
						RaceManager.Instance.LoadRace();
					}));

				_parent.CloseWindow();
			}
		}
		else
			Generic_Popup.Open
				(
				"ID_UI_RACE_SELECT_CAR_CONDITION_TITLE",
				"ID_UI_RACE_SELECT_CAR_CONDITION_BODY",
				false,
				new string[] { "ID_UI_COMMON_OK" }
				);
	}

	protected void DesaturateWidget(string widgetName, bool desaturate, Color originalColor)
	{
		// Example with _desaturateBrightness 0.3: a pure red original has a grayscale of about
		// 0.299, so each channel becomes about 0.599 with alpha 1. A white original gives 1.3 per
		// channel and alpha _desaturateAlpha.
		float alpha = (originalColor == Color.white ? _desaturateAlpha : 1);
		Color desaturatedColor = desaturate ? new Color(( originalColor.grayscale + _desaturateBrightness), ( originalColor.grayscale + _desaturateBrightness), ( originalColor.grayscale + _desaturateBrightness), alpha) : originalColor;

		GameObject widget = EB.Util.GetObjectExactMatch(this.gameObject, widgetName);
		if (widget != null)
		{
			EB.UIUtils.ApplyTints(widget, widgetName, desaturatedColor);
		}
	}
#endregion	// utility

	public virtual bool CanExpand(GameObject go=null)
	{
		return !_expanded;
	}

	protected bool CheckCarCondition()
	{
		bool condCorrect = true;
		OwnedCarsManager.CarRecord car = OwnedCarsManager.Instance.GetCar(Profile.Instance.ActiveCarId);
		// An active car id with no record blocks racing, as does a
		// condition of 0 or less.
		condCorrect &= (car != null && car.condition.currentCondition > 0);
		return condCorrect;
	}

	/// <summary>
	/// Shows the same popup that OnRace opens when CheckCarCondition fails.
	/// </summary>
	protected void OpenCarConditionPopup()
	{
			Generic_Popup.Open
			(
			"ID_UI_RACE_SELECT_CAR_CONDITION_TITLE",
			"ID_UI_RACE_SELECT_CAR_CONDITION_BODY",
			false,
			new string[] { "ID_UI_COMMON_OK" }
			);
	}
}
