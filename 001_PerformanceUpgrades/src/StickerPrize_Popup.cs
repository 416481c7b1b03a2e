/*
 * Builds a popup for a single offer. Show passes the offer to the window manager through the init
 * data, and SetupWindow casts it back. SetupWindow then finds the named child objects and uses the
 * offer's first featured item to choose a car layout or a non-car layout. It adds a grid entry for
 * each remaining featured item and starts a countdown coroutine if the offer expires in the
 * future. While the window is open it listens for cars being added to the owned list and records
 * their ids, and TeardownWindow removes that listener.
 */
using UnityEngine;
using EB;
using Debug = EB.Debug;
using EB.Sparx;
using System.Collections;
using System.Collections.Generic;
using System;

public class StickerPrize_Popup : Window
{
	#region Constructor or Constants
	public StickerPrize_Popup()
		: base()
	{
	}
	#endregion
	
	#region Cached References
	private EB.Sparx.Offer _offer;
	private GameObject _prefab;
	
	//Use these as containers to enable and disable to configure how the stickerpopup looks depending on its type
	private GameObject _Enabler;
	private GameObject _Car;
	private GameObject _Other;
	
	private UIScrollView _scrollView;
	private GameObject _LimitedTimeOffer;
	private GameObject _OneTimeOffer;
	
	//Fixed strings gathered from offer
	private UILabel _title; 	//as it ia always fixed as Current Offer
	private UILabel _titleSub; //contains the offer display name
	private UILabel _description; //contains the offer description
	
	//Things that could be different between one time and limited time offer
	private UILabel _timer;
	
	//Dynamic values based on what an offer contains
	//First past-type feature
	private UILabel _redeemerTitle;
	private UILabel _redeemerDescription;
	
	//Pacakges to add on
	private GameObject _offerItem;
	private UIGrid _grid;

	//For car packages
	private UITextureRef _featureTextureCarRef;
	private UIScalingTextureRef _featureScalingTextureRef;
	private UILabel _featureDescription;
	
	//For car rarity
	private GameObject _goldFrame;
	private UISprite _normalFrameSprite;
	private UISprite _tile;
	private UISprite _innerPanel;
	private UISprite _carClassSprite;
	private UILabel _vehicleQualityLabel;
	#endregion
	
	#region Member variables
	public bool bypassPostfix = false;
	
	private bool _skipFade = false;
	
	// here to prevent changing window logic
	public bool isImportant = true;
	
	public bool fadeOnLoad = true;
	
	/// <summary>
	/// Ids of cars added while the popup is open, kept without duplicates by OnCarAdded.
	/// </summary>
	private List<string> _newCarIDs = new List<string>();
	
	private Dictionary<string, ShowCurrency> _currencyObjects = new Dictionary<string, ShowCurrency>();
	
	/// <summary>
	/// Compared in OnRewardReady against the number of ShowCurrency.CurrencyTypes values to decide
	/// when every currency reward is ready.
	/// </summary>
	private int _currencyInitCounter = 0;
	#endregion
	
	#region Lifecycle overrides
	protected override void SetupWindow()
	{
		// Show only opens this window when the offer is non-null, so a window opened through Show
		// receives an offer here.
		_offer = (EB.Sparx.Offer)windowInfo.initData.data;
		
		_Enabler = Util.GetObjectExactMatch(gameObject, "Enabler");
		
		_Car = Util.GetObjectExactMatch(gameObject, "Car");
		_Other = Util.GetObjectExactMatch(gameObject, "Other");
		
		_LimitedTimeOffer = Util.GetObjectExactMatch(gameObject, "LimitedTimeOffer");
		_OneTimeOffer = Util.GetObjectExactMatch(gameObject, "OneTimeOffer");
		
		_scrollView = Util.FindComponent<UIScrollView>(gameObject, "ScrollView");
		
		_title = Util.FindComponent<UILabel>(gameObject, "TitleLabel");
		_titleSub = Util.FindComponent<UILabel>(gameObject, "SubjectLabel");
		_redeemerTitle = Util.FindComponent<UILabel>(gameObject, "RedeemerTitle");
		_redeemerDescription = Util.FindComponent<UILabel>(gameObject, "RedeemerDescription");
		_timer = Util.FindComponent<UILabel>(gameObject, "RedeemerTime");
		_description = Util.FindComponent<UILabel>(gameObject, "LabelCarDescription");

		
		_featureTextureCarRef = Util.FindComponent<UITextureRef>(gameObject, "CarTexture");
		_featureScalingTextureRef = Util.FindComponent<UIScalingTextureRef>(gameObject, "CarScalingTexture");
		// This looks up the same "LabelCarDescription" child as _description, so both fields point
		// at the same label.
		_featureDescription = Util.FindComponent<UILabel>(gameObject, "LabelCarDescription");
		
		_normalFrameSprite = Util.FindComponentUnder<UISprite>(gameObject, "NormalFrame");
		_goldFrame = Util.GetObjectExactMatch(gameObject, "GoldFrame");
		_tile = Util.FindComponentUnder<UISprite>(gameObject, "Tile");
		_innerPanel = Util.FindComponentUnder<UISprite>(gameObject, "InnerPanel");
		
		_vehicleQualityLabel = Util.FindComponentUnder<UILabel>(gameObject, "VehicleQualityLabel");
		_carClassSprite = Util.FindComponentUnder<UISprite>(gameObject, "CarClassSprite");
		
		// Template instantiated once per extra featured item in the grid loop below.
		_prefab = Resources.Load("UI/Popups/Store/PackageDetailTall") as GameObject;

		_grid = Util.FindComponent<UIGrid>(gameObject, "Grid");
		
		GameObject closeButton = Util.FindComponent<BoxCollider>(gameObject, "CloseButton").gameObject;
		UIEventListener.Get(closeButton).onClick += ClosePopup;
		
		//offer items
		_description.text = _offer.OfferDesc;
		
		if(_featureDescription != null && _offer != null)
		{
			_featureDescription.text = _offer.OfferDesc;
		}
		
	  	// Only the first featured item decides the layout. "inv" items use the translator's car
	  	// metadata and fall back to the non-car layout when none is found. Types containing
	  	// "vucar" in any letter case are treated as a car list.
	  	if (_offer.FeaturedItems.Count > 0)
	  	{
			CarDB.CarMetaData carMd = null;
			if(_offer.FeaturedItems[0].Type == "inv" )
			{
				carMd = InventoryRedeemerTranslator.GetCarMetaData(_offer.FeaturedItems[0]);

				if(carMd != null)
				{
					
					InitCarData(carMd);
					
					SetFeatureImageCar(carMd);
				}
				else
				{
					InitNonCarData();
				}
			}	
			else if(_offer.FeaturedItems[0].Type.ToLower().Contains("vucar"))
			{
				// Data is a comma-separated list of car names, and only the first is looked up;
				// for example, "carA,carB" shows carA.
				string[] carNames = _offer.FeaturedItems[0].Data.Split(',');
				if( carNames.Length > 0 )
				{
					carMd = CarDB.GetCarMetaData(carNames[0]);
					InitCarData( carMd );
					
					// The "vucar" path uses the scaling texture, while the "inv" path uses the
					// plain texture, and each setter hides the other one.
					SetScalingFeatureImageCar(carMd);
				}
				else
				{
					Debug.LogError("No car names in redeemer");
				}

			}
			else
			{
				InitNonCarData();
			}
	  	}
		
		GameObject lower_panel = Util.GetObjectExactMatch(gameObject, "PopUp_Lower"); 
		if (lower_panel != null)
		{
			// Item 0 is shown in the upper area, so the lower panel with the grid is only needed
			// when there are at least two featured items. Reposition runs after the toggle so the
			// alignment reflects the panel's new visibility.
			if (_offer.FeaturedItems.Count < 2)
		  	{
				NGUITools.SetActive(lower_panel,false);
		  	}
		  	else
		  	{
				NGUITools.SetActive(lower_panel,true);
		  	}
			
			_Enabler.GetComponent<AlignUIElements>().Reposition();
		}

		if (_offer != null)
		{
			if (_offer.OfferedItems != null)
			{
				RedeemerItem item = null;
				
				// Index 0 and "off_pur" items are skipped. For example, with three featured items
				// where item 1 is "off_pur", only item 2 gets a grid entry.
				for (int i = 0; i < _offer.FeaturedItems.Count; i ++)
				{
					item = _offer.FeaturedItems[i];
					if(item.Type == "off_pur")
					{
						continue;
					}
					
					if(i == 0)
					{
						continue;
					}
					
					GameObject itemPrefab = NGUITools.AddChild(_grid.gameObject, _prefab);
					PackageDetail pkd = itemPrefab.GetComponent<PackageDetail>();
					PackageDetail.ItemData itemData = new PackageDetail.ItemData(item);
					pkd.SetData(itemData, true, true);
				}
			}
		}

		// The scroll view reset is deferred one frame so it measures the grid after the requested
		// reposition.
		_grid.repositionNow = true;
		Coroutines.NextFrame (SafeAction.Wrap (this, delegate {
			_scrollView.ResetPosition(); 
		}));
		
		// The limited-time banner and timer appear only when an expiry is set and still lies ahead
		// of EB.Time.Now.
		if(_offer.OfferExpireTime > 0)
		{
			if(_offer.OfferExpireTime - EB.Time.Now > 0)
			{
				NGUITools.SetActive(_LimitedTimeOffer, true);
				
				StartCoroutine("TimerUpdate");
			}
		}

		// Paired with the removal in TeardownWindow so the manager does not keep calling a closed
		// window.
		OwnedCarsManager.Instance.OnCarAdded += OnCarAdded;
		
		base.SetupWindow();
	}
	
	/// <summary>
	/// Fills the non-car layout from the first featured item. Its title comes from the gacha box
	/// whose token matches the item data, or from the redeemer manager's label when no box matches.
	/// </summary>
	private void InitNonCarData()
	{
		if(_offer == null)
		{
			Debug.LogError("offer is null");	
		}
		
		if(_Car != null)
		{
			_Car.SetActive(false);
		}
		else
		{
			Debug.LogError("Cannot find car");	
		}
			
		if(_Other != null)
		{
			_Other.SetActive(true);
			
			PackageDetail packageDetail = Util.FindComponent<PackageDetail>(_Other);
			if (packageDetail != null)
			{
				PackageDetail.ItemData itemData = new PackageDetail.ItemData(_offer.FeaturedItems[0]);
				packageDetail.SetData(itemData, true, false);
				
				UIWidget[] widgets = Util.FindAllComponents<UIWidget>(packageDetail.gameObject);
			
				foreach(UIWidget widget in widgets)
				{
					// Raising every widget's depth by 10 makes the PackageDetail draw over widgets
					// of the same panel that sit at lower depths.
					widget.depth += 10;
				}
				
			}
			else
			{
				Debug.LogError("Unable to find package detail prefab");	
			}
		}
		else
		{
			Debug.LogError("Other is null");	
		}
		
		GachaBox box = Hub.Instance.GachaManager.GetBoxForToken(_offer.FeaturedItems[0].Data);
		if( box != null )
		{
			_redeemerTitle.text = box.DisplayName;
		}
		else 
		{
			_redeemerTitle.text = Hub.Instance.RedeemerManager.GetLabel(_offer.FeaturedItems[0]);
		}
		
		_redeemerDescription.text = _offer.OfferDesc;
	}
	
	/// <summary>
	/// Fills the car card with name, PI and quality labels and the manufacturer icon. It then
	/// styles the frame from the car type string, converted to CAR_TYPE, and the class sprite from
	/// CarClass.
	/// </summary>
	private void InitCarData(CarDB.CarMetaData carMd)
	{
		if(_Car != null)
		{
			_Car.SetActive(true);
		}
		else
		{
			Debug.LogError("Unable to find _Car");	
		}

		if(carMd != null)
		{
			UIUtils.SetLabelContents(gameObject, "VehicleNameLabel", carMd.friendlyName,true);
			UIUtils.SetLabelContents(gameObject, "PIValueLabel", carMd.pi,true);
			// The key is built from the upper-cased car type; for example, a type of "stock" gives
			// "ID_UI_PERF_CAR_QUALITY_STOCK".
			UIUtils.SetLabelContents(gameObject, "VehicleQualityLabel", ("ID_UI_PERF_CAR_QUALITY_" + carMd.carType.ToString().ToUpper()),true);
			
			CarManufacturerIcon cmi = Util.FindComponent<CarManufacturerIcon>(gameObject, "CarManufacturerIcon");
			if(cmi != null)
			{
				cmi.SetCarMetadata(carMd);	
			}
			else
			{
				Debug.LogError("Cannot find manufacturer icon");	
		}	
		
			SetupArtForCarType( Util.GetEnumValueFromString<CarDB.CAR_TYPE>(carMd.carType) );
			SetupArtForCarClass(carMd.CarClass);
	}
	else
	{
			Debug.LogError("carMd != null " + !(carMd == null) );	
		}
	}
	
	/// <summary>
	/// Shows the fixed-size car image, with its path taken from the redeemer manager for the first
	/// featured item, and hides the scaling image.
	/// </summary>
	private void SetFeatureImageCar(CarDB.CarMetaData carMd)
	{
		if(_featureTextureCarRef != null && carMd != null)
		{
			RedeemerManager redeemerManager = Hub.Instance.RedeemerManager;
			_featureTextureCarRef.gameObject.SetActive(true);
			_featureTextureCarRef.baseTexturePath = redeemerManager.GetTextureName(_offer.FeaturedItems[0]);
			
			_featureScalingTextureRef.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Mirror of SetFeatureImageCar for the scaling image, hiding the fixed-size one.
	/// </summary>
	private void SetScalingFeatureImageCar(CarDB.CarMetaData carMd)
	{
		if(_featureScalingTextureRef != null && carMd != null)
		{
			RedeemerManager redeemerManager = Hub.Instance.RedeemerManager;
			_featureScalingTextureRef.gameObject.SetActive(true);
			_featureScalingTextureRef.baseTexturePath = redeemerManager.GetTextureName(_offer.FeaturedItems[0]);
			
			_featureTextureCarRef.gameObject.SetActive(false);
		}
	}
	
	public override void OnBackClicked()
	{
		base.OnBackClicked();
	}
	#endregion
	
	#region
	private void ClosePopup(GameObject go)
	{
		UIAudioManager.Instance.PlayAudio("ff7_ui_button_back");
		CloseWindow();
	}
	#endregion
	
	#region Helpers
	/// <summary>
	/// Opens the popup on the popup layer with the offer as init data, doing nothing for a null
	/// offer.
	/// </summary>
	public static void Show(EB.Sparx.Offer offer)
	{
		WindowManager.WindowInitInfo initInfo = new WindowManager.WindowInitInfo();
		initInfo.data = offer;
        if (initInfo.data != null)
        {
            WindowManager.Instance.Open(FastWindowLayer.Popup, "StickerPrize_Popup", initInfo);
        }
	}
	
	#endregion
	
	#region - Rewards -
	/// <summary>
	/// Forces the reward widget container to refresh. Once the counter reaches the count of
	/// CurrencyTypes values, for example 3 of 3, it triggers the realignment.
	/// </summary>
	void OnRewardReady(ShowCurrency currencyObj)
	{
		EBGWidgetContainer con = Util.FindComponent<EBGWidgetContainer>(currencyObj.gameObject);

		if (con != null)
		{
			con.ForceFullUpdate();
		}

		if( _currencyInitCounter >= Enum.GetValues( typeof(ShowCurrency.CurrencyTypes)).Length )
		{
			OnAllRewardsReady();
		}
	}
	
	void OnAllRewardsReady()
	{
		// Alignment waits one frame so it uses the sizes the currency widgets settle to after
		// their update.
		Coroutines.NextFrame (SafeAction.Wrap (this, delegate {
			GameObject currencyContainer = Util.GetObjectExactMatch(gameObject, "CurrencyContainer");
			if( currencyContainer != null )
			{
				Util.FindComponent<AlignUIElements>(currencyContainer).Reposition();
			}
		}));
	}
	#endregion
	
	
	#region Timer
	
	/// <summary>
	/// Writes the remaining time to the timer label once per second until the expiry passes, then
	/// shows zero. It ends at once when there is no offer or no expiry.
	/// </summary>
	IEnumerator TimerUpdate()
	{
		if(_offer == null)
		{
			yield break;
		}
		if(_offer.OfferExpireTime <= 0)
		{
			yield break;
		}
		
		while(_offer.OfferExpireTime - EB.Time.Now > 0)
		{
			int currentTime = _offer.OfferExpireTime - EB.Time.Now;
			if(_timer != null)
			{
				_timer.text = FastUtils.FormatTime(currentTime,true,true);
			}
			
			yield return new WaitForSeconds(1);
		}
		
		_timer.text = FastUtils.FormatTime(0,true,true);
			
		yield break;
		
	}
	
	#endregion

	protected override void TeardownWindow()
	{
		OwnedCarsManager.Instance.OnCarAdded -= OnCarAdded;
		// The full-screen blocker is hidden over 0.15 seconds unless _skipFade is set.
		if (_skipFade == false)
		{
			FullScreenBlocker.Hide(0.15f);
		}
		base.TeardownWindow();
	}
	
	private void OnCarAdded(OwnedCarsManager.CarRecord newCarRecord)
    {
        string carId = newCarRecord.carId;
        // Contains keeps a car added more than once from being listed twice.
        if (!_newCarIDs.Contains(carId))
            _newCarIDs.Add(carId);
    }
	
	private void OnEnable()
	{
		if(_offer == null)
		{
			return;	
		}
		
		// Unity stops a behaviour's coroutines when its object is disabled, so the countdown is
		// restarted whenever the popup is enabled again with an offer set.
		StartCoroutine("TimerUpdate");
	}
	
	private void SetupArtForCarType(CarDB.CAR_TYPE carType)
	{
		// HERO gets the gold frame and tiled gold texture, and PERFORMANCE and PERF_HERO get
		// brushed metal with a silver inner frame. STOCK, USED and any other type get the plain
		// stage 0 frame with the tile hidden. Each branch also tints the quality label.
		switch(carType)
		{
		case CarDB.CAR_TYPE.HERO: 
			_normalFrameSprite.spriteName = "Card_BG_Stage_2";
			_normalFrameSprite.centerType = UISprite.AdvancedType.Invisible;
			_goldFrame.SetActive(true);
			_tile.spriteName = "gold_texture";
			_tile.gameObject.SetActive( true );
			_innerPanel.spriteName = "Gold_innerframe";
			_vehicleQualityLabel.color = new Color(0.043137256f, 0.84313726f, 1f);
			break;
		
		case CarDB.CAR_TYPE.PERFORMANCE:
		case CarDB.CAR_TYPE.PERF_HERO: 
			_normalFrameSprite.spriteName = "Card_BG_Stage_2";
			_normalFrameSprite.centerType = UISprite.AdvancedType.Sliced;
			_goldFrame.SetActive(false);
			_tile.spriteName = "brushed_metal_tiled";
			_tile.gameObject.SetActive( true );
			_innerPanel.spriteName = "silver_innerframe";
			_vehicleQualityLabel.color = new Color(0.85882354f, 1f, 0f);
			break;
		
		case CarDB.CAR_TYPE.STOCK:
		case CarDB.CAR_TYPE.USED:
		default: 
			_normalFrameSprite.spriteName = "Card_BG_Stage_0";
			_normalFrameSprite.centerType = UISprite.AdvancedType.Sliced;
			_goldFrame.SetActive(false);
			_tile.gameObject.SetActive( false );
			_innerPanel.spriteName = "UI_frame_dark_inner_shadow";
			_vehicleQualityLabel.color = new Color(0.53333336f, 0.53333336f, 0.53333336f);
			break;
		}
	}
	
	public void SetupArtForCarClass(CarDB.CAR_CLASS carClass)
	{
		string newTexture = CarDB.GetCarClassName(carClass);
		if(_carClassSprite != null)
		{
			// The sprite name is "Class" followed by the class name from CarDB, and
			// MakePixelPerfect then sizes the sprite to its source image.
			_carClassSprite.spriteName = "Class" + newTexture;
			_carClassSprite.MakePixelPerfect();
		}
	}
}
