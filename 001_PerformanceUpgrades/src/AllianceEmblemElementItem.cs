/*
 * One selectable tile in the emblem element picker. SetData shows either a texture, for DESIGN
 * items, or an atlas sprite, activating one child and hiding the other. Clicks on the
 * "InputHandler" child and the controller A input fire OnClickCallback without arguments, so the
 * owner must know which tile it registered. Focus and selection toggle the highlight and selected
 * children.
 */
using System;
using UnityEngine;

public class AllianceEmblemElementItem : MonoBehaviour, ControllerInputHandler
{
	public class ItemData
	{
		/// <summary>
		/// Defaults to BORDER, so an item whose type is never set is drawn as a sprite.
		/// </summary>
		public AllianceEmblemHelper.ElementType	itemType = AllianceEmblemHelper.ElementType.BORDER;		// The type of element this item is
		public int 			spriteIndex;		// The sprite index from the atlas.. 
		public string 		spriteName = string.Empty;		// The sprite name.. needed for the design images
	
		public override string ToString()
		{
			// The value shown after "Type" is the sprite name, not itemType.
			return string.Format("(Type='{0}' Index='{1}')", spriteName, spriteIndex);
		}
	}

	public UIAtlas shapeAtlas;
	public EB.Action OnClickCallback;

	private ItemData 	_itemData;		// Contains the item we are displaying
	private GameObject 	_highlight;		// Shown when focused
	private GameObject 	_selected;		// Shown when selected

	private GameObject 	_texture;		// Texture game object
	private GameObject 	_sprite;		// Sprite game object

	private bool 		_isEnabled = true;			// Whether this control is enabled

	void Awake()
	{
		_highlight = EB.Util.GetObjectExactMatch(gameObject, "highlight");
		_selected = EB.Util.GetObjectExactMatch(gameObject, "selected");

		_texture = EB.Util.GetObjectExactMatch(gameObject, "texture");
		_sprite = EB.Util.GetObjectExactMatch(gameObject, "sprite");
			
		UIEventListener listener = EB.Util.FindComponentUnder<UIEventListener>(gameObject, "InputHandler");
		listener.onClick += OnClick;
	}

	public void SetData(ItemData itemData)
	{
		// Null data is ignored, and the tile keeps what it showed before.
		if (itemData != null)
		{
			_itemData = itemData;
            bool isTexture = _itemData.itemType == AllianceEmblemHelper.ElementType.DESIGN;
            NGUITools.SetActive(_texture, isTexture);
            NGUITools.SetActive(_sprite, !isTexture);
		
            if (isTexture)
			{
				UITextureRef tr = EB.Util.FindComponent<UITextureRef>(_texture);
				if (tr != null)
				{
					// For example, spriteName "emblem_design3" loads the design base path followed
					// by "emblem_design3".
					tr.baseTexturePath = AllianceEmblemHelper.GetEmblemDesignBaseTexturePath() + itemData.spriteName;
				}
			}
			else
			{	
				UISprite us = EB.Util.FindComponent<UISprite>(_sprite);
				if (us != null)
				{
					us.spriteName = itemData.spriteName;
				}
			}
		}
	}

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
			// Logs a warning on every call, not just when something fails.
			UnityEngine.Debug.LogWarning("Setting " + name + " selected to " + isSelected);
			NGUITools.SetActive(_selected, isSelected);
		}
		else
		{
			UnityEngine.Debug.LogError("selected is null");
		}
	}

	public bool HandleInput(FocusManager.UIInput input)
	{
		if (input == FocusManager.UIInput.A)
		{
			OnClick(gameObject);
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
	 
	// Callbacks
	private void OnClick(GameObject go)
	{
		if (OnClickCallback != null)
		{
			OnClickCallback();
		}
	}
}
