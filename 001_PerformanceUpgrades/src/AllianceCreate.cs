/*
 * Runs the alliance creation screen. SetupWindow finds the name, tag and message fields, the Next
 * and emblem edit buttons, the emblem and the privacy toggle, then reads the creation costs from
 * the alliance config. The submit handlers enable Next only once both name and tag hold text other
 * than their default. Pressing Next runs a funds check. When the check completes, CreateAlliance
 * sends the fields, the publicity type and the emblem recipe to the alliances manager, then either
 * invokes the caller's callback or marks the failing field and shows a localized error. While the
 * window is open, it hides its "HideForPopup" child whenever "CreateCrewIntro_Popup" is on the
 * popup layer.
 */
using EB.Sparx;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class AllianceCreate : Window 
{
	public class InitInfo
	{
		public EB.Action allianceCallback;
	}

	/// <summary>
	/// Null when the window's init data is not an InitInfo, in which case a successful creation
	/// only logs an error.
	/// </summary>
	private InitInfo _initInfo;

	/// <summary>
	/// The alliance name input field.
	/// </summary>
	private UIInput _nameField;

	/// <summary>
	/// The alliance tag input field.
	/// </summary>
	private UIInput _tagField;

	/// <summary>
	/// The alliance invite message input field.
	/// </summary>
	private UIInput _messageField;

	/// <summary>
	/// The button which when pressed generates an alliance proposal.
	/// </summary>
	private SharedComponentButtonInputHandler _nextBtn;

	/// <summary>
	/// The toggle switch for the privacy setting between OPEN_HARD and APPROVAL.
	/// </summary>
	private ToggleSwitch _privacyToggle;

	/// <summary>
	/// Set by the submit handlers, and left unchanged when a field's value still equals its default
	/// text.
	/// </summary>
	private bool _nameChanged;
	private bool _tagChanged;
	private bool _messageChanged;

	private GameObject _nameCross;
	private GameObject _tagCross;

	private Window _allianceTabs;

	private AllianceEmblem _emblem;

	/// <summary>
	/// Filled by SetupCosts and left at 0 when the config has no entry of that kind, so the funds
	/// check then asks for nothing.
	/// </summary>
	private int _hcCost;
	private int _scCost;

	protected override void SetupWindow()
	{
		_initInfo = windowInfo.initData.data as InitInfo;

		// Used only for back navigation, so if the overlay is not open, OnBackClicked does
		// nothing.
		var info = WindowManager.Instance.GetWindow(FastWindowLayer.Overlay, "Alliance_NonMember_Overlay");
		if (info != null)
		{
			_allianceTabs = info.window;
		}

		var nameObj = EB.Util.GetObjectExactMatch(gameObject, "NameField");
		_nameField = EB.Util.FindComponent<UIInput>(nameObj);

		var tagObj = EB.Util.GetObjectExactMatch(gameObject, "TagField");
		_tagField = EB.Util.FindComponent<UIInput>(tagObj);
		// Caps typing at the same config limit that the server's "tag_max_len" error reports.
		_tagField.CharacterLimit = Hub.Instance.AlliancesManager.DB.config.tag_max_len;

		var messageObj = EB.Util.GetObjectExactMatch(gameObject, "MessageField");
		_messageField = EB.Util.FindComponent<UIInput>(messageObj);

		var buttonObj = EB.Util.GetObjectExactMatch(gameObject, "Next_Button");
		_nextBtn = EB.Util.FindComponent<SharedComponentButtonInputHandler>(buttonObj);
		var buttonBox = EB.Util.FindComponent<BoxCollider>(buttonObj);
		var nextButton = buttonBox.gameObject;
		UIEventListener.Get(nextButton).onClick +=
			(go) =>
			{
				// Creation happens only on COMPLETED, and SENT_TO_STORE opens the store instead;
				// any other result leaves the screen as it is.
				CurrencyUIUtils.RunSufficientFundsChecks(
					_hcCost, _scCost, 0,
					EB.SafeAction.Wrap(this, (CurrencyUIUtils.SufficientFundsCheckResults result) =>
					{
						switch (result)
						{
						case CurrencyUIUtils.SufficientFundsCheckResults.COMPLETED:		CreateAlliance();	break;
						case CurrencyUIUtils.SufficientFundsCheckResults.SENT_TO_STORE:	WindowManager.Instance.Open(FastWindowLayer.Popup, "CurrencyStore_Screen");		break;
						}
					}));
			};

		_emblem = EB.Util.FindComponent<AllianceEmblem>(gameObject);
		// A new Recipe starts at shape and design index 1, both white, and the emblem is shown
		// with division -1.
		AllianceEmblemHelper.Recipe recipe = new AllianceEmblemHelper.Recipe();
		_emblem.Initialize(recipe, -1);

		var editObj = EB.Util.GetObjectExactMatch(gameObject, "EditButton");
		var editButtonBox = EB.Util.FindComponent<BoxCollider>(editObj);
		var editButton = editButtonBox.gameObject;
		UIEventListener.Get(editButton).onClick +=
			(go) =>
			{
				AllianceEmblemEdit_Popup.InitData initData = new AllianceEmblemEdit_Popup.InitData();
				initData.Recipe = _emblem.Recipe;
				initData.Division = -1;
				WindowManager.WindowInitInfo winInitData = new WindowManager.WindowInitInfo();
				winInitData.data = initData;
				// When the popup closes, its window info is passed to OnEmblemEdited, which
				// applies the edited recipe.
				WindowManager.Instance.Open(FastWindowLayer.Popup, "AllianceEmblemEdit_Popup", winInitData, EB.SafeAction.Wrap<WindowManager.WindowInfo>(this, OnEmblemEdited));
			};
		
		_nameCross = EB.Util.GetObjectExactMatch(nameObj, "Cross");
		_tagCross = EB.Util.GetObjectExactMatch(tagObj, "Cross");

		_privacyToggle = EB.Util.FindComponent<ToggleSwitch>(gameObject);

		_nameChanged = false;
		_tagChanged = false;
		_messageChanged = false;

		// Next stays disabled until both name and tag have been submitted with real text.
		_nextBtn.SetEnabled(false);

		SetupCosts();
	}

	public override void OnBackClicked() 
	{
		if(_allianceTabs != null)
		{
			_allianceTabs.OnBackClicked();
		}
	}

	protected override void OnIntroTransitionBegin() 
	{
		base.OnIntroTransitionBegin();

		// This is unsubscribed in OnOutroTransitionBegin. The immediate call covers an intro popup
		// that is already open.
		windowManager.StackChangeNotification += CheckForCreateIntro;
		CheckForCreateIntro(FastWindowLayer.Popup);
	}

	protected override void OnOutroTransitionBegin() 
	{
		base.OnOutroTransitionBegin();
		
		// Shows the hidden part again before leaving, so it is not left inactive.
		HideForPopup(false);

		windowManager.StackChangeNotification -= CheckForCreateIntro;
	}

	public void CheckForCreateIntro(WindowManager.WindowLayer layer)
	{
		if (layer == FastWindowLayer.Popup)
		{
			WindowManager.WindowInfo info = windowManager.GetWindow(FastWindowLayer.Popup,"CreateCrewIntro_Popup");
			HideForPopup(info != null);
		}
	}

	public void HideForPopup(bool popupOpen)
	{
		var popup = EB.Util.GetObjectExactMatch(gameObject, "HideForPopup");
		if (popup != null)
		{
			// If adding a popup, popupOpen is true, so must set popup active to false.
			NGUITools.SetActive(popup, !popupOpen);
		}
	}

	/// <summary>
	/// An on toggle means not public, and without a toggle the alliance is never public.
	/// </summary>
	private bool IsPublic()
	{
		if (_privacyToggle != null)
		{
			return !_privacyToggle.ToggleState;
		}

		return false;
	}

	private string GetPubType()
	{
		var isPublic = IsPublic();
		var config = Hub.Instance.AlliancesManager.DB.config;

		// Takes the key of the first config entry whose isPublic matches, or an empty string if
		// none matches.
		foreach (KeyValuePair<string, AlliancePubType> pair in config.pubTypes)
		{
			var val = pair.Value;
			if (val.isPublic == isPublic)
			{
				return pair.Key;
			}
		}

		return string.Empty;
	}

	public void OnCrewNameSubmitted()
	{
		// For example, a field cleared to empty text sets the flag false, while one still showing
		// its default text keeps its previous flag.
		if (_nameField.defaultText != _nameField.value)
		{
			_nameChanged = !string.IsNullOrEmpty(_nameField.value);
		}
		
		_nextBtn.SetEnabled(ValidateFields());
	}

	public void OnCrewTagSubmitted()
	{
		if (_tagField.defaultText != _tagField.value)
		{
			_tagChanged = !string.IsNullOrEmpty(_tagField.value);
		}
		
		_nextBtn.SetEnabled(ValidateFields());
	}

	public void OnMessageSubmitted()
	{
		if (_messageField.defaultText != _messageField.value)
		{
			_messageChanged = !string.IsNullOrEmpty(_messageField.value);
		}
		
		_nextBtn.SetEnabled(ValidateFields());
	}

	private bool ValidateFields()
	{
		// The message is optional and does not affect whether Next is enabled.
		return _nameChanged && _tagChanged;
	}

	private void CreateAlliance()
	{
		var data = new AllianceCreateData();
		data.name = _nameField.value;
		data.tag = _tagField.value;
		data.pubType = GetPubType();
		// An unedited message is sent as empty, so the field's default text is never submitted.
		data.msg = _messageChanged ? _messageField.value : string.Empty;
		data.data = _emblem.Recipe.ToHashtable();
		
		Hub.Instance.AlliancesManager.CreateAlliance(data, (err, db) =>
		{
			if (string.IsNullOrEmpty(err))
			{
				if (_initInfo != null && _initInfo.allianceCallback != null)
				{
					_initInfo.allianceCallback();
				}
				else
				{
					UnityEngine.Debug.LogError("Callback not set");
				}
			}
			else
			{
				// Both crosses are cleared first so that a previous error's mark does not linger.
				// For example, the error "tag_max_len" then marks only the tag field.
				NGUITools.SetActive(_nameCross, false);
				NGUITools.SetActive(_tagCross, false);
				
				if (err.ToLower().Contains("name"))
				{
					NGUITools.SetActive(_nameCross, true);
				}
				
				if (err.ToLower().Contains("tag"))
				{
					NGUITools.SetActive(_tagCross, true);
				}
				
				var localizedErr = string.Empty;
				var config = Hub.Instance.AlliancesManager.DB.config;
				if (config != null)
				{
					// The four length errors are formatted with the config's limits. Any other
					// error, and every error when the config is null, goes through
					// LocalizeServerError.
					switch (err)
					{
					case "name_min_len":
						localizedErr = EB.Localizer.Format("ID_ERROR_NAME_MIN_LEN", config.name_min_len);
						break;
					case "name_max_len":
						localizedErr = EB.Localizer.Format("ID_ERROR_NAME_MAX_LEN", config.name_max_len);
						break;
					case "tag_min_len":
						localizedErr = EB.Localizer.Format("ID_ERROR_TAG_MIN_LEN", config.tag_min_len);
						break;
					case "tag_max_len":
						localizedErr = EB.Localizer.Format("ID_ERROR_TAG_MAX_LEN", config.tag_max_len);
						break;
					default:
						localizedErr = FastUtils.LocalizeServerError(err);
						break;
					}
				}
				else
				{
					localizedErr = FastUtils.LocalizeServerError(err);
				}
					
				WindowManager.Instance.ShowError(localizedErr);
			}
		});
	}

	private void OnEmblemEdited(WindowManager.WindowInfo info)
	{
		// Without closing data, the emblem keeps its current recipe.
		if (info.closingData != null && info.closingData.data != null)
		{
			AllianceEmblemEdit_Popup.InitData initData = info.closingData.data as AllianceEmblemEdit_Popup.InitData;
			_emblem.Initialize(initData.Recipe, -1);
		}
	}

	private void SetupCosts()
	{
		var costs = Hub.Instance.AlliancesManager.DB.config.createCost;
		// Every entry writes the same CostContainer label and sprite, so with both "sc" and "hc"
		// present the last one is shown, though both costs are still stored. An unknown type sets
		// an empty sprite name.
		foreach (var item in costs)
		{
			var type = item.Data;
			var typeStr = string.Empty;
			switch (type)
			{
			case "sc":
				typeStr = "Icon_SC_sml";
				_scCost = item.Quantity;
				break;
			case "hc":
				typeStr = "Icon_HC_sml";
				_hcCost = item.Quantity;
				break;
			}
			var value = item.Quantity;

			var coster = EB.Util.GetObjectExactMatch(gameObject, "CostContainer");
			EB.UIUtils.SetLabelContents(coster, "CostLabel", value, true);
			var sprite = EB.Util.FindComponent<UISprite>(coster);
			if (sprite != null)
			{
				sprite.spriteName = typeStr;
			}
		}
	}
}
