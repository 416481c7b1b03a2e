/*
 * Shows one player from a search result as a list row with name, tag and localized title, and
 * passes a click on the name to OnClickCallback along with the profile and the tooltip anchor.
 * Unlike the invite and muted rows, it starts disabled, and SetData does not enable it.
 */
using UnityEngine;

namespace Chat
{
	// Displays a remote player's info
	public class SearchItem : MonoBehaviour, ControllerInputHandler
	{
		public EB.Action<EB.Sparx.UserProfile, Transform> OnClickCallback;

		private GameObject _highlight;
		private GameObject _selected;
		/// <summary>
		/// Starts false and is changed only through SetEnabled.
		/// </summary>
		private bool _isEnabled = false;

		private ItemData _itemData;

		////////////////////////////////////////////////////////////
		#region MonoBehaviour Functions
		////////////////////////////////////////////////////////////
		void Awake()
		{
			_highlight = EB.Util.GetObjectExactMatch(gameObject, "Highlight");
			_selected = EB.Util.GetObjectExactMatch(gameObject, "Selected");
		}
		#endregion

		public virtual void SetData(ItemData itemData)
		{
			_itemData = itemData;

			if (itemData.Profile != null)
			{
				string title = string.Empty;

				if(itemData.Profile.gameData != null)
				{
					// The title comes from the profile's game data under the title key; a missing
					// key gives an empty string, and a value that is not a string becomes null
					// through the as cast before it is localized.
					title = (itemData.Profile.gameData.ContainsKey("title")) ? (itemData.Profile.gameData["title"] as string) : string.Empty;
				}
				string localizedTitle = UserTitleManager.Instance.GetLocalizedTitle(title);

				ChatPlayerInfo playerInfo = EB.Util.FindComponent<ChatPlayerInfo>(gameObject);
				if (playerInfo != null)
				{
					playerInfo.SetData(itemData.Profile.name, itemData.Profile.tag, localizedTitle, false,
						EB.SafeAction.Wrap(this, ()=>{
							// The profile is read from _itemData at click time, so the latest
							// SetData decides which profile is reported.
							OnClickCallback(_itemData.Profile, playerInfo.TooltipLocation);
						})
					);
				}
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
		/// Enter is reported as handled; other inputs pass on.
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

		public void SetEnabled (bool isEnabled)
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
			public EB.Sparx.UserProfile Profile;
		}
		#endregion
	}
}
