using System.Collections.Generic;

/// <summary>
/// Display time limited packages that are on sale or offers or some such thing, 
/// and clicking allows you to purchase them.
/// 
/// Note:  This is now a Looped Toast manager that allows for several toasts to be recycled in, 
/// 	   depending on what is actually "ready" and meant to be displayed.
/// </summary>
public class CurrencyPackageSaleToast : Toast
{
	private UserGuide.CurrencyStoreRecommendationData _recommendationData = null;

	private EB.IAP.Item _paymentSetItem = null;
	private EB.Sparx.Offer _displayOffer = null;

	/// <summary>
	/// The current index of the _recommendations list[_recommendationIndex] that this toast should/is displaying
	/// </summary>
	private int _recIndex = 0;

	/// <summary>
	/// The current index of the Offers Dictionary that deal with Offers only (only)
	/// </summary>
	private int _offerIndex = 0;

	private int _lastFreeSecondsRemaining = 0;

	/// <summary>
	/// The _currentRec is the recommendation that this toast should represent ATM.  
	/// This will get reset often (such as after every completion of a toast interval and timeout.
	/// </summary>
	private UserGuide.Recommendation _currentRec = null;

	/// <summary>
	/// The _recommendations list is the list of ALL possible recommendations that _could_ be displayed.
	/// </summary>
	private List<UserGuide.Recommendation> _recommendations = null;

	/// <summary>
	/// The Offers dictionary that holds all the Offers.
	/// </summary>
	private Dictionary<string, EB.Sparx.Offer> _offers = null;

	/// <summary>
	/// Runs again whenever offers are refetched; _recIndex is kept but wrapped to 0 if the list
	/// shrank.
	/// </summary>
	public override void Init() 
	{
		_paymentSetItem = null;
		_displayOffer = null;
		base.Init();

		if ( _guideDisplay != null )
		{
			_recommendations = _guideDisplay.GetAllRecommendations(canSkip:false);
			
			if ( _recommendations != null && _recommendations.Count > 0 )
			{
				if (_recIndex > (_recommendations.Count - 1))
				{
					_recIndex = 0;
				}
				_currentRec = _recommendations[_recIndex];
			}
		}
		
		// OnCycle is subscribed only while it is null, so repeated Init calls do not add duplicate
		// handlers.
		if ( _guideDisplay != null && _guideDisplay.OnCycle == null )
		{
			_guideDisplay.OnCycle += OnRecommendationCycle;
		}

		_offers = EB.Sparx.Hub.Instance.OffersManager.Offers;

		DisplayCurrentRecommendation();
	}

	public override void UpdateToast()	
	{
		int fsr = GetSecondsRemaining();
		// The label is rewritten only when the whole-second value changes, not every frame.
		if ( fsr > 0 && _lastFreeSecondsRemaining != fsr )
		{
			_lastFreeSecondsRemaining = fsr;
			
			_guideDisplay.DescriptionLabel.text = FastUtils.FormatDuration( fsr, true, true );
		}
		else if ( _lastFreeSecondsRemaining > 0 && fsr <= 0 )
		{
			_lastFreeSecondsRemaining = 0;
			OnItemExpired();
		}
	}

	int GetSecondsRemaining()
	{
		int seconds = 0;
		if ( _paymentSetItem != null )
		{
			seconds = _paymentSetItem.SecondsRemaining;
		}
		else if ( _displayOffer != null )
		{
			// Offer time left is its expiry minus now; e.g. expiry 1000 at now 940 gives 60
			// seconds.
			seconds = _displayOffer.OfferExpireTime - EB.Time.Now;
		}
		
		return seconds;
	}

	void DisplayCurrentRecommendation()
	{
		if ( _currentRec == null )
		{
			_canShow = false;
			return;
		}

		if ( _recommendations != null && _recommendations.Count > 0 )
		{
			if (_recIndex > (_recommendations.Count - 1))
			{
				_recIndex = 0;
			}
			_recommendationData = _recommendations[_recIndex].RecommendationData as UserGuide.CurrencyStoreRecommendationData;
		}
		
		if ( _recommendationData != null )
		{
			if ( _recommendationData.offerType == UserGuide.CurrencyStoreRecommendationData.CurrencyRecommendationType.OFFER )
			{
				DisplayOfferRecommendation();
			}
			else
			{
				DisplaySaleRecommendation();
			}
		}

		if ( _recommendations != null && _guideDisplay != null && _offers != null )
		{	
			// An active sale counts as one more item, so with a sale and one offer the badge shows
			// 2 and cycling turns on.
			EB.Sparx.PayoutSale sale = EB.Sparx.Hub.Instance.PaymentsManager.Sale;
			if (sale == null)
			{
				_guideDisplay.Cycling = ( _offers.Count > 1 );
				_guideDisplay.BadgeCount = _offers.Count;
			}	
			else
			{
				_guideDisplay.Cycling = ( _offers.Count > 0 );
				_guideDisplay.BadgeCount = _offers.Count + 1;
			}
		}
	}

	void OnRecommendationCycle ( UserGuide.Recommendation recommendation )
	{
		// Clearing both clears any cached sale or offer so the next recommendation picks a fresh
		// one.
		_paymentSetItem = null;
		_displayOffer = null;
		if ( _recommendations != null && _recommendations.Count > 0 )
		{
			if (_recIndex > (_recommendations.Count - 1))
			{
				_recIndex = 0;
			}
			_currentRec = _recommendations[_recIndex];
		}

		DisplayCurrentRecommendation();
	}

	void OnItemExpired()
	{
		if ( OnToastChanged != null )
		{
			OnToastChanged();
		}
	}

	void InitPaymentSetItem ()
	{
		if ( _paymentSetItem != null )
		{
			return;
		}

		// Picks the first payout that still has time left; one already cached is kept until
		// cleared.
		foreach( EB.IAP.Item item in EB.Sparx.Hub.Instance.PaymentsManager.Payouts ) 
		{
			if (item.SecondsRemaining > 0)
			{
				_paymentSetItem = item;
				break;
			}
		}
	}

	private void ChangeToNextCategory ()
	{
		_recIndex++;
		if (_recommendations != null && _recIndex >= _recommendations.Count)
		{
			_recIndex = 0;
		}
	}

	private void DisplayOfferRecommendation()
	{
		_offers = EB.Sparx.Hub.Instance.OffersManager.Offers;

		List<EB.Sparx.Offer> offersList = new List<EB.Sparx.Offer>();
		foreach( var offer in _offers.Values )
		{
			offersList.Add(offer);
		}

		// With several offers, each call shows the next one and moves to the next category only
		// after the last offer has been shown.
		if (offersList.Count > 1)
		{
			if (_offerIndex > (offersList.Count-1))
			{
				_offerIndex = 0;
			}
			_displayOffer = offersList[_offerIndex];
			_offerIndex+=1;
			if (_offerIndex > (offersList.Count-1))
			{
				_offerIndex = 0;
				ChangeToNextCategory();
			}
		}	
		else 
		{
			if (_offerIndex > (offersList.Count - 1))
			{
				_offerIndex = 0;
			}	

			if ( offersList != null && offersList.Count > 0 )
			{
				if (_offerIndex > (offersList.Count - 1))
				{
					_offerIndex = 0;
				}
				_displayOffer = offersList[_offerIndex];
			}
			// With zero or one offer, the recommendation index advances every time.
			ChangeToNextCategory();
		}

		if (_currentRec != null && _displayOffer != null)
		{
			_guideDisplay.TitleLabel.text = _displayOffer.OfferTitle;	
			_guideDisplay.DescriptionLabel.text = FastUtils.FormatDuration(_displayOffer.OfferExpireTime - EB.Time.Now, true, true);  
	
			UITextureRef texRef = EB.Util.FindComponent<UITextureRef>(gameObject, "TextureRef");
			if (texRef != null)
			{
				texRef.baseTexturePath = _displayOffer.SmallImgPath;
			}
			
			SetupButton();
			_canShow = true;
		}
		else 
		{
			// no offers 
			_canShow = false;
		}	
	}

	private void DisplaySaleRecommendation()
	{
		if (_currentRec != null)
		{
			InitPaymentSetItem();
			if (_paymentSetItem == null) 
			{
				EB.Debug.LogError("Offer condition check retured true, but no offer found");
				_canShow = false;
				return;
			}
				
			EB.Sparx.PayoutSale sale = EB.Sparx.Hub.Instance.PaymentsManager.Sale;

			_guideDisplay.TitleLabel.text = sale.Banner.Title; 
			_guideDisplay.DescriptionLabel.text = FastUtils.FormatDuration(_paymentSetItem.SecondsRemaining, true, true);
			
			UITextureRef texRef = EB.Util.FindComponent<UITextureRef>(gameObject, "TextureRef");
			if (texRef != null)
			{
				NGUITools.SetActive(texRef.gameObject, true);
				texRef.onReadyCallback = TextureLoaded;
				texRef.baseTexturePath = sale.Banner.Image;
			}
			
			SetupButton();
			_canShow = true;
			ChangeToNextCategory();
		}
		else 
		{
			_canShow = false;
		}	
	}

	void SetupButton()
	{
		// add to a button on this GameObject 
		UnityEngine.BoxCollider button = EB.Util.FindComponent<UnityEngine.BoxCollider>(gameObject);
		
		// The click handler is attached only once, since it reads the current fields when clicked
		// rather than the ones at setup.
		if ( button != null && UIEventListener.Get(button.gameObject).onClick == null ) 
		{
			UIEventListener.Get(button.gameObject).onClick += delegate(UnityEngine.GameObject go)
			{
				if ( _buttonEnabled )
				{	
					UIAudioManager.Instance.PlayAudio("ff7_ui_button_next", AudioEmitter.PlayMode.Restart);
					if (_recommendationData.offerType == UserGuide.CurrencyStoreRecommendationData.CurrencyRecommendationType.OFFER)
					{
						((_currentRec.Action as UserGuide.ShowOfferAction)).displayOffer = _displayOffer;	
					}
					_currentRec.InvokeAction();
				}
			};	
		}
	}

	private void TextureLoaded()
	{
	}

	public override void HandleBroadcastEvent(string eventName, object parameter)
	{
		// A fresh offers fetch rebuilds the toast from the new offer list.
		if ( eventName == "OnOffersFetched" )
		{
			Init();
		}
	}
}
