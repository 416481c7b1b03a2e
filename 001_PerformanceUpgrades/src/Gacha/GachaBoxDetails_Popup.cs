/*
 * Shows the prizes a gacha box can give in a sortable scroll view. Open passes the box in as
 * window init data. Awake binds the scroll view's row callback, and SetupWindow builds the row
 * list from the box and wires the close objects and sort headers. WindowReady is deferred by a
 * coroutine until HandleDataAssignment has bound a row, or the list is empty. On slow devices the
 * background and screen layers and the scrim are hidden once the popup is shown, and restored when
 * it starts closing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EB.Sparx;
using System;

namespace Gacha
{
	public class GachaBoxDetails_Popup : Window
	{
		private DynamicScrollView dynamicScrollView;
		private UIPanel scrollViewPanel;

		/// <summary>
		/// Maps each pooled row object to its GachaInfoScrollItem, so FindComponent runs once per
		/// object rather than on every rebind.
		/// </summary>
		private Dictionary<GameObject,GachaInfoScrollItem> itemCache;

		/// <summary>
		/// The same list handed to the scroll view; SortOnHeader sorts it in place.
		/// </summary>
		private List<GachaInfoScrollItem.ItemData> allItemsData;

		/// <summary>
		/// Set by the first row binding and polled by WaitForInitialization.
		/// </summary>
		private bool dataReady = false;

		private GachaInfoHeaderInputHandler previousSortHeader;

		private GachaBox gachaBox;

		/// <summary>
		/// Opens on the popup layer with the box as init data, which SetupWindow reads back.
		/// </summary>
		public static void Open(GachaBox box)
		{
			// launch the gacha window
			WindowManager.WindowInitInfo initInfo = new WindowManager.WindowInitInfo();
			initInfo.data = box;
			WindowManager.Instance.Open(FastWindowLayer.Popup, "GachaBoxDetails_Popup", initInfo, null, false);

		}

		void Awake()
		{
			// pull out a few components
			GameObject scrollViewGameObj = EB.Util.GetObjectExactMatch(gameObject,"DynamicScrollView");
			dynamicScrollView = EB.Util.FindComponent<DynamicScrollView>(scrollViewGameObj);
			// Bound in Awake so the callback is in place before SetupWindow initializes the scroll
			// view.
			dynamicScrollView.assignItemData = EB.SafeAction.Wrap<GameObjectItemPool.Item>(this,HandleDataAssignment);
			scrollViewPanel = EB.Util.FindComponent<UIPanel>(scrollViewGameObj);
		}

		protected override void SetupWindow()
		{
			base.SetupWindow();

			// GetGachaData reads from this box, so the init data must hold a GachaBox.
			gachaBox = windowInfo.initData.data as GachaBox;

			// Items should be precomputed
			itemCache = new Dictionary<GameObject,GachaInfoScrollItem>();
			allItemsData = GetGachaData();

			dynamicScrollView.itemData = allItemsData;
			dynamicScrollView.Initialize(null);


			// because it's a hack, we are dynamically turning this on
			GameObject closeButton = EB.Util.GetObjectExactMatch(this.gameObject, "CloseButton");
			if (closeButton)
			{
				closeButton.SetActive(true);
				GameObject button = EB.Util.FindComponent<BoxCollider>(closeButton).gameObject;
				UIEventListener.Get(button).onClick += (EB.Action<GameObject>)delegate (GameObject go)
				{
					CloseWindow();
				};
			}

			GameObject input = EB.Util.GetObjectExactMatch(this.gameObject, "InputHandler");
			if (input)
			{
				input.SetActive(true);
				GameObject button = EB.Util.FindComponent<BoxCollider>(input).gameObject;
				UIEventListener.Get(button).onClick += (EB.Action<GameObject>)delegate (GameObject go)
				{
					CloseWindow();
				};
			}

			// Set up the sort header events
			GameObject infoTitle = EB.Util.GetObjectExactMatch(this.gameObject, "GachaInfoTitle");
			// Each header reports clicks through sortOnHeader, passing itself and its sort
			// direction.
			GachaInfoHeaderInputHandler[] headers = EB.Util.FindAllComponents<GachaInfoHeaderInputHandler>(infoTitle);
			foreach(GachaInfoHeaderInputHandler hInput in headers)
			{
				hInput.sortOnHeader = SortOnHeader;
			}
		}

		/// <summary>
		/// The base WindowReady is held back until the scroll view has bound at least one item, if there are any.
		/// </summary>
		protected override void WindowReady()
		{
			EB.Coroutines.Run(WaitForInitialization());
		}

		protected override void OnIntroTransitionComplete()
		{
			if (PerformanceManager.Instance.SlowDevice)
			{
				WindowManager.Instance.SetLayerEnabled(FastWindowLayer.Background, false, windowInfo.name);
				WindowManager.Instance.SetLayerEnabled(FastWindowLayer.Screen, false, windowInfo.name);
				UIWidget scrimWidget = EB.Util.FindComponent<UIWidget>(gameObject, "Scrim");
				if (scrimWidget != null)
				{
					scrimWidget.isRendering = false;
				}
			}				
		}

		protected override void OnOutroTransitionBegin()
		{
			if (PerformanceManager.Instance.SlowDevice)
			{
				UIWidget scrimWidget = EB.Util.FindComponent<UIWidget>(gameObject, "Scrim");
				if (scrimWidget != null)
				{
					scrimWidget.isRendering = true;
				}

				WindowManager.Instance.SetLayerEnabled(FastWindowLayer.Background, true, windowInfo.name);
				WindowManager.Instance.SetLayerEnabled(FastWindowLayer.Screen, true, windowInfo.name);
			}
		}

		private void SortOnHeader(GachaInfoHeaderInputHandler header, GachaInfoHeaderInputHandler.SortDirection direction)
		{
			// If we sorted on another header previously reset it
			if (previousSortHeader != null && previousSortHeader != header)
			{
				previousSortHeader.SetSelected(false);
			}
			// Rows are compared on the clicked header's column and direction. RecreateScrollView
			// then rebinds the rows from the reordered list.
			allItemsData.Sort((GachaInfoScrollItem.ItemData x, GachaInfoScrollItem.ItemData y) => {
				return x.CompareTo(y, header.headerType, direction);});
			dynamicScrollView.RecreateScrollView(false);
			previousSortHeader = header;
		}

		IEnumerator WaitForInitialization()
		{
			// If the box yields no items, HandleDataAssignment never runs, so the loop does not
			// wait.
			while (dataReady == false && allItemsData.Count > 0)
			{
				yield return null;
			}

			// Waits one more frame after the first binding before the base class is told the
			// window is ready.
			yield return null;
			base.WindowReady();
		}

		List<GachaInfoScrollItem.ItemData> GetGachaData()
		{ 
			List<GachaInfoScrollItem.ItemData> itemsData = new List<GachaInfoScrollItem.ItemData>();
			List<RedeemerItem> possiblePrizes = gachaBox.PossiblePrizes;

			// Possible prizes are kept only when their type is car or vucar. Featured prizes below
			// skip that filter and are added whenever List.Contains does not find them among the
			// possible prizes.
			foreach (RedeemerItem item in possiblePrizes)
			{
				if (item.Type == "car" || item.Type == "vucar")
				{
					GachaInfoScrollItem.ItemData itemData = new GachaInfoScrollItem.ItemData(item.Data);
					itemsData.Add(itemData);
				}
			}
			
			List<RedeemerItem> featuredPrizes = gachaBox.BoxFeaturedPrizes;
			foreach (RedeemerItem item in featuredPrizes)
			{
				if (!possiblePrizes.Contains(item))
				{
					GachaInfoScrollItem.ItemData itemData = new GachaInfoScrollItem.ItemData(item.Data);
					itemsData.Add(itemData);
				}
			}
			return itemsData;
		}

		void HandleDataAssignment(GameObjectItemPool.Item item)
		{
			GachaInfoScrollItem gachaItem;
			if (itemCache.ContainsKey(item.gameObject))
			{
				gachaItem = itemCache[item.gameObject];
			}
			else
			{
				gachaItem = EB.Util.FindComponent<GachaInfoScrollItem>(item.gameObject);
				itemCache[item.gameObject] = gachaItem;
			}
			GachaInfoScrollItem.ItemData data = item.data as GachaInfoScrollItem.ItemData;
			gachaItem.SetData(data);
			scrollViewPanel.singleFrameUpdate = true;
			dataReady = true;
		}
	}
}
