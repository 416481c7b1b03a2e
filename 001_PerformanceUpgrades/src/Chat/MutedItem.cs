/*
 * Shows one muted player as a list row with the player's name, alliance tag and title, plus an
 * unmute button. Once UI dependencies are ready, the mute button's collider gets a click handler
 * that plays a sound and asks for confirmation before passing the row's player to OnClickCallback.
 * Clicking the name opens the player actions tooltip instead, without going through
 * OnClickCallback.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Chat
{
	// Displays muted player info
	public class MutedItem : MonoBehaviour, ControllerInputHandler
	{
		/// <summary>
		/// Receives the muted player after the unmute confirmation is accepted.
		/// </summary>
		public EB.Action<Profile.ChatPlayer> OnClickCallback;

		private GameObject _highlight;
		private GameObject _selected;
		private bool _isEnabled = true;

		private ItemData _itemData;
		
		public List<UIDependency> _dependencies;

		#region MonoBehaviour Functions
		void Awake()
		{
			_highlight = EB.Util.GetObjectExactMatch(gameObject, "Highlight");
			_selected = EB.Util.GetObjectExactMatch(gameObject, "Selected");
			_dependencies = EB.UIUtils.GetUIDependencies(this);
			EB.UIUtils.WaitForUIDependencies(EB.SafeAction.Wrap(this, OnUIDependenciesReady), _dependencies);
		}

		void OnUIDependenciesReady()
		{
			GameObject muteButton = EB.Util.GetObjectExactMatch(gameObject, "MuteButton");
			if (muteButton != null)
			{
				BoxCollider collider = EB.Util.FindComponent<BoxCollider>(muteButton);
				if (collider != null)
				{
					// Assigning with = replaces any click handler already set on that object.
					UIEventListener.Get(collider.gameObject).onClick = (GameObject go) =>
					{
						UIAudioManager.Instance.PlayAudio("ff7_ui_button_next", AudioEmitter.PlayMode.Restart);
						ChatConfirmTooltip.Open(muteButton.transform,  "ID_UI_CHAT_UNMUTE", EB.SafeAction.Wrap(this, ()=>{
							if(OnClickCallback != null)
							{
								// _itemData is read when the prompt is confirmed, so the player
								// from the latest SetData is reported; SetData must have run
								// before the button is used.
								OnClickCallback(_itemData.playerChatItem);
							}
						}), null);
					};
				}
			}
		}
		#endregion

		public virtual void SetData(ItemData itemData)
		{
			_itemData = itemData;
			_isEnabled = true;

			if(itemData.playerChatItem != null)
			{
				ChatPlayerInfo playerInfo = EB.Util.FindComponent<ChatPlayerInfo>(gameObject);
				if (playerInfo != null)
				{
					string tag = string.Empty;
					string title = string.Empty;

					// Tag and title come from the atag and aut attribute keys, and stay empty when
					// attributes are missing or lack those keys.
					if(_itemData.playerChatItem.attributes != null)
					{
						tag = EB.Dot.String("atag", _itemData.playerChatItem.attributes, string.Empty);
						title = EB.Dot.String("aut", _itemData.playerChatItem.attributes, string.Empty);
					}

					playerInfo.SetData(itemData.playerChatItem.playerName, tag, title, false,
						EB.SafeAction.Wrap(this, ()=>{
							// The player id is taken from the itemData passed to this SetData
							// call, not from the field.
							ChatPlayerActions.Open(itemData.playerChatItem.playerId, playerInfo.TooltipLocation, null);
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
			public Profile.ChatPlayer playerChatItem;
		}
		#endregion
	}
}
