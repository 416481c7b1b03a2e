/*
 * Shows a tag multiplier event. SetupWindow wires the close button, registers a call-to-action
 * handler on the scroll view that closes the window, initializes the scroll view with the event's
 * scheme and HowDesc text, and passes the event to the widget. TeardownWindow removes the same
 * handler instance it added.
 */
using System;
using EB.Sparx;
using UnityEngine;

public class TagMultiplier_Popup : Window
{
	private TagMultiplierDynamicScroll _tagMultplierDynamicScroll;
	/// <summary>
	/// Kept so TeardownWindow can pass RemoveCallToActionHandler the same delegate instance that
	/// was registered.
	/// </summary>
	private EB.Action _callToActionCallback;
	private TagMultiplierWidget _tagMultiplierWidget;

	public class InitInfo
	{
		#region Public Attributes

		public TagMultiplierEvent TagMultiplierEvent;

		#endregion // Public Attributes
	}

	private void CallToActionClicked()
	{
		CloseWindow();
	}

	protected override void SetupWindow()
	{
		// Expects an InitInfo as init data; its event feeds both the scroll view and the widget
		// below.
		TagMultiplier_Popup.InitInfo initData = windowInfo.initData.data as TagMultiplier_Popup.InitInfo;
		TagMultiplierEvent tagMultiplierEvent = initData.TagMultiplierEvent;

		GameObject closeButton = EB.Util.GetObjectExactMatch( gameObject, "ButtonClose" );
		GameObject closeCollider = EB.Util.FindComponent<BoxCollider>( closeButton ).gameObject;
		// Assigns rather than adds, so this replaces any onClick handler already set on the
		// collider.
		UIEventListener.Get( closeCollider ).onClick = ( go ) => 
        { 
            UIAudioManager.Instance.PlayAudio("ff7_ui_button_back");
            CloseWindow(); 
        };
		
		EB.Debug.Log("TagMultiplier_Popup: SetupWindow");
		_tagMultplierDynamicScroll = EB.Util.FindComponent<TagMultiplierDynamicScroll>(gameObject);
		if(_tagMultplierDynamicScroll == null)
		{
			EB.Debug.LogError("TagMultiplierPopup.SetupWindow: failed to find TagMultiplierDynamicScroll to register a 'call-to-action clicked' event handler to - along with initialization of it");
		}
		else
		{
			// Make a new safe action once
			_callToActionCallback = EB.SafeAction.Wrap(this, CallToActionClicked);

			// Register the handler
			_tagMultplierDynamicScroll.AddCallToActionHandler(_callToActionCallback);
			
			// Init the scroll view
			_tagMultplierDynamicScroll.Init(tagMultiplierEvent.CallToActionScheme, tagMultiplierEvent.HowDesc.ToArray());
		}

		// Add the event data to widget - serves as a model
		_tagMultiplierWidget = EB.Util.FindComponent<TagMultiplierWidget>(gameObject);
		if(_tagMultiplierWidget == null)
		{
			EB.Debug.LogError("TagMultiplierPopup.SetupWindow: failed to find TagMultiplierWidget");
		}
		else
		{
			_tagMultiplierWidget.Event = tagMultiplierEvent;
		}
	}

	protected override void TeardownWindow()
	{
		base.TeardownWindow();

		// Both checks are needed because SetupWindow skips registration when the scroll component
		// is missing.
		if(_tagMultplierDynamicScroll != null && _callToActionCallback != null)
		{
			// Unregister the handler
			_tagMultplierDynamicScroll.RemoveCallToActionHandler(_callToActionCallback);
		}
	}
}
