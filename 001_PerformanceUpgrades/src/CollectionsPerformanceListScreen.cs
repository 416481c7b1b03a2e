/*
 * A window that lists one brand's collectable performance cars from the game store. SetupWindow
 * reads a brand logo path from the window's init data, strips it down to a brand name, wires the
 * back and currency buttons, and filters the cars category through GetPerformanceSaleItems. Each
 * match is wrapped in an ItemData for a DynamicScrollView, which calls
 * HandleScrollViewDataAssignment to fill each pooled CollectionsItem card.
 */
using System.Collections.Generic;
using System;

public class CollectionsPerformanceListScreen : Window 
{	
	private DynamicScrollView _dynamicScrollView;
	List<EB.Sparx.GameStoreItem> _carList;
	private UnityEngine.GameObject _backButton;
	private UnityEngine.GameObject _currencyButton;
	private List<CollectionsItem.ItemData> _performanceCarList = new List<CollectionsItem.ItemData>();
	private string _logoSprite;
	public string brand;
	
    /// <summary>
    /// Keeps enabled items whose name contains the brand, that have CarDB metadata under
    /// car_attribute_ plus the name, and that buy a collected_car redeemer. An item is added once
    /// for each matching redeemer, so it can appear more than once.
    /// </summary>
    public List<EB.Sparx.GameStoreItem> GetPerformanceSaleItems(string _brand)
    {        
		List<EB.Sparx.GameStoreItem> gameStoreItems = EB.Sparx.Hub.Instance.GameStoreManager.GetItemsForCategory("cars");
		List<EB.Sparx.GameStoreItem> collectionCars = new List<EB.Sparx.GameStoreItem>();

		// Loop through all items in GS, and get only the collectable performance cars
		foreach (EB.Sparx.GameStoreItem item in gameStoreItems)
		{
			CarDB.CarMetaData carData = CarDB.GetCarMetaData("car_attribute_" + item.Name);
			// Contains is case-sensitive, so item names must hold the brand in lower case, as it
			// is built in SetupWindow.
			if (item.Enabled == false || item.Name.Contains(_brand) == false || carData == null)
				continue;

			foreach (EB.Sparx.GameStorePricing pricing in item.Pricings)
			{
				foreach (EB.Sparx.RedeemerItem redeem in pricing.Buy)
				{
					if (redeem.Type == "collected_car")
					{
						collectionCars.Add(item);
					}
				}
			}
		}
		return collectionCars;
    }
	
	protected override void SetupWindow() 
	{
		_logoSprite = windowInfo.initData.data as string;

		// For example, Bundles/UITextures/CarBrands/CarBrand_Foo becomes foo.
		brand = _logoSprite.Replace("Bundles/UITextures/CarBrands/CarBrand_",string.Empty).ToLower();

		_dynamicScrollView = EB.Util.FindComponent<DynamicScrollView>(this.gameObject,"Scroll View");
		_backButton = EB.Util.GetObjectExactMatch(this.gameObject,"ScreenBackButton");
		_currencyButton = EB.Util.GetObjectExactMatch(this.gameObject, "PurchaseCurrencyButton");
		UIEventListener.Get(_backButton).onClick += (UnityEngine.GameObject go) =>
		{
			this.HandleBackClick();
		};
		UIEventListener.Get(_currencyButton).onClick += (UnityEngine.GameObject go) =>
		{
			WindowManager.Instance.Open(FastWindowLayer.Popup, "CurrencyStore_Screen", null, null, false);

		};
		
		_carList = GetPerformanceSaleItems(brand);
		foreach (EB.Sparx.GameStoreItem item in _carList)
		{
			CollectionsItem.ItemData data = new CollectionsItem.ItemData();
			data.gsItem = item;
			_performanceCarList.Add (data);
		}
		_dynamicScrollView.itemData =_performanceCarList;

		
		// The assignment handler must be set before Initialize so the first visible cards receive
		// their data.
		_dynamicScrollView.assignItemData = EB.SafeAction.Wrap<GameObjectItemPool.Item>(this,this.HandleScrollViewDataAssignment);
		_dynamicScrollView.Initialize(null);
		
		base.SetupWindow();
	}
	
	/// <summary>
	/// The scroll view reuses pooled card objects, so each call overwrites the card's previous data
	/// through SetData.
	/// </summary>
	private void HandleScrollViewDataAssignment(GameObjectItemPool.Item item)
	{
		CollectionsItem listItem = EB.Util.FindComponent<CollectionsItem>(item.gameObject);
		CollectionsItem.ItemData advancementItem = item.data as CollectionsItem.ItemData;
		listItem.SetData(advancementItem);
	}
	
	private void HandleBackClick()
	{
		this.CloseWindow();
	}
	
	
}
