/*
 * A sortable column header. A pointer click, or a controller CONFIRM routed to the same click
 * handlers, plays a sound and selects the header with a descending direction on the first click.
 * Later clicks flip the direction, mirror the arrow, and report the header and direction through
 * sortOnHeader. SetEnabled swaps the enabled and disabled children and recolours the label, arrow
 * and selection background. SetSelected shows the arrow and selection frame, and SetFocus toggles
 * the highlight. Awake finds these children by exact name, so they must exist before the other
 * methods are used.
 */
namespace Gacha
{
	using System;
	using UnityEngine;
	using EB;

	public class GachaInfoHeaderInputHandler : MonoBehaviour, ControllerInputHandler
	{
		// -------------------------------------------------------------------
		// PUBLIC TYPES

		public enum HeaderType { Class, Make, Model, PI, Type }
		public enum SortDirection { Ascending, Descending }
		
		// -------------------------------------------------------------------
		// PUBLIC PROPERTIES
		
		GameObject ControllerInputHandler.gameObject { get { return this.gameObject; } }

		/// <summary>
		/// Wraps the serialized _headerType field, which names the column a listener should sort
		/// by.
		/// </summary>
		public HeaderType headerType { get { return _headerType; } set { _headerType = value; } }
		
		public Color labelEnabledColor;
		public Color labelDisabledColor;
		public Color arrowEnabledColor;
		public Color arrowDisabledColor;
		public Color selectionEnabledColor;
		public Color selectionDisabledColor; 

		[SerializeField]
		public HeaderType _headerType = HeaderType.Class;
		/// <summary>
		/// The listener is looked up lazily on first read, so HandleInput works even if it is
		/// called before Awake has stored the listener.
		/// </summary>
		public UIEventListener eventListener {
			get {
				if (_eventListener == null) {
					_eventListener = EB.Util.FindComponent<UIEventListener>(this.gameObject);
				}
				return _eventListener;
			}
			set { _eventListener = value; }
		}
		
		// -------------------------------------------------------------------
		// PUBLIC METHODS
				
		[NonSerialized]
		public EB.Action<GachaInfoHeaderInputHandler, SortDirection> sortOnHeader;

		public void SetFocus(bool isFocused) {
			
			focusedGameObject.SetActive(isFocused);
		}
		
		public bool HandleInput(FocusManager.UIInput input) {
			
			if (input == FocusManager.UIInput.CONFIRM && eventListener != null) {
				
				// Invoking onClick directly runs the same OnClicked handler as a pointer click, so
				// controller sorting behaves the same way.
				eventListener.onClick(eventListener.gameObject);
				return true;
			}
			return false;
		}
		
		public bool IsEnabled() { return true; }
		
		public void SetEnabled(bool isEnabled) {
			
			this.isEnabled = isEnabled;
			
			if (disabledGameObject != null) { disabledGameObject.SetActive(!isEnabled); }
			
			enabledGameObject.SetActive(isEnabled);
			
			if (audioEmitter != null) {
				// When the header is disabled, the audio emitter stops reacting to click messages
				// and is turned off.
				audioEmitter.IgnoreOnClickMessages = !isEnabled;
				audioEmitter.enabled = isEnabled;
			}
			
			arrowSprite.color = isEnabled ? arrowEnabledColor : arrowDisabledColor;
			primaryLabel.color = isEnabled ? labelEnabledColor : labelDisabledColor;
			selectionBackground.color = isEnabled ? selectionEnabledColor : selectionDisabledColor;
		}
		
		public void SetSortDirection() {}
		
		public void SetSelected(bool isSelected)
		{
			this.isSelected = isSelected;
			
			// The arrow is drawn only while the header is selected.
			arrowSprite.isRendering = isSelected;
			
			if (isSelected)
			{ 
				SetSortDirection();
				// We call this because it may not be selected and changing the arrow sprite flip
				// Will require its size to be recalculated which is what the nextFrame method does. 
				EB.Coroutines.NextFrame( () => { 
					// The size is recalculated on the next frame, and the selection frame is
					// activated only after that.
					EBGWidgetContainer widget = EB.Util.FindComponentUnder<EBGWidgetContainer>(enabledGameObject, "Align");
					widget.CalculateSize();
					selectedGameObject.SetActive(true); 
				} );
			} else {
				selectedGameObject.SetActive(false);
			}
		}
		
		// -------------------------------------------------------------------
		// PRIVATE METHODS
		
		protected virtual void Awake()
		{
			eventListener = EB.Util.FindComponent<UIEventListener>(this.gameObject);
			eventListener.onPress += OnPress;
			eventListener.onClick += OnClicked;
			enabledGameObject = EB.Util.GetObjectExactMatch(this.gameObject, "Enabled");
			disabledGameObject = EB.Util.GetObjectExactMatch(this.gameObject, "Disabled");
			audioEmitter = EB.Util.FindComponent<AudioEmitter>(this.gameObject);
			arrowSprite = EB.Util.FindComponentUnder<UISprite>(this.gameObject,"ArrowSprite");
			primaryLabel = EB.Util.FindComponentUnder<UILabel>(this.gameObject,"PrimaryLabel");
			selectedGameObject = EB.Util.GetObjectExactMatch(this.gameObject, "Selected");
			selectionBackground = EB.Util.FindComponentUnder<UISprite>(selectedGameObject, "Background");
			
			focusedGameObject = EB.Util.GetObjectExactMatch(this.gameObject, "Highlight");
			
			// Headers start unfocused and unselected, with the arrow hidden.
			SetFocus(false);
			SetSelected(false);
		}

		protected virtual void OnDestroy() {
			
			if (eventListener != null) {
				eventListener.onPress -= OnPress;
				eventListener.onClick -= OnClicked;
			}
		}
		
		private void OnPress(GameObject ignored, bool pressed) {
			if (!isEnabled)
				return;
		}
		
		/// <summary>
		/// This defaults to Ascending, but the first click replaces it with Descending, so the
		/// stored value matters only from the second click on.
		/// </summary>
		SortDirection sortDirection;
		bool isSelected = false;
		
		private void OnClicked(GameObject ignored)
		{
			UIAudioManager.Instance.PlayAudio("ff7_ui_button_next", AudioEmitter.PlayMode.Unscoped);
			
			// Process the first click differently, because the first time
			// we click, the top sort direction (per category) is descending
			if (isSelected == false) {
				sortDirection = SortDirection.Descending;
				SetSelected(true);
			} else {
				// Later clicks alternate the direction: Descending, then Ascending, then
				// Descending.
				sortDirection = FlipSortDirection(sortDirection);
			}
			
			if(sortDirection == SortDirection.Descending)
			{
				// A descending sort shows the arrow as authored, and an ascending sort mirrors it
				// horizontally.
				arrowSprite.flip = UIBasicSprite.Flip.Nothing;
			}
			else
			{
				arrowSprite.flip = UIBasicSprite.Flip.Horizontally;
			}
			
			if(arrowSprite.panel != null)
			{
				arrowSprite.panel.singleFrameUpdate = true;
			}
			
			if(sortOnHeader != null) {
				// The handler receives this header, so a listener can read headerType to choose
				// the sort column.
				sortOnHeader(this, sortDirection);
			}
		}
		
		/// <summary>
		/// Any value outside the two defined directions falls back to Ascending.
		/// </summary>
		private static SortDirection FlipSortDirection(SortDirection sortDirection) {
			
			switch(sortDirection)
			{
			case SortDirection.Ascending:
				return SortDirection.Descending;
			case SortDirection.Descending:
				return SortDirection.Ascending;
			default:
				return SortDirection.Ascending;
			}
		}
		
		// -------------------------------------------------------------------
		// PRIVATE MEMBERS

		private GameObject enabledGameObject = null;
		private GameObject disabledGameObject = null;
		private GameObject selectedGameObject = null;
		private GameObject focusedGameObject = null;
		
		private bool isEnabled = true;
		private AudioEmitter audioEmitter = null;
		private UISprite arrowSprite;
		private UILabel primaryLabel;
		private UISprite selectionBackground;
		private UIEventListener _eventListener;

	}
}
