/*
 * A colour swatch button. Awake takes ItemColor from the body sprite and hooks body clicks, and
 * both clicks and the controller A input call OnClickCallback with this swatch so the listener can
 * read its colour. Focus and selection only toggle the highlight and selected children.
 */
using EB.Sparx;
using System;
using UnityEngine;

public class AllianceEmblemColor : MonoBehaviour, ControllerInputHandler
{
	public EB.Action<AllianceEmblemColor> OnClickCallback;

	public Color ItemColor { get; private set; }

	private GameObject _highlight;		// Shown when focused
	private GameObject _selected;		// Shown when selected

	/// <summary>
	/// This is only reported through IsEnabled, and OnClick does not check it.
	/// </summary>
	private bool _isEnabled = true;		// Whether this control is enabled

	void Awake()
	{
		_highlight = EB.Util.GetObjectExactMatch(gameObject, "highlight");
		_selected = EB.Util.GetObjectExactMatch(gameObject, "selected");

		var bodyObject = EB.Util.GetObjectExactMatch(gameObject, "body");
		var sprite = EB.Util.FindComponent<UISprite>(bodyObject);
		if (sprite != null)
		{
			// Without a body sprite, ItemColor keeps the default Color value.
			ItemColor = sprite.color;
		}
		
		var listener = EB.Util.FindComponent<UIEventListener>(bodyObject);
		listener.onClick += OnClick;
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
			_selected.SetActive(isSelected);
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
			OnClickCallback(this);
		}
	}
}
