/*
 * Drives one sticker-set tile in a list. It shows the set's title, image, owned/total count,
 * progress bar, new-sticker badge, claim and collected markers, and a purchase countdown. Child
 * widgets are looked up by name once, in Start. SetData stores the ItemData at any time but only
 * refreshes widgets after that lookup, so data handed in earlier is replayed by CacheReferences.
 * Ownership and seen counts come from StickerUtils static queries, and both pointer clicks and
 * controller accept input end in OnItemClicked.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using EB.Sparx;

public class StickerSetItem : MonoBehaviour, ControllerInputHandler 
{
    public class ItemData
    {
        public StickerScreen.StickerSet StickerSet;
        public bool isFocused;
    }

    private bool _referencesCached;
    private bool _isEnabled = true;

    private UISlider _uiSlider;
    private UISprite _progressBarFore;
    private UILabel _setNameText;
    private UILabel _ProgressText;

    private UILabel _badgeLabel;
    private UILabel _timerText;

    private UITextureRef	_texture;

    private GameObject _claimable;
    private GameObject _highlight; 
    private GameObject _badge;
    private GameObject _collected;
    private GameObject _timerGO;

    public ItemData itemData
    {
        get; private set;
    }

    private bool showTimer = true;
    private int expiryTime = 0;

    private bool stickerSetPurchased = false;

    public EB.Action onClickCallback;
    private GameStorePricing pricing;
    private int currentTime;
    private void Start()
    {
        CacheReferences();
    }

    /// <summary>
    /// Runs only when CacheReferences found a pricing. A set already bought and used hides its
    /// timer. Otherwise the timer is shown for any pricing with an expiry, and the once-per-second
    /// countdown starts only while that expiry is still in the future.
    /// </summary>
    private void SetTime()
    {
        if (pricing != null)
        {
            stickerSetPurchased = StickerUtils.IsStickerSetBoughtAndUsed(itemData.StickerSet.gsStickerSet);

            if (stickerSetPurchased)
            {
                NGUITools.SetActive(_timerGO, false);
            }
            else
            {
                NGUITools.SetActive(_timerGO, expiryTime > 0);

                if (expiryTime - EB.Time.Now > 0)
                {
                    StartCoroutine(TimerUpdate());
                }
            }
        }
    }

	/// <summary>
	/// Stores data even before references are cached, so CacheReferences can apply it later. A null
	/// data returns right after being stored. showTimer was fixed in CacheReferences, so an expired
	/// pricing hides the timer here.
	/// </summary>
	public void SetData(ItemData data)
	{
		itemData = data;
		
		if (!_referencesCached || data == null)
		{
			return;
		}
		
        if (showTimer)
        {
            SetTime();
        }
        else
        {
            NGUITools.SetActive(_timerGO, false);
        }

		if (_uiSlider != null)
		{
			_uiSlider.value = itemData.StickerSet.PercentageComplete;
		}

		if (_setNameText != null)
		{
			_setNameText.text = itemData.StickerSet.gsStickerSet.Title;
		}

        if (_ProgressText != null && itemData.StickerSet != null)
        {
            // Shows owned over total; for example, 3 owned of 10 gives "3/10".
            _ProgressText.text = itemData.StickerSet.OwnedQuantity.ToString() + "/" + itemData.StickerSet.StickerQuantity.ToString();
        }
		if(!string.IsNullOrEmpty(itemData.StickerSet.gsStickerSet.Image))
		{
			_texture.baseTexturePath = itemData.StickerSet.gsStickerSet.Image;
			_texture.gameObject.SetActive (true);
		}
		else
		{
			_texture.gameObject.SetActive (false);
		}
		

		UpdateBadge();
	}

	/// <summary>
	/// Recomputes claim and badge state from store receipts and inventory. A set is claimable when
	/// it is complete (PercentageComplete equals 1) and not yet bought and used. A bought-and-used
	/// set shows the collected marker instead.
	/// </summary>
	public void UpdateBadge()
	{
		// first check to see if this sticker set has been claimed
		if (_claimable != null && itemData.StickerSet != null)
        {
            itemData.StickerSet.isPurchased = StickerUtils.IsStickerSetBoughtAndUsed(itemData.StickerSet.gsStickerSet);
            _claimable.SetActive(StickerUtils.IsStickerSetBoughtAndUsed(itemData.StickerSet.gsStickerSet) == false && itemData.StickerSet.PercentageComplete == 1);
            _collected.SetActive(itemData.StickerSet.isPurchased);
        }
		
		if (_badgeLabel != null)
		{
			// The unseen count is owned minus seen, so 7 owned and 4 seen gives the label "3".
			// TotalSeenStickers returns the full sticker count for used sets, so those come out at
			// zero or below and the badge stays hidden.
			int newNumber = itemData.StickerSet.OwnedQuantity - StickerUtils.TotalSeenStickers(itemData.StickerSet.gsStickerSet);
			bool showBadge = newNumber > 0;
			
			_badgeLabel.text = newNumber.ToString();
			
			// The new-sticker badge gives way to the claim marker whenever the claim marker is
			// active.
			if (_claimable.activeSelf == false)
            {
				_badge.SetActive(showBadge);
			}
			else
			{
				_badge.SetActive(false);
			}
		}

        // hide timer if set purchased
        stickerSetPurchased = StickerUtils.IsStickerSetBoughtAndUsed(itemData.StickerSet.gsStickerSet);

        if (stickerSetPurchased)
        {
            if (_highlight != null)
            {
                _highlight.SetActive(itemData.StickerSet.isPurchased);
            }

            NGUITools.SetActive(_timerGO, false);
        }
    }

    /// <summary>
    /// Looks up widgets by child name under this object, wires the slider change and BackColor
    /// click handlers, then marks references as cached. Pricing and remaining time are resolved
    /// here once, so showTimer reflects the expiry at the moment the tile starts.
    /// </summary>
    private void CacheReferences()
	{
        _uiSlider = EB.Util.FindComponent<UISlider>(gameObject, "ProgressBarFore");
        _progressBarFore = EB.Util.FindComponent<UISprite>(_uiSlider.gameObject, "ProgressBarFore");
		_texture = EB.Util.FindComponent<UITextureRef> (gameObject, "Texture");;
		_setNameText = EB.Util.FindComponent<UILabel>(gameObject, "SetNameText");
		_ProgressText = EB.Util.FindComponent<UILabel>(gameObject, "ProgressText");
        _claimable = EB.Util.GetObjectExactMatch(gameObject, "Claimable");
        _collected = EB.Util.GetObjectExactMatch(gameObject, "Collected");
        _highlight = EB.Util.GetObjectExactMatch(gameObject, "Selected");
        _badge = EB.Util.GetObjectExactMatch(gameObject, "Badge");
		_badgeLabel = EB.Util.FindComponent<UILabel>(_badge); 

        _timerGO = EB.Util.GetObjectExactMatch(gameObject, "Timer");
        _timerText = EB.Util.FindComponent<UILabel>(gameObject, "SetTime");

        EventDelegate.Add(_uiSlider.onChange, OnProgressBarChange);

        // Add Listener for OnItemClicked callback
        UIEventListener.Get(EB.Util.GetObjectExactMatch(gameObject, "BackColor")).onClick += OnItemClicked;
		
		_referencesCached = true;
		
		if (itemData != null)
		{
            pricing = StickerUtils.GetProperPricingInfo(itemData.StickerSet.gsStickerSet);

            if (pricing != null)
            {
                expiryTime = pricing.ExpiryTime;
            }

            // With expiryTime left at 0 (no pricing, or a pricing with no expiry), the difference
            // is zero or negative, so the timer is switched off.
            currentTime = expiryTime - EB.Time.Now;
            if (currentTime <= 0)
            {
                showTimer = false;
            }
            
		    SetData(itemData);
		}
	}
	
	/// <summary>
	/// Fully hides the fill sprite at value 0 and shows it at full opacity for any positive value.
	/// </summary>
	private void OnProgressBarChange()
	{
		if (_uiSlider.value > 0)
		{
			_progressBarFore.alpha = 1;
		}
		else
		{
			_progressBarFore.alpha = 0;
		}

	}

	/// <summary>
	/// Accept input is handled like a click and reported as consumed. Every other input returns
	/// false so the caller can handle it.
	/// </summary>
	public bool HandleInput(FocusManager.UIInput input)
	{
		// call this when the controller is pressed on this object
		if (input == FocusManager.UIInput.UI_INPUT_ACCEPT)
		{
			OnItemClicked(gameObject);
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
	
	public void SetFocus(bool isFocused)
	{
        
	}
	
	public void SetSelected(bool isSelected)
	{
        // The Selected child is looked up again on each call rather than taken from the cached
        // reference.
        _highlight = EB.Util.GetObjectExactMatch(gameObject, "Selected");
        if (_highlight != null)
        {
            _highlight.SetActive(isSelected);
        }
	}

	GameObject ControllerInputHandler.gameObject
	{
		get
		{
			return gameObject;
		}
	}

	private void OnItemClicked(GameObject go)
	{
        if (onClickCallback != null)
        {
            onClickCallback();
        }

        UIAudioManager.Instance.PlayAudio("ff7_ui_button_back");
	}

    /// <summary>
    /// Recomputes the remaining seconds from expiryTime once a second and shows them formatted. The
    /// loop ends once time runs out or once SetTime has seen the set as bought and used. The label
    /// is then set to zero, so an expired countdown never shows a negative value.
    /// </summary>
    private IEnumerator TimerUpdate()
    {
        while (currentTime > 0 && !stickerSetPurchased)
        {
            currentTime = expiryTime - EB.Time.Now;

            if (_timerText != null)
            {
                _timerText.text = FastUtils.FormatTime(currentTime, true, true);
            }

            yield return new WaitForSeconds(1);
        }
        if (_timerText != null)
        {
            _timerText.text = FastUtils.FormatTime(0, true, true);
        }

    }
}
