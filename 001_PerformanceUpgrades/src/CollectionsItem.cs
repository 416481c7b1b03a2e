/*
 * A Unity UI card that shows one car in a collections list, taken either from a store item or from
 * an owned car record, and lets the player act on it. SetData finds its child widgets by name the
 * first time it runs, looks up the car's metadata, and fills the name, PI, thumbnail, class sprite
 * and frame art for the car type. A click opens the recipe screen for a store item, or passes the
 * card to the callback for an owned car. OnItemConfirm sends a buy order carrying the car id and a
 * collection id built from the recipe name. On success it updates the profile's new-car and
 * active-car state, then runs the given callbacks.
 */
using System.Collections;
using EB.Sparx;

public class CollectionsItem : UnityEngine.MonoBehaviour
{
	/// <summary>
	/// Meant to carry one of the two fields; SetData and OnItemClicked test gsItem first, so a
	/// store item wins if both are set.
	/// </summary>
	public class ItemData
	{
		public GameStoreItem gsItem = null;
		public OwnedCarsManager.CarRecord carRecord = null;
	}

	/// <summary>
	/// Assigned only by SetData, so it stays null until then; CacheReferences and OnItemClicked
	/// check for that.
	/// </summary>
	public CollectionsItem.ItemData itemData
	{
		get;
		private set;
	}

	private UILabel _carClassLabel;
	private UILabel _name;
	private UILabel _pi;
	private CarManufacturerIcon cmi;
	public string logoSprite;
	private UIScalingTextureRef _carTexture;
	private bool _referencesCached = false;
	private UnityEngine.GameObject _content;
	public UnityEngine.GameObject selectGlow = null;
	public EB.Action<CollectionsItem> callback=null;
	private UITransition _uiTransition;
	private UISprite _normalFrameSprite;
	private UISprite _carClassSprite;
	private UnityEngine.GameObject _goldFrame;
	private UISprite _tile;
	private UISprite _innerPanel;
	private UILabel _vehicleQualityLabel;
	
	/// <summary>
	/// Last metadata found by SetData; SetupArtForCarType reads its carType, so a lookup must have
	/// succeeded before that method runs.
	/// </summary>
	private CarDB.CarMetaData metaData = null;


	/// <summary>
	/// Runs once, lazily from SetData, because the widgets are found by child name rather than
	/// assigned in advance.
	/// </summary>
	private void CacheReferences() {
		_uiTransition = EB.Util.FindComponent<UITransition>(this.gameObject);
		_carClassLabel = EB.Util.FindComponent<UILabel>(this.gameObject,"VehicleQualityLabel");
		_name = EB.Util.FindComponent<UILabel>(this.gameObject,"VehicleNameLabel");
		_pi = EB.Util.FindComponent<UILabel>(this.gameObject, "PIValueLabel");
		cmi = EB.Util.FindComponentUnder<CarManufacturerIcon>(this.gameObject,"CarManufacturerIcon");
		_carTexture = EB.Util.FindComponent<UIScalingTextureRef>(this.gameObject, "CarTexture");
		
		_content = EB.Util.GetObjectExactMatch(this.gameObject,"DragHandler");
		// Replaces whatever was assigned to the public selectGlow with the child named Highlight.
		selectGlow = EB.Util.GetObjectExactMatch(this.gameObject,"Highlight");
		_normalFrameSprite = EB.Util.FindComponentUnder<UISprite>(this.gameObject,"NormalFrame");
		_carClassSprite = EB.Util.FindComponentUnder<UISprite>(this.gameObject,"CarClassSprite");
		_goldFrame = EB.Util.GetObjectExactMatch(this.gameObject, "GoldFrame");	
		_tile = EB.Util.FindComponentUnder<UISprite>(this.gameObject,"Tile");
		_innerPanel = EB.Util.FindComponentUnder<UISprite>(this.gameObject,"InnerPanel");
		
			
		// Plain assignment, so any earlier onClick handler on the DragHandler object is replaced
		// rather than added to.
		UIEventListener.Get(_content).onClick = this.OnItemClicked;
		_referencesCached = true;
		
		// SetData assigns itemData only after this method returns, so on the first SetData call
		// this branch is skipped and SetData is not re-entered.
		if(itemData!=null)
		{
			SetData(itemData);
		}
	}
	
	/// <summary>
	/// If the metadata lookup returns null, nothing is updated and the widgets keep the values from
	/// earlier data.
	/// </summary>
	public void SetData(CollectionsItem.ItemData data) {
		if(!_referencesCached)
			CacheReferences();
		
		itemData = data;

		// Differentiate between data types
		if (itemData.gsItem != null)
		{

			// First check if the car data for this item exists
			metaData = CarDB.GetCarMetaData("car_attribute_" + itemData.gsItem.Name);
			// A store item named abc is looked up as car_attribute_abc, because store names lack
			// the prefix that CarDB keys carry.
			EB.Debug.Log("This is the name used for the car lookup: car_attribute_" + itemData.gsItem.Name);

			if(metaData != null)
			{
				EB.Debug.Log("Setting carTexture for gamestoreItem: " +  metaData.thumbnailBasePath);
				EB.Debug.Log("metaData.friendlyName = " +  metaData.friendlyName);
				EB.Debug.Log(" metaData.pi = " + metaData.pi);
				_carTexture.baseTexturePath = metaData.thumbnailBasePath;
				_name.text = metaData.friendlyName;
				_pi.text = metaData.pi.ToString();
				SetupArtForCarType(EB.Util.GetEnumValueFromString<CarDB.CAR_TYPE>(metaData.carType));
				SetupArtForCarClass(metaData.CarClass);

				cmi.SetCarMetadata(metaData);
			}
		}
		else if (itemData.carRecord != null)
		{
			// Owned cars use the recipe name as it is, with no prefix added.
			metaData = CarDB.GetCarMetaData(itemData.carRecord.recipe.Name);
			// Fetched again from OwnedCarsManager so the PI label shows the manager's current
			// value for this car id.
			OwnedCarsManager.CarRecord carRecord = OwnedCarsManager.Instance.GetCar(itemData.carRecord.carId);
			if(metaData != null)
			{
				EB.Debug.Log("Setting carTexture for CarRecordItem: " +  metaData.thumbnailBasePath);
				EB.Debug.Log("metaData.friendlyName       = : " +  metaData.friendlyName);
				EB.Debug.Log("_carTexture.baseTexturePath = : " +  metaData.thumbnailBasePath);
				// The thumbnail comes from CarThumbnailManager by car id instead of from
				// metaData.thumbnailBasePath.
				CarThumbnailManager.Instance.AssignCustomOrStockThumbnail(_carTexture, itemData.carRecord.carId);
				_name.text = metaData.friendlyName;
				_pi.text = carRecord.pi.ToString();
				SetupArtForCarType(EB.Util.GetEnumValueFromString<CarDB.CAR_TYPE>(metaData.carType));
				SetupArtForCarClass(metaData.CarClass);

				cmi.SetCarMetadata(metaData);
			}
		}
	}
	
	
	/// <summary>
	/// Does something only for owned car records; for store items it returns without sending an
	/// order. Example: recipe car_attribute_abc gives pricing key cc_abc and collection id
	/// cc_abc_performance.
	/// </summary>
	public void OnItemConfirm(EB.Action confirmCallback, EB.Action serverResultCallback) {
		if (itemData.carRecord != null)
		{
			string carRecipeName = itemData.carRecord.recipe.Name.Replace("car_attribute_", "cc_");
			string collectionName = carRecipeName + "_performance";
			GameStoreItem item = CollectionsCarSelectOverlay.GetPricingIdItem(carRecipeName);
			GameStorePricing p = null;
			// Every valid pricing overwrites p, so the last valid one is used; with none valid, p
			// stays null.
			foreach (EB.Sparx.GameStorePricing pricing in item.Pricings)
			{
				if (pricing.IsValid == true)
				{
					p = pricing;
				}
			}
			
			Hashtable ht = new Hashtable();
			ht.Add("carId", itemData.carRecord.carId);
			ht.Add("collectionId", collectionName);
			GameStoreBuyOrder order = new GameStoreBuyOrder(p, 1, ht);
			Hub.Instance.GameStoreManager.BuyItem(order, BlockingUiAction.Wrap(this, FastBlockerFlag.ServerTransaction, (string error, System.Collections.Generic.List<EB.Sparx.RedeemerItem> redeemers) => 
			{
				// On a server error a popup is shown and neither callback runs.
				if (!string.IsNullOrEmpty(error))
				{
					Generic_Popup.Open("ID_UI_ERROR_TITLE,OOPS!", error, false, new string[] { "ID_UI_OK" }, EB.SafeAction.Wrap(this, (int btnIdx) =>{}));
					return;
					
				}
				Profile.Instance.RemoveNewCar(itemData.carRecord.carId);
				// If the confirmed car was the active car, the first entry of OwnedCars becomes
				// active, provided the list is non-empty and that entry is not null.
				if (Profile.Instance.ActiveCarId.Equals(itemData.carRecord.carId) && OwnedCarsManager.Instance.OwnedCars.Count > 0 && OwnedCarsManager.Instance.OwnedCars[0] != null) 
				{
					Profile.Instance.SetActiveCarId(OwnedCarsManager.Instance.OwnedCars[0].carId,false); // Set a real car here
				    EB.Debug.Log("Setting new active car *****");
				}
				// confirmCallback runs before serverResultCallback; either one may be null.
				if(confirmCallback!=null) confirmCallback();
				if (serverResultCallback!=null) serverResultCallback();
			}), true, false);
		}
		
	}
	
	private void OnItemAnimationComplete() {
		
		EB.Debug.Log("YAY THE ANIMATION FINISHED!");
	}
	
	private void OnItemClicked(UnityEngine.GameObject go)
	{
		if(itemData!=null)
		{
			if (itemData.gsItem != null)
			{
				// Store items open the recipe screen with this ItemData as the window data.
				WindowManager.WindowInitInfo info = new WindowManager.WindowInitInfo();
				info.data = itemData;
				WindowManager.Instance.Open(FastWindowLayer.Screen, "CollectionsRecipeScreen", info, null, false);
			}
			else if (itemData.carRecord != null)
			{
				// Owned cars pass the card itself to whatever callback the owner assigned.
				callback(this);
			}
		}

	}
	
	
	
	
	public void SetupArtForCarClass(CarDB.CAR_CLASS carClass)
	{
		string carClassName = CarDB.GetCarClassName(carClass);
		// For example, a class name of A gives the sprite ClassA; MakePixelPerfect then resizes
		// the sprite to that art.
		_carClassSprite.spriteName = "Class" + carClassName;
		_carClassSprite.MakePixelPerfect();
	}
	
	/// <summary>
	/// HERO gets the gold frame, gold tile and an invisible frame centre; PERFORMANCE gets a sliced
	/// frame with brushed metal and silver; STOCK, USED and any other value get the plain frame
	/// with the tile hidden.
	/// </summary>
	public void SetupArtForCarType(CarDB.CAR_TYPE carType)
	{
		switch(carType)
		{
			case CarDB.CAR_TYPE.HERO:
				_normalFrameSprite.spriteName = "Card_BG_Stage_2";
                _normalFrameSprite.centerType = UISprite.AdvancedType.Invisible;
				_goldFrame.SetActive(true);
				_tile.spriteName = "gold_texture";
				_tile.gameObject.SetActive(true);
				_innerPanel.spriteName = "Gold_innerframe";
				_carClassLabel.color = new UnityEngine.Color(0.043137256f, 0.84313726f, 1.0f);
				break;
			case CarDB.CAR_TYPE.PERFORMANCE:
				_normalFrameSprite.spriteName = "Card_BG_Stage_2";
                _normalFrameSprite.centerType = UISprite.AdvancedType.Sliced;
				_goldFrame.SetActive(false);
				_tile.spriteName = "brushed_metal_tiled";
				_tile.gameObject.SetActive(true);
                _innerPanel.spriteName = "silver_innerframe";
				_carClassLabel.color = new UnityEngine.Color(0.85882354f,1.0f,0.0f);
				break;
			case CarDB.CAR_TYPE.STOCK: // Fall Through ordering intentional
			case CarDB.CAR_TYPE.USED:
			default:
				_normalFrameSprite.spriteName = "Card_BG_Stage_0";
                _normalFrameSprite.centerType = UISprite.AdvancedType.Sliced;
				_goldFrame.SetActive(false);
				_tile.gameObject.SetActive(false);
                _innerPanel.spriteName = "UI_frame_dark_inner_shadow";
				_carClassLabel.color = new UnityEngine.Color(0.53333336f,0.53333336f,0.53333336f);
				break;
		}

		// The key comes from metaData.carType in upper case, so a carType of hero gives
		// ID_UI_PERF_CAR_QUALITY_HERO.
		EB.UIUtils.SetLabelContents(this.gameObject, "VehicleQualityLabel", "ID_UI_PERF_CAR_QUALITY_" + metaData.carType.ToString().ToUpper(), true);
	}
}
