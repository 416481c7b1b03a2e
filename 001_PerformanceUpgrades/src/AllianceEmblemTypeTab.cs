/*
 * A tab button for choosing an emblem element type. Clicks on its "InputHandler" child and the
 * controller A input call OnPressCallback. Selection swaps the Selected and Unselected children,
 * and focus toggles the highlight.
 */
using EB.Sparx;
using System;
using UnityEngine;

public class AllianceEmblemTypeTab : MonoBehaviour, ControllerInputHandler
{
	private GameObject _selected;

	private GameObject _unselected;

	public EB.Action OnPressCallback;

	private GameObject _highlight;		// Shown when focused
	
	private bool _isEnabled = true;		// Whether this control is enabled
	
	// Lifecycle
	void Awake()
	{
		_selected = EB.Util.GetObjectExactMatch(gameObject, "Selected");
		_unselected = EB.Util.GetObjectExactMatch(gameObject, "Unselected");
		_highlight = EB.Util.GetObjectExactMatch(gameObject, "highlight");
		
		GameObject inputHandler = EB.Util.GetObjectExactMatch(gameObject, "InputHandler");
		// UIEventListener.Get attaches a listener to the object if it has none.
		UIEventListener.Get(inputHandler).onClick += OnClick;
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
		// Shows one state child and hides the other, and skips either if it is missing.
		if (_selected != null)
		{
			_selected.SetActive(isSelected);
		}

		if (_unselected != null)
		{
			_unselected.SetActive(!isSelected);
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
		if (OnPressCallback != null)
		{
			OnPressCallback();
		}
	}
}
