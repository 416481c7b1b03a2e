/*
 * Drives one visual upgrade category tile: its label key, icon, sale and new banners, disabled
 * overlay and focus highlight. Clicks, and controller confirm, reach `onClickCallback` only while
 * the tile is enabled. Child references are cached in `Start`; `SetData` called earlier only
 * stores the data, and `CacheReferences` reapplies it.
 */
using UnityEngine;
using EB;

namespace VisualUpgrades
{
	public class VisualUpgradeCategoryItem : MonoBehaviour, ControllerInputHandler
	{
		public class ItemData
		{
			public VisualUpgradeDisplayCategory DisplayCategory;
			public bool IsEnabled;
		}
		public ItemData itemData {get; private set;}
		public Action onClickCallback;

		GameObject _highlight;
		GameObject _disabled;
		GameObject _saleBanner;
		GameObject _newBanner;
		UITextureRef _itemTexture;
		UILabel _itemNameLabel;

		bool _referencesCached = false;
		bool _isEnabled = true;

		public void SetFocus(bool isFocused)
		{
			if ( _highlight != null )
			{
				_highlight.SetActive(isFocused);
			}
		}

		/// <summary>
		/// Consumes only `CONFIRM`, which goes through the same path as a click; other inputs
		/// return false.
		/// </summary>
		public bool HandleInput( FocusManager.UIInput input )
		{
		    if ( input == FocusManager.UIInput.CONFIRM )
		    {
		        OnItemClicked(this.gameObject);
		        return true;
		    }
		    else
		    {
		        return false;
		    }
		}

		public bool IsEnabled()
		{
			return _isEnabled;
		}

		/// <summary>
		/// Uses `_disabled`, so it needs the references cached by `Start`; `SetData` calls it only
		/// after that point.
		/// </summary>
		public void SetEnabled( bool isEnabled )
		{
			_isEnabled = isEnabled;
			_disabled.SetActive(!isEnabled);
		}
		
		public void SetData(ItemData data)
		{
			itemData = data;
			if ( !_referencesCached )
				return;

            // The label text is set to the `ID_VU_CATEGORY_` prefix joined with the category name.
            _itemNameLabel.text = "ID_VU_CATEGORY_" + data.DisplayCategory.Name;

			// The path stays empty when there is no image and the category type is neither `CarDB`
			// nor `Custom`.
			string texturePath = string.Empty;
            if (string.IsNullOrEmpty(data.DisplayCategory.Image))
            {
                if (data.DisplayCategory.CatType == VisualUpgradeDisplayCategory.CategoryType.CarDB ||
                    data.DisplayCategory.CatType == VisualUpgradeDisplayCategory.CategoryType.Custom)
                {
                    texturePath = Utils.GetCategoryTexturePath(data.DisplayCategory.GetVUCategory());
                }
            }
            else
            {
                texturePath = data.DisplayCategory.Image;
            }
		    _itemTexture.baseTexturePath = texturePath;

            _saleBanner.SetActive(data.DisplayCategory.IsOnSale);
            _newBanner.SetActive(data.DisplayCategory.IsNew);
            this.SetEnabled(data.IsEnabled);
		}
		
		void CacheReferences()
		{
			_highlight = Util.GetObjectExactMatch( gameObject, "Highlight" );
			// The highlight and disabled overlay start hidden until `SetFocus` or `SetEnabled`
			// changes them.
			_highlight.SetActive(false);
			_itemTexture = Util.FindComponentUnder<UITextureRef>(gameObject, "ItemTexture");
			_itemNameLabel = Util.FindComponentUnder<UILabel>(gameObject, "ItemNameLabel");
            _saleBanner = Util.GetObjectExactMatch(gameObject, "SaleBanner");
            _newBanner = Util.GetObjectExactMatch(gameObject, "NewBanner");
            _disabled = Util.GetObjectExactMatch(gameObject, "Disabled");
            _disabled.SetActive(false);

            _referencesCached = true;

            // Applies data that `SetData` stored before the references existed.
            if (null != itemData)
            {
                this.SetData(itemData);
            }
		}
		
		void Start()
		{
			CacheReferences();
			GameObject dragHandler = Util.GetObjectExactMatch(gameObject, "DragHandler");
			UIEventListener.Get(dragHandler).onClick += OnItemClicked;
		}
		
		void OnItemClicked( GameObject go )
		{
            // When the tile is disabled or has no callback, the click is ignored and no sound
            // plays.
            if (IsEnabled() && null != onClickCallback)
            {
                UIAudioManager.Instance.PlayAudio("ff7_ui_button_next");
                onClickCallback();
            }
		}

        /// <summary>
        /// Implements the interface member explicitly by returning this component's own
        /// `gameObject`.
        /// </summary>
        GameObject ControllerInputHandler.gameObject
        {
            get
            {
                return gameObject;
            }
        }
	}
}
