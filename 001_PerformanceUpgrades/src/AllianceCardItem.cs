/*
 * Renders one alliance entry as a selectable card and sends both taps and the controller Confirm
 * input to a single callback. Awake caches the "Highlight" and "Selected" child objects and hooks
 * the click of the "InputHandler" child. SetData must then receive an ItemData with a non-null
 * alliance, because SetNumber and SetEmblem read the stored _itemData and do not check it. The
 * division index picks gradient and numeral colours from UITuning arrays, with each lookup
 * bounds-checked so that an out-of-range division keeps the prefab's colours.
 */
using System;
using UnityEngine;
using EB;

public class AllianceCardItem : MonoBehaviour, ControllerInputHandler
{
	/// <summary>
	/// ToString formats every field into one string and dereferences alliance, so calling it while
	/// alliance is null throws.
	/// </summary>
	public class ItemData
	{
		public EB.Sparx.Alliance alliance;
		public int division;
		public int MaxMembers;

		public override string ToString()
		{
			return string.Format(
				"(CrewName='{0}' Division='{1}' SettingType='{2}' Members='{3}' MaxMembers='{4}' aid = '{5}')",
				alliance.name, division, alliance.IsPublic(), alliance.members.Count, MaxMembers, alliance.aid);
		}
	}

	private ItemData _itemData = null;
	public EB.Action OnClickCallback;

	private GameObject _highlight;
	private GameObject _selected;

	/// <summary>
	/// Starts true and is only stored and reported through the ControllerInputHandler members
	/// below.
	/// </summary>
	private bool _isEnabled = true;

	void Awake()
	{
		_highlight = EB.Util.GetObjectExactMatch(gameObject, "Highlight");
		_selected = EB.Util.GetObjectExactMatch(gameObject, "Selected");

		UIEventListener inputHandler = EB.Util.FindComponentUnder<UIEventListener>(gameObject, "InputHandler");
		inputHandler.onClick += OnClick;
	}

	public void SetData(ItemData itemData)
	{
		// Null data or a null alliance is ignored, so the card keeps the data and labels from any
		// earlier call.
		if(itemData == null || itemData.alliance == null)
			return;

		_itemData = itemData;

		EB.UIUtils.SetLabelContents(gameObject, "CrewNameLabel", itemData.alliance.name, false);
		EB.UIUtils.SetLabelContents(gameObject, "DivisionLabel", Localizer.Format("ID_UI_CREW_DIVISION0", itemData.division));

		UILabel crewNameLabel = EB.Util.FindComponent<UILabel>(gameObject, "CrewNameLabel");
		if (crewNameLabel != null)
		{
			// Each colour array is checked on its own because the top, bottom and numeral arrays
			// can differ in length; e.g. division 3 with a 3-entry array leaves that colour
			// unchanged.
			if(itemData.division >= 0 && itemData.division < UITuning.Instance.CrewCardNameBottomColors.Length)
				crewNameLabel.gradientBottom = UITuning.Instance.CrewCardNameBottomColors[itemData.division];
			if(itemData.division >= 0 && itemData.division < UITuning.Instance.CrewCardNameTopColors.Length)
				crewNameLabel.gradientTop = UITuning.Instance.CrewCardNameTopColors[itemData.division];
		}
		
		// Both helpers must run after _itemData is assigned above, because they read the field
		// rather than the parameter.
		SetNumber();
		SetEmblem();
		
		EB.UIUtils.SetLabelContents(gameObject, "TagName", itemData.alliance.tag);

		string str = itemData.alliance.IsPublic() ? "ID_UI_CREW_PUBLIC" : "ID_UI_CREW_PRIVATE";
		EB.UIUtils.SetLabelContents(gameObject, "SettingLabel", str);

		EB.UIUtils.SetLabelContents(gameObject, "MembersCount", itemData.alliance.members.Count);
		EB.UIUtils.SetLabelContents(gameObject, "MembersMax", Localizer.Format("ID_UI_CREW_MEMBERS_MAX", itemData.MaxMembers));

		EB.UIUtils.SetLabelContents(gameObject, "RespectCount", itemData.alliance.GetAggregateStatInt("stc", 1));
	}

	private void SetEmblem()
	{
		AllianceEmblemHelper.Recipe recipe = new AllianceEmblemHelper.Recipe(_itemData.alliance.data);
		AllianceEmblem emblem = EB.Util.FindComponent<AllianceEmblem>(gameObject);
		if(emblem != null)
		{
			emblem.Initialize(recipe, _itemData.division);
		}
	}

	private void SetNumber()
	{
		UISprite num = EB.Util.FindComponent<UISprite>(gameObject, "Numbering");
		if(num != null)
		{
			// Sprite names are one-based: division 0 shows "Grey_1", and division 2 shows
			// "Grey_3".
			num.spriteName = "Grey_" + (_itemData.division+1).ToString();
			if(_itemData.division >= 0 && _itemData.division < UITuning.Instance.CrewCardNumeralColors.Length)
				num.color = UITuning.Instance.CrewCardNumeralColors[_itemData.division];
		}
	}

	public void SetFocus(bool isFocused)
	{
		if(_highlight != null)
		{
			_highlight.SetActive(isFocused);
		}
	}

	public void SetSelected(bool isSelected)
	{
		if(_selected != null)
		{
			_selected.SetActive(isSelected);
		}
	}

	#region ControllerInputHandler

	/// <summary>
	/// Explicit implementation so that the interface's gameObject resolves to this MonoBehaviour's
	/// own object.
	/// </summary>
	GameObject ControllerInputHandler.gameObject { get { return base.gameObject; } }

	/// <summary>
	/// Only Confirm is consumed, through the same path as a tap; every other input returns false
	/// and is left unhandled.
	/// </summary>
	public bool HandleInput(FocusManager.UIInput input)
	{
		bool handled = false;

		switch(input)
		{
			case FocusManager.UIInput.Confirm:
			{
				OnClick(gameObject);
				handled = true;
				break;
			}
		}
		return handled;
	}

	public bool IsEnabled()
	{
		return _isEnabled;
	}

	public void SetEnabled(bool isEnabled)
	{
		_isEnabled = isEnabled;
	}

	#endregion

	/// <summary>
	/// Does nothing when no callback is attached.
	/// </summary>
	void OnClick( GameObject go ) 
	{
		if(OnClickCallback != null)
			OnClickCallback();
	}
}
