/*
 * Holds at most one chosen visual upgrade per category for purchase and notifies listeners when
 * its contents change. Adding a different upgrade to a filled category replaces the old one.
 * Removal fires an item-removed event before the contents-changed event. Pricing turns each item's
 * name into soft currency, hard currency or a token entry, then sums them.
 */
using EB.Collections;
using EB.Sparx;
using System.Collections.Generic;
using System.Text;

namespace VisualUpgrades
{
	public class VisualUpgradeCart
	{
		public EB.Action OnContentsChanged;
		public EB.Action<CarDB.VisualUpgradeMetaData, ScreenVUCategory.SCREEN_CATEGORY> OnItemRemoved;

		/// <summary>
		/// One entry per category; entries are compared by Hash, not by reference.
		/// </summary>
		private Dictionary<CarDB.VISUAL_UPGRADE_CATEGORY, CarDB.VisualUpgradeMetaData> contents = new Dictionary<CarDB.VISUAL_UPGRADE_CATEGORY, CarDB.VisualUpgradeMetaData>();

		public void Add(CarDB.VisualUpgradeMetaData metadata)
		{
			if(metadata == null)
			{
				return;
			}
			CarDB.VISUAL_UPGRADE_CATEGORY category = metadata.VisualUpgradeCategory;

			Add(metadata, category);
		}

		public void Add(CarDB.VisualUpgradeMetaData metadata, CarDB.VISUAL_UPGRADE_CATEGORY category)
		{
			if(metadata == null)
			{
				return;
			}
			bool add = true;

			// Don't add if we already have this vu...
			CarDB.VisualUpgradeMetaData metaData;
			// An upgrade with the same hash already in the category is ignored, with no broadcast.
			// A different one replaces it and broadcasts once.
			if(contents.TryGetValue(category, out metaData))
			{
				if(metaData.Hash == metadata.Hash)
				{
					add = false;
				}
			}

			if(add)
			{
				contents[category] = metadata;
				BroadcastChange();
			}
		}

		public bool Contains(CarDB.VISUAL_UPGRADE_CATEGORY category, CarDB.VisualUpgradeMetaData metadata)
		{
			if(metadata == null)
			{
				return false;
			}
			bool contains = false;

			CarDB.VisualUpgradeMetaData meta;
			if(contents.TryGetValue(category, out meta))
			{
				if(meta.Hash == metadata.Hash)
				{
					contains = true;
				}
			}

			return contains;
		}

		public bool IsEmpty()
		{
			return contents.Count == 0;
		}

		public void Reset()
		{
			// Clearing raises only OnContentsChanged; OnItemRemoved is not called for the cleared
			// items.
			contents.Clear();
			BroadcastChange();
		}

		public static void GetPrice(string itemID, out int softCurrency, out int hardCurrency, out string tokenName)
		{
			softCurrency = 0;
			hardCurrency = 0;
			tokenName = string.Empty;

			// Checks run in order. Items unlocked for all cars (logged as an error) and items with
			// tokens report their ID as the token, at zero currency. Otherwise the store item's
			// cheapest soft-currency price is used, with hard currency as the fallback. An ID with
			// no tokens and no store item costs nothing.
			int tokenCount = FastUtils.GetVUTokenCount(itemID);
			bool isUnlockedForAllCars = FastUtils.GetVUIsUnlockedForAllCars(itemID);

			GameStoreItem item = EB.Sparx.Hub.Instance.GameStoreManager.GetItem(itemID);
			if(isUnlockedForAllCars)
			{
				EB.Debug.LogError("Unlocked VU items shouldn't get put in the cart!");

				tokenName = itemID;
			}
			else if(tokenCount > 0)
			{
				tokenName = itemID;
			}
			else if(item != null)
			{
				// Get the cheapest SC one					
				GameStorePricing pricing = FastUtils.GetCheapestGameStorePricing(item, "sc", out softCurrency);

				// No SC so look for HC
				if(pricing == null)
				{
					// Reset because the failed soft-currency lookup still assigned its out value.
					softCurrency = 0;
					pricing = FastUtils.GetCheapestGameStorePricing(item, "hc", out hardCurrency);
				}
			}
		}

		public void GetTotalPrice(out int softCurrency, out int hardCurrency, out List<string> tokens)
		{
			hardCurrency = 0;
			softCurrency = 0;
			tokens = new List<string>();

			List<string> ids = new List<string>();
			List<CarDB.VisualUpgradeMetaData> items = GetItems();
			for(int i = 0; i < items.Count; i++)
			{
				CarDB.VisualUpgradeMetaData item = items[i];
				ids.Add(item.visualUpgradeName);
			}

			foreach(string id in ids)
			{
				int sc, hc;
				string token;
				GetPrice(id, out sc, out hc, out token);

				// For example, one item at 500 soft, one at 20 hard and one paid by token give 500
				// soft, 20 hard and a one-entry token list.
				softCurrency += sc;
				hardCurrency += hc;
				if(!string.IsNullOrEmpty(token))
				{
					tokens.Add(token);
				}
			}
		}

		public void Remove(CarDB.VISUAL_UPGRADE_CATEGORY category, CarDB.VisualUpgradeMetaData metadata)
		{
			if(metadata == null)
			{
				return;
			}
			CarDB.VisualUpgradeMetaData existingMeta;
			if(contents.TryGetValue(category, out existingMeta))
			{
				// Removes only when the stored upgrade has the same hash; a different upgrade in
				// that category stays.
				if(existingMeta.Hash == metadata.Hash)
				{
					Remove(category);
				}
			}
		}
		public void Remove(CarDB.VISUAL_UPGRADE_CATEGORY category)
		{
			CarDB.VisualUpgradeMetaData meta;
			if(contents.TryGetValue(category, out meta))
			{
				contents.Remove(category);
			
				// The removal event carries the category converted to its screen category and
				// fires before OnContentsChanged.
				BroadcastRemoval(meta, ScreenVUCategory.ToScreenCategory(category));
				BroadcastChange();
			}
		}

		public List<Tuple<CarDB.VISUAL_UPGRADE_CATEGORY, CarDB.VisualUpgradeMetaData>> GetItemsInCategories()
		{
			List<Tuple<CarDB.VISUAL_UPGRADE_CATEGORY, CarDB.VisualUpgradeMetaData>> itemsAndCategories = new List<Tuple<CarDB.VISUAL_UPGRADE_CATEGORY, CarDB.VisualUpgradeMetaData>>();
			foreach(KeyValuePair<CarDB.VISUAL_UPGRADE_CATEGORY, CarDB.VisualUpgradeMetaData> keyValuePair in contents)
			{
				Tuple<CarDB.VISUAL_UPGRADE_CATEGORY, CarDB.VisualUpgradeMetaData> combo = new Tuple<CarDB.VISUAL_UPGRADE_CATEGORY, CarDB.VisualUpgradeMetaData>(keyValuePair.Key, keyValuePair.Value);
				itemsAndCategories.Add(combo);
			}

			return itemsAndCategories;
		}

		public int GetNumItems()
		{
			return contents.Count;
		}

		public List<CarDB.VisualUpgradeMetaData> GetItems()
		{
			List<CarDB.VisualUpgradeMetaData> items = new List<CarDB.VisualUpgradeMetaData>();
			foreach(KeyValuePair<CarDB.VISUAL_UPGRADE_CATEGORY, CarDB.VisualUpgradeMetaData> keyValuePair in contents)
			{
				items.Add(keyValuePair.Value);
			}

			return items;
		}

		public override string ToString()
		{
			StringBuilder str = new StringBuilder("[VisualUpgradeCart");

			foreach(KeyValuePair<CarDB.VISUAL_UPGRADE_CATEGORY, CarDB.VisualUpgradeMetaData> keyValuePair in contents)
			{
				str.Append(string.Format(" \"{0}\":\"{1}\"",
					keyValuePair.Key.ToString(),
					keyValuePair.Value.visualUpgradeName));
			}

			str.Append("]");

			return str.ToString();
		}

		private void BroadcastChange()
		{
			if(OnContentsChanged != null)
			{
				OnContentsChanged();
			}
		}

		private void BroadcastRemoval(CarDB.VisualUpgradeMetaData metadata, ScreenVUCategory.SCREEN_CATEGORY category)
		{
			if(OnItemRemoved != null)
			{
				OnItemRemoved(metadata, category);
			}
		}
	}
}
