/*
 * Shows one invite or join request as a list row with accept and decline buttons, the sender's
 * name with an alliance tag, and a localized line of text chosen by the invite's category and by
 * whether it is a request. Awake finds the highlight and selected children and waits for UI
 * dependencies before wiring the buttons. SetData then fills the row, taking the sender's alliance
 * tag from the local alliance database or asking the alliances manager for it. Accept and decline
 * send the reply to the invites manager and then call OnClickCallback, with _isEnabled blocking a
 * second press while a reply is pending.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Chat
{
	// Display Invite info (requests or invites from player or alliance to another player)
	public class InviteItem : MonoBehaviour, ControllerInputHandler
	{
		/// <summary>
		/// Runs after an accept or decline reply arrives, whether or not that reply reported an
		/// error; on the accept path an alliance status broadcast to windows comes first.
		/// </summary>
		public EB.Action OnClickCallback;
		/// <summary>
		/// Passed the row's data and the player info's tooltip anchor when the player name is
		/// clicked.
		/// </summary>
		public EB.Action<ItemData, Transform> OnOptionsCallback;
		
		private GameObject _highlight;
		private GameObject _selected;
		/// <summary>
		/// Cleared on the first accept or decline so repeated clicks are ignored; SetData,
		/// SetEnabled or choosing No in the already-in-alliance popup set it back.
		/// </summary>
		private bool _isEnabled = true;

		private ItemData _itemData;
		private ChatPlayerInfo _playerInfo;

		public List<UIDependency> _dependencies;

		////////////////////////////////////////////////////////////
		#region MonoBehaviour Functions
		////////////////////////////////////////////////////////////
		void Awake()
		{
			_highlight = EB.Util.GetObjectExactMatch(gameObject, "Highlight");
			_selected = EB.Util.GetObjectExactMatch(gameObject, "Selected");
			_dependencies = EB.UIUtils.GetUIDependencies(this);
			// Button wiring waits in OnUIDependenciesReady until the collected dependencies report
			// ready.
			EB.UIUtils.WaitForUIDependencies(EB.SafeAction.Wrap(this, OnUIDependenciesReady), _dependencies);
		}

		void OnUIDependenciesReady()
		{
			UIEventListener listener = EB.Util.FindComponentUnder<UIEventListener>(gameObject, "AcceptButton");
			listener.onClick += OnAccept;

			listener = EB.Util.FindComponentUnder<UIEventListener>(gameObject, "DeclineButton");
			listener.onClick += OnDecline;
		}
		#endregion

		public virtual void SetData(ItemData itemData)
		{
			_itemData = itemData;
			_isEnabled = true;

			if (itemData.data != null)
			{
				// The tag lookup is skipped only for alliance join requests, where the tag is
				// cleared further down; every other case, including alliance invites and help
				// requests, shows the sender's alliance tag.
				bool checkForAlliance = !itemData.isRequest || _itemData.data.category != "alliance_join";

				_playerInfo = EB.Util.FindComponent<ChatPlayerInfo>(gameObject);
				if (_playerInfo != null)
				{
					// The fourth argument is true when the sender id is not valid; the click
					// handler reads _itemData at click time, so it reports whatever data the row
					// holds at that moment.
					_playerInfo.SetData(itemData.data.senderName, string.Empty, string.Empty, !itemData.data.sender.IsValid,
						EB.SafeAction.Wrap(this, ()=>{
							if (OnOptionsCallback != null)
							{
								OnOptionsCallback(_itemData, _playerInfo.TooltipLocation);
							}
						})
					);
				}

				if (checkForAlliance)
				{
					// With no alliance database loaded nothing is looked up; if the database is
					// present but lacks the sender's alliance, the tag is blanked and the details
					// are requested, filling in the tag once the reply succeeds.
					if (EB.Sparx.Hub.Instance.AlliancesManager.DB != null && !UpdateAllianceTag(EB.Sparx.Hub.Instance.AlliancesManager.DB, itemData.data.organization))
					{
						// Needs to look up the alliance
						if (_playerInfo != null)
						{
							_playerInfo.UpdateTag(string.Empty);
						}

						EB.Sparx.Hub.Instance.AlliancesManager.GetAllianceDetails(itemData.data.organization,
							EB.SafeAction.Wrap<string, EB.Sparx.AlliancesDB >(this, (string err, EB.Sparx.AlliancesDB db) =>
						{
							if (string.IsNullOrEmpty(err))
							{
								UpdateAllianceTag(db, itemData.data.organization);
							}
							else
							{
								EB.Debug.LogWarning(err);
							}
						}));
					}
				}
			}

			if (itemData.isRequest)
			{
				// Requests support the alliance_join and help categories, and invites support
				// alliance_join and friend_join; any other category only logs an error and leaves
				// the text label as it was.
				switch (_itemData.data.category)
				{
				case "alliance_join":
					EB.UIUtils.SetLabelContents(gameObject, "text", EB.Localizer.Format("ID_UI_INVITE_REQUEST"), true);
					if (_playerInfo != null)
					{
						_playerInfo.UpdateTag(string.Empty);
					}
					break;
				case "help":
					EB.UIUtils.SetLabelContents(gameObject, "text", EB.Localizer.Format("ID_UI_INVITE_HELP"), true);
					break;
				default:
					EB.Debug.LogError("Unsupported invite category");
					break;
				}
			}
			else
			{
				switch (_itemData.data.category)
				{
				case "alliance_join":
					// The alliance name comes from the invite's own data under the name key, with
					// an empty string when it is absent.
					string allianceName = EB.Dot.String("name", _itemData.data.data, string.Empty);
					EB.UIUtils.SetLabelContents(gameObject, "text", EB.Localizer.Format("ID_UI_INVITE_CREW", allianceName), true);
					break;
				case "friend_join":
					EB.UIUtils.SetLabelContents(gameObject, "text", "ID_UI_INVITE_FRIEND", true);
					break;
				default:
					EB.Debug.LogError("Unsupported invite category");
					break;
				}
			}
		}

		/// <summary>
		/// Returns true when the database knows the alliance, setting the tag if player info
		/// exists; false leaves the tag untouched so the caller can fetch it instead.
		/// </summary>
		bool UpdateAllianceTag(EB.Sparx.AlliancesDB db, EB.Sparx.Id aid)
		{
			EB.Sparx.Alliance alliance = db.GetAlliance(aid);
			if (alliance != null)
			{
				if (_playerInfo != null)
				{
					_playerInfo.UpdateTag(alliance.tag);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// True only when the alliance database and a current alliance both exist and the given id
		/// equals the current alliance's id.
		/// </summary>
		bool IsCurrentAlliance(EB.Sparx.Id aid)
		{
			EB.Sparx.AlliancesDB db = EB.Sparx.Hub.Instance.AlliancesManager.DB;
			if (db != null)
			{
				EB.Sparx.Alliance current = db.currentAlliance;
				if (current != null)
				{
					return aid == current.aid;
				}
			}

			return false;
		}

		void OnAccept(GameObject go)
		{
			if (_itemData != null && _isEnabled)
			{
				_isEnabled = false;

				// An invite, as opposed to a request, accepted while already in an alliance asks
				// for confirmation first; for example, with a current alliance named A and an
				// alliance_join invite to B, the popup names both, and only the first button, Yes,
				// goes on to accept.
				if (!_itemData.isRequest && EB.Sparx.Hub.Instance.AlliancesManager.DB != null && EB.Sparx.Hub.Instance.AlliancesManager.DB.currentAlliance != null)
				{
					if (	_itemData.data != null
						 && _itemData.data.category == "alliance_join")
					{
						EB.Sparx.Alliance allianceToJoin = EB.Sparx.Hub.Instance.AlliancesManager.DB.GetAlliance(_itemData.data.organization);
						// If the target alliance is not in the local database, its name is shown
						// as empty.
						string toJoinName = (allianceToJoin != null) ? allianceToJoin.name : string.Empty;

						string popupText = EB.Localizer.Format("ID_UI_INVITE_ALREADY_IN_CREW_BODY", EB.Sparx.Hub.Instance.AlliancesManager.DB.currentAlliance.name, toJoinName);
						Generic_Popup.Open("ID_UI_INVITE_ALREADY_IN_CREW_TITLE", popupText, false, new string[] { "ID_UI_YES", "ID_UI_NO" },
							EB.SafeAction.Wrap(this, (int btnIdx) =>
						{
							if (btnIdx == 0)
							{
								AcceptInvite();
							}
							else
							{
								// Choosing No re-enables the row so it can be accepted or declined
								// again.
								_isEnabled = true;
							}
						}));

						return;
					}
				}

				AcceptInvite();
			}
		}

		void AcceptInvite()
		{
			// Errors are only logged; the row stays disabled after any reply, and the callback
			// runs in every case.
			EB.Sparx.Hub.Instance.InvitesManager.Accept(_itemData.data.id, EB.SafeAction.Wrap<string, string, EB.Sparx.InvitesManager>(this, (string err, string locErr, EB.Sparx.InvitesManager inviteMan) => {
					if (!string.IsNullOrEmpty(err))
					{
						EB.Debug.LogError("[InviteItems] AcceptInvite: " + err);
					}

					if (!string.IsNullOrEmpty(locErr))
					{
						EB.Debug.LogError("[InviteItems] AcceptInvite: " + locErr);
					}

					if (OnClickCallback != null)
					{
						// Windows get the alliance status notice only when a click callback is
						// attached.
						WindowManager.Instance.BroadcastToWindows("OnAllianceStatusChanged", null);
						OnClickCallback();
					}
				}));
		}

		void OnDecline(GameObject go)
		{
			if (_itemData != null && _isEnabled)
			{
				_isEnabled = false;

				// Declining handles the reply the same way as accepting, but sends no window
				// broadcast.
				EB.Sparx.Hub.Instance.InvitesManager.Reject(_itemData.data.id, EB.SafeAction.Wrap<string, string, EB.Sparx.InvitesManager>(this, (string err, string locErr, EB.Sparx.InvitesManager inviteMan) =>
				{
					if (!string.IsNullOrEmpty(err))
					{
						EB.Debug.LogError("[InviteItems] OnDecline: " + err);
					}

					if (!string.IsNullOrEmpty(locErr))
					{
						EB.Debug.LogError("[InviteItems] OnDecline: " + locErr);
					}

					if (OnClickCallback != null)
					{
						OnClickCallback();
					}
				}));
			}
		}

		////////////////////////////////////////////////////////////
		#region ControllerInputHandler Functions
		////////////////////////////////////////////////////////////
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

		/// <summary>
		/// Enter is reported as handled with no further action here; all other inputs are left for
		/// other handlers.
		/// </summary>
		public bool HandleInput(FocusManager.UIInput input)
		{
			if (input == FocusManager.UIInput.Enter)
			{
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
			get
			{
				return gameObject;
			}
		}
		#endregion


		////////////////////////////////////////////////////////////
		#region Internal Classes
		////////////////////////////////////////////////////////////
		public class ItemData
		{
			/// <summary>
			/// Selects between the request and invite text sets, and decides whether accepting can
			/// show the already-in-alliance confirmation.
			/// </summary>
			public bool isRequest;
			public EB.Sparx.Invite data;
		}
		#endregion

	}
}
