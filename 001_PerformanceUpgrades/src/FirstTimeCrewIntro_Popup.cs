/*
 * Lists the alliance config's first-join rewards in a scroll view, one PackageDetail per reward.
 * Clicking the close button or the fader object plays the back sound and closes the window.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A popup listing the rewards for joining a crew for the first time
/// </summary>
public class FirstTimeCrewIntro_Popup : Window
{
	DynamicScrollView _dynamicScrollView;

	List<PackageDetail.ItemData> _items = new List<PackageDetail.ItemData>();
    protected override void SetupWindow()
    {
		_dynamicScrollView = EB.Util.FindComponent<DynamicScrollView>(gameObject, "DynamicScrollView");
		// If any link from the hub down to the config is null, the list stays empty and the scroll
		// view is never initialized.
		if(EB.Sparx.Hub.Instance != null 
		   && EB.Sparx.Hub.Instance.AlliancesManager != null
		   && EB.Sparx.Hub.Instance.AlliancesManager.DB != null
		   && EB.Sparx.Hub.Instance.AlliancesManager.DB.config != null)
		{
			foreach(EB.Sparx.RedeemerItem item in EB.Sparx.Hub.Instance.AlliancesManager.DB.config.firstJoinRewards)
			{
				PackageDetail.ItemData itemData = new PackageDetail.ItemData(item);
				_items.Add(itemData);
			}
		}

		if(_items != null && _items.Count > 0)
		{
			_dynamicScrollView.itemData = _items;
			_dynamicScrollView.assignItemData = EB.SafeAction.Wrap<GameObjectItemPool.Item>(this, HandleScrollViewDataAssignment);
			_dynamicScrollView.Initialize(null);
		}

		GameObject closeButton = EB.Util.GetObjectExactMatch(this.gameObject, "CloseButton");
		if (closeButton != null)
		{
			BasicInputHandler inputHandler = EB.Util.FindComponent<BasicInputHandler>(closeButton);
			if (inputHandler != null)
			{
				inputHandler.EventListener.onClick += EB.SafeAction.Wrap<GameObject>(this, (GameObject obj) => {
					UIAudioManager.Instance.PlayAudio("ff7_ui_button_back");
					CloseWindow();
				});
			}
		}

		// The fader object, when present, closes the popup the same way as the close button.
		GameObject fader = EB.Util.GetObjectExactMatch(this.gameObject, "fader");
		if (fader != null) {
			UIEventListener.Get(fader).onClick += EB.SafeAction.Wrap<GameObject>(this, (GameObject obj) => {
				UIAudioManager.Instance.PlayAudio("ff7_ui_button_back");
				CloseWindow();
			});
		}
		
		base.SetupWindow();
    }

	/// <summary>
	/// The scroll view calls this for each pooled row it binds. It casts the row's data back to the
	/// ItemData built in SetupWindow and fills that row's PackageDetail.
	/// </summary>
	void HandleScrollViewDataAssignment(GameObjectItemPool.Item item)
	{
		PackageDetail pack = EB.Util.FindComponent<PackageDetail>(item.gameObject);
		PackageDetail.ItemData data = item.data as PackageDetail.ItemData;
		pack.SetData(data, true, true);
	}
	
}
