/*
 * Shows a popup about one car, with an optional call-to-action button. Open packs the car name,
 * link and activity text into InitInfo and asks WindowManager for the popup. SetupWindow reads
 * that InitInfo back from the window's init data, fills in the car banner and thumbnail, and wires
 * the fader, close and action buttons. The action button appears only when a link is given and
 * CarExistInGacha finds the car among the current gacha prizes.
 */
using UnityEngine;
using System.Collections.Generic;
using EB.Sparx;

public class CrewViewCar_Popup : Window
{
	public class InitInfo
	{
		public string carName;
		public string callToActionUrl;
		public string activityLabel;
	}
	
	private InitInfo _initInfo;
	
	public static WindowManager.WindowInfo Open(string carName, string callToActionUrl, string activityLabel)
	{
		InitInfo initInfo = new InitInfo();
		initInfo.carName = carName;
		initInfo.callToActionUrl = callToActionUrl;
		initInfo.activityLabel = activityLabel;
		
        WindowManager.WindowInitInfo windowInitInfo = new WindowManager.WindowInitInfo();
        windowInitInfo.sourceName = "CrewViewCar_Popup.Open";
        windowInitInfo.data = initInfo;
		
        WindowManager.WindowInfo windowInfo = WindowManager.Instance.Open(FastWindowLayer.Popup, "CrewViewCar_Popup", windowInitInfo);
		
		return windowInfo;
	}
	
	protected override void SetupWindow()
	{
		base.SetupWindow();
		
		// Depends on the window having been opened through Open, which stores InitInfo as the init
		// data.
		InitInfo initInfo = windowInfo.initData.data as InitInfo;
		_initInfo = initInfo;
		
		InitCarData();
		
		// Fader button
        GameObject fader = EB.Util.GetObjectExactMatch(gameObject, "fader");
		GameObject button = EB.Util.FindComponent<BoxCollider>(fader).gameObject;
		UIEventListener.Get(button).onClick = (GameObject go) => {CloseWindow();};
		
		// Close button
        GameObject closeButton = EB.Util.GetObjectExactMatch(gameObject, "CloseButton");
		button = EB.Util.FindComponent<BoxCollider>(closeButton).gameObject;
		UIEventListener.Get(button).onClick = (GameObject go) => {CloseWindow();};
		
		// Call to action button
        GameObject actionBtn = EB.Util.GetObjectExactMatch(gameObject, "ActionBtn");
		button = EB.Util.FindComponent<BoxCollider>(actionBtn).gameObject;
		UIEventListener.Get(button).onClick = (GameObject go) => {Hub.Instance.URLManager.HandleUrl(_initInfo.callToActionUrl); CloseWindow();};
		
		NGUITools.SetActive(actionBtn, 
			!string.IsNullOrEmpty(_initInfo.callToActionUrl)
			&& CarExistInGacha());
		
		// Challenge Title label
		EB.UIUtils.SetLabelContents(gameObject, "ActivityLabel", _initInfo.activityLabel);
	}
	
	private bool CarExistInGacha()
	{
		CarDB.CarMetaData data = CarDB.GetCarMetaData(_initInfo.carName);
		
		// Unknown or hidden cars never count as obtainable.
		if(data == null
			|| data.isHidden == true)
		{
			return false;
		}
		
		if(Hub.Instance.GachaManager == null)
			return false;
		
        // Only the "base" and "events" gacha sets are searched.
        List<GachaSet> allSets = new List<GachaSet>();
		allSets.Add(Hub.Instance.GachaManager.GetGachaSet("base"));
		allSets.Add(Hub.Instance.GachaManager.GetGachaSet("events"));
				
		foreach(GachaSet sets in allSets)
		{	
			foreach(GachaBox box in sets.Boxes)
			{	
				// Only boxes that are visible even when they can't be bought are considered, and
				// within them only car and vucar prizes.
				if(box.VisibleIfCantBuy)
				{
					foreach(RedeemerItem item in box.PossiblePrizes)
					{
						if(item.Type.Equals("car") || item.Type.Equals("vucar"))
						{
							if(item.Data.Contains(data.name))
							{
								// An EndTime of 0 or less means the box never ends; otherwise it
								// counts until it expires. For example, EndTime 1000 with Now 900
								// gives 100 and returns true, while Now 1001 gives -1 and the
								// search moves on.
								if(box.EndTime <= 0 || box.EndTime - EB.Time.Now >= 0)
									return true;
							}
						}
					}
				}
			}
		}
		
		return false;
	}
	
	private void InitCarData()
	{
		CarInfoBanner banner = EB.Util.FindComponent<CarInfoBanner>(gameObject);
		if(banner != null)
		{
			if(!banner.Init(_initInfo.carName))
			{
                EB.Debug.LogError("Could not find car " + _initInfo.carName);
			}
		}
		else
		{
            EB.Debug.LogError("Could not find the car info banner!");
		}
		
		// The thumbnail is set only when both the texture component and the car's metadata are
		// found.
		UIScalingTextureRef rewardIcon = EB.Util.FindComponentUnder<UIScalingTextureRef>(gameObject, "CarThumbnail");
		CarDB.CarMetaData carMetaData = CarDB.GetCarMetaData(_initInfo.carName);
		if(null != carMetaData && null != rewardIcon) 
		{
			rewardIcon.baseTexturePath = carMetaData.thumbnailBasePath;
		}	
	}

}
