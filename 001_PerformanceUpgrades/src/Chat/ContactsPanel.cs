/*
 * Switches a chat contacts panel between four sub-tabs: contacts (friends), search, invites and
 * muted. Initialize must run first. It finds the four content components on this object, the
 * optional title label and the four tab buttons, and wires each button to SetState. SetState
 * records the state, and UpdateState then marks the selected tab, activates only the matching
 * content, initializes it with the parent popup and sets the localized title. Open picks the
 * invites tab when any friend or alliance invite or request is pending, and contacts otherwise.
 */
using UnityEngine;
using EB.Sparx;

namespace Chat
{
	public class ContactsPanel : MonoBehaviour
	{
		enum PanelState
		{
			CONTACTS,
			SEARCH,
			INVITES,
			MUTED,
		}
			
		/// <summary>
		/// Starts at CONTACTS, but nothing is shown until SetState runs.
		/// </summary>
		PanelState 					_state = PanelState.CONTACTS;
		Chat_Invites				_invites;
		Chat_Muted					_muted;
		Chat_Search					_search;
		Chat_Friends				_friends;
		SelectableTab				_contactsTab;
		SelectableTab				_searchTab;
		SelectableTab				_muteTab;
		SelectableTab				_invitesTab;
		Chat_Popup					_parent;
		
		UILabel						_titleLabel;
		
		public void Initialize(Chat_Popup parent)
		{
			_parent = parent;
			
			_invites = EB.Util.FindComponent<Chat_Invites>(gameObject);
			_muted = EB.Util.FindComponent<Chat_Muted>(gameObject);
			_search = EB.Util.FindComponent<Chat_Search>(gameObject);
			_friends = EB.Util.FindComponent<Chat_Friends>(gameObject);
			
			GameObject titleGo = EB.Util.GetObjectExactMatch(gameObject, "Title");
			// The title label is optional, and SetTitle skips it when it is absent.
			if (titleGo != null)
			{
				_titleLabel = EB.Util.FindComponent<UILabel>(titleGo);
			}
			
			GameObject tabs = EB.Util.GetObjectExactMatch(gameObject, "SubTabs");
			GameObject go = EB.Util.GetObjectExactMatch(tabs, "ContactList");
			_contactsTab = EB.Util.FindComponent<SelectableTab>(go);
			GameObject buttonColl = EB.Util.FindComponent<BoxCollider>(go).gameObject;
			// The listener goes on the object that carries the tab's BoxCollider, since that
			// object receives the click.
			UIEventListener.Get(buttonColl).onClick += (GameObject g) => { 
				SetState(PanelState.CONTACTS);
			};
			
			go = EB.Util.GetObjectExactMatch(tabs, "Search");
			_searchTab = EB.Util.FindComponent<SelectableTab>(go);
			buttonColl = EB.Util.FindComponent<BoxCollider>(go).gameObject;
			UIEventListener.Get(buttonColl).onClick += (GameObject g) => { 
				SetState(PanelState.SEARCH);
			};
			
			go = EB.Util.GetObjectExactMatch(tabs, "Invite");
			_invitesTab = EB.Util.FindComponent<SelectableTab>(go);
			buttonColl = EB.Util.FindComponent<BoxCollider>(go).gameObject;
			UIEventListener.Get(buttonColl).onClick += (GameObject g) => { 
				SetState(PanelState.INVITES);
			};
			
			go = EB.Util.GetObjectExactMatch(tabs, "Muted");
			_muteTab = EB.Util.FindComponent<SelectableTab>(go);
			buttonColl = EB.Util.FindComponent<BoxCollider>(go).gameObject;
			UIEventListener.Get(buttonColl).onClick += (GameObject g) => { 
				SetState(PanelState.MUTED);
			};
		}

		public void Open()
		{
			// Example: when only an alliance request is pending, the panel opens on INVITES.
			if (HasInviteOrRequest())
			{
				SetState(PanelState.INVITES);
			}
			else
			{
				SetState(PanelState.CONTACTS);
			}
		}
		
		void SetState(PanelState state)
		{
			_state = state;
			UpdateState();
		}

		void SetTitle(string title)
		{
			if (_titleLabel != null)
			{
				_titleLabel.text = EB.Localizer.GetString(title);
			}
		}

		void UpdateState()
		{
			// All four flags are set on every update, so exactly one tab appears selected.
			_contactsTab.SetSelected(_state == PanelState.CONTACTS);
			_searchTab.SetSelected(_state == PanelState.SEARCH);
			_muteTab.SetSelected(_state == PanelState.MUTED);
			_invitesTab.SetSelected(_state == PanelState.INVITES);		

			// The content is activated before the switch below calls Initialize. If a content
			// object starts inactive, activating it first lets its Awake set the fields that
			// Initialize uses.
			NGUITools.SetActive(_invites.gameObject, _state == PanelState.INVITES);
			NGUITools.SetActive(_muted.gameObject, _state == PanelState.MUTED);
			NGUITools.SetActive(_search.gameObject, _state == PanelState.SEARCH);
			NGUITools.SetActive(_friends.gameObject, _state == PanelState.CONTACTS);

			// Each selection runs Initialize again, so returning to a tab refreshes its list.
			switch (_state)
			{
				case PanelState.CONTACTS:
					_friends.Initialize(_parent);
					// Titles are passed as localization keys; SetTitle localizes them before
					// writing them to the label.
					SetTitle("ID_UI_CHAT_FRIENDS_TITLE");
				break;
				case PanelState.INVITES:
					_invites.Initialize(_parent);
					SetTitle("ID_UI_CHAT_INVITES_TITLE");
					break;
				case PanelState.MUTED:
					_muted.Initialize(_parent);
					SetTitle("ID_UI_CHAT_MUTED_TITLE");
					break;
				case PanelState.SEARCH:
					_search.Initialize(_parent);
					SetTitle("ID_UI_CHAT_SEARCH_TITLE");
					break;
				default:
				break;
			}
		}

		// Show Invites tab if we have invites or requests. Only counts friend and alliance ones
		bool HasInviteOrRequest()
		{
			InvitesManager m_InvitesManager = Hub.Instance.InvitesManager;
			// Returns on the first match; invites are scanned before requests.
			foreach (Invite invite in m_InvitesManager.invites)
			{
				if (invite.category == "alliance_join"
					|| invite.category == "friend_join")
				{
					return true;
				}
			}
			foreach (Invite req in m_InvitesManager.requests)
			{
				if (req.category == "alliance_join"
					|| req.category == "friend_join")
				{		
					return true;
				}
			}

			return false;
		}
	}
}
