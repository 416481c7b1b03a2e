/*
 * Shows one alliance help request invite as a list row. Awake waits for the row's UI dependencies
 * before Init wires the help button. SetData fills the sender, the task label and a tag that is
 * filled later by an asynchronous alliance lookup. Update refreshes the expiry text every frame
 * and disables the help button once the countdown reaches zero. Pressing help raises a
 * server-transaction blocker and accepts the invite. The response lowers the blocker, shows any
 * error and calls OnClickCallback.
 */
using System;
using System.Collections.Generic;
using EB.Sparx;
using UnityEngine;

public class AllianceHelpRequestItem : MonoBehaviour, ControllerInputHandler
{
	public class ItemData
	{
		public Invite Invite; 
		
		public override string ToString()
		{
			return (Invite != null) ? string.Format("(InviteId = '{0}' PlayerName = '{1}' Alliance='{2}' Category='{3}' Type ='{4}')", Invite.id, Invite.senderName, Invite.organization, Invite.category, Invite.type) : "Invite is null!";
		}			
	}

	public EB.Action OnClickCallback;

	private GameObject _highlight;		// Shown when focused
	private GameObject _selected;		// Shown when selected

	private ItemData _itemData;
	public List<UIDependency> _dependencies;

	private bool _isEnabled = true;		// Whether this control is enabled

	/// <summary>
	/// Stays null until Init runs after the dependencies are ready, so an expiry seen before then
	/// cannot disable the button.
	/// </summary>
	private SharedComponentButtonInputHandler inputHandler;

	void Awake()
	{
		_dependencies = EB.UIUtils.GetUIDependencies(this);
		EB.UIUtils.WaitForUIDependencies( EB.SafeAction.Wrap(this, OnUIDependenciesReady), _dependencies);

		_highlight = EB.Util.GetObjectExactMatch(gameObject, "Highlight");
		_selected = EB.Util.GetObjectExactMatch(gameObject, "Selected");
	}

	public virtual void SetData(ItemData itemData)
	{
		_itemData = itemData;
		
		// With no invite, the data is still stored, but the labels are left as they were.
		if (itemData.Invite != null)
		{
			Debug.Log(itemData.ToString());
			
			EB.UIUtils.SetLabelContents(gameObject, "PlayerNameLabel", itemData.Invite.senderName, true);
			// The tag is blanked and the divider hidden until the lookup returns, so a reused row
			// never shows an earlier alliance's tag.
			EB.UIUtils.SetLabelContents(gameObject, "tag", string.Empty, true);

			var dotDivider = EB.Util.GetObjectExactMatch(gameObject, "dot_divider");
			NGUITools.SetActive(dotDivider, false);

			Hub.Instance.AlliancesManager.GetAllianceDetails(itemData.Invite.organization, EB.SafeAction.Wrap(this, (string err, AlliancesDB db) =>
			{
				var alliance = db.GetAlliance(itemData.Invite.organization);
				if (alliance != null)
				{
					EB.UIUtils.SetLabelContents(gameObject, "tag", alliance.tag, true);
					NGUITools.SetActive(dotDivider, true);
				}
			}));

			var type = EB.Dot.String("ut", itemData.Invite.data, string.Empty);
			// Only "repair" picks the repair label. Any other value, including a missing "ut" key,
			// shows the upgrade label.
			if (type == "repair")
			{
				EB.UIUtils.SetLabelContents(gameObject, "TaskLabel", "ID_UI_CREW_HELP_TYPE_REPAIR", true);
			}
			else
			{
				EB.UIUtils.SetLabelContents(gameObject, "TaskLabel", "ID_UI_CREW_HELP_TYPE_UPGRADE", true);
			}

			UpdateExpiry();
		}
	}

	private void UpdateExpiry()
	{
		if (_itemData == null || _itemData.Invite == null)
		{
			return;
		}

		// An expiry of 0 or less means the invite has no expiry, and the label is emptied.
		if (_itemData.Invite.expiry > 0)
		{
			// There is an expiry, show it
			if (_itemData.Invite.GetExpiryCountdown() > 0)
			{
				// Not expired
				var expiry = EB.Localizer.FormatTime(_itemData.Invite.GetExpiryCountdown(), true, true);
				var expiryText = EB.Localizer.Format("ID_UI_CREW_HELP_EXPIRY", expiry);
				EB.UIUtils.SetLabelContents(gameObject, "ExpiryLabel", expiryText, true);
			}
			else
			{
				// Expired
				EB.UIUtils.SetLabelContents(gameObject, "ExpiryLabel", "ID_UI_CREW_HELP_EXPIRED", true);

				if (inputHandler != null)
				{
					// Runs every frame once expired, which also undoes Init's enable if Init runs
					// after expiry.
					inputHandler.SetEnabled(false);
				}
			}
		}
		else
		{
			// No expiry, hide it
			EB.UIUtils.SetLabelContents(gameObject, "ExpiryLabel", string.Empty, true);
		}
	}

	private void OnUIDependenciesReady()
	{
		Init();
	}

	private void Init()
	{
		var helpButton = EB.Util.GetObjectExactMatch(gameObject, "HelpButton");
		GameObject button = EB.Util.FindComponent<BoxCollider>(helpButton).gameObject;
		UIEventListener.Get(button).onClick += (go) =>
		{
			Help();
		};

		inputHandler = EB.Util.FindComponent<SharedComponentButtonInputHandler>(helpButton);
		if (inputHandler != null)
		{
			inputHandler.SetEnabled(true);
		}
	}

	private void Help()
	{
		// The blocker is removed in OnResponse whatever the outcome, so each Accept must get a
		// response.
		BusyBlockerManager.Instance.AddBlocker(FastBlockerFlag.ServerTransaction);            

        Hub.Instance.InvitesManager.Accept(_itemData.Invite.id, OnResponse);
	}

	private void OnResponse(string err, string locErr, InvitesManager inviteMan)
	{
		BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.ServerTransaction);

		// The localized error takes precedence over the raw one.
		if (!string.IsNullOrEmpty(locErr))
		{
			WindowManager.Instance.ShowError(locErr);
		}
		else if(!string.IsNullOrEmpty(err))
		{
			WindowManager.Instance.ShowError(err);
		}

		// Runs after both success and error, so the owner is notified either way.
		if (OnClickCallback != null)
		{
			OnClickCallback();
		}
	}

	void Update()
	{
		UpdateExpiry();
	}

	// ControllerInputHandler
	public void SetFocus(bool isFocused)
	{
		if (_highlight != null)
		{
			_highlight.SetActive(isFocused);
		}
	}

	public void SetSelected(bool isSelected)
	{
		if (_selected != null)
		{
			_selected.SetActive(isSelected);
		}
	}

	public bool HandleInput(FocusManager.UIInput input)
	{
		if (input == FocusManager.UIInput.A)
		{
			// A is reported as handled but triggers nothing here, because the help button reacts
			// to its own clicks.
			return true;
		}

		return false;
	}

	public bool IsEnabled()
	{
		return _isEnabled;
	}

	public void SetEnabled(bool isEnabled)
	{
		_isEnabled = isEnabled;
	}

	GameObject ControllerInputHandler.gameObject
	{
		get { return this.gameObject; }
	}
}
