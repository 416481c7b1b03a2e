using System.Collections;
using System.Collections.Generic;

namespace EB.Sparx
{
    /// <summary>
    /// The in-game-currency store (hc, sc, up and inventory items as prices). The catalogue and the
    /// receipts of one-time items come with the login data ("gameStore": {items, receipts}); buying,
    /// using and selling are server calls whose replies hold the redeemers granted, while the new
    /// resource amounts, inventory counts and cars reach their managers as the server's pushes.
    /// Callbacks get (error or null, redeemers granted).
    /// </summary>
    public class GameStoreManager : SubSystem
    {
        readonly List<GameStoreItem> _items = new List<GameStoreItem>();

        public Dictionary<string, GameStoreReceipt> GameStoreReceipts { get; private set; }

        public override void Connect()
        {
            Hashtable store = Dot.Object("gameStore", Hub.LoginManager.LoginData, Dot.EmptyObject);
            _items.Clear();
            _items.AddRange(Dot.List<GameStoreItem>("items", store, new List<GameStoreItem>()));
            GameStoreReceipts = new Dictionary<string, GameStoreReceipt>();
            AddReceipts(Dot.Object("receipts", store, null));
            State = SubSystemState.Connected;
        }

        public override void Disconnect(bool isLogout)
        {
            State = SubSystemState.Disconnected;
        }

        public override void Async(string message, object payload)
        {
        }

        public GameStoreItem GetItem(string name)
        {
            return _items.Find(item => item.Name == name);
        }

        /// <summary>A new list each call; callers may change it.</summary>
        public List<GameStoreItem> GetItemsForCategory(string category)
        {
            return _items.FindAll(item => item.Category == category);
        }

        public List<GameStoreItem> GetAllItems()
        {
            return new List<GameStoreItem>(_items);
        }

        /// <summary>
        /// With sync the inventory is read again from the server before the callback; unless silent,
        /// a refused purchase is also logged.
        /// </summary>
        public void BuyItem(GameStoreBuyOrder order, EB.Action<string, List<RedeemerItem>> callback, bool sync = false, bool silent = false)
        {
            Buy(new[] { order }, sync, silent, callback);
        }

        /// <summary>All orders or none.</summary>
        public void BuyItems(GameStoreBuyOrder[] orders, EB.Action<string, List<RedeemerItem>> callback, bool sync = false)
        {
            Buy(orders, sync, false, callback);
        }

        /// <summary>Buys one and uses it at once: the item's redeemers apply to the order's context (e.g. {timerId}); sync as in BuyItem.</summary>
        public void BuyAndUseItem(GameStoreBuyOrder order, EB.Action<string, List<RedeemerItem>> callback, bool sync = false)
        {
            Buy(new[] { order }, sync, false, callback);
        }

        /// <summary>Uses one of the item from the inventory; data goes to the server as the context (e.g. {carId}).</summary>
        public void UseItem(GameStoreItem item, Hashtable data, EB.Action<string, List<RedeemerItem>> callback)
        {
            UseItems(new[] { item }, data, callback);
        }

        public void UseItems(GameStoreItem[] items, Hashtable context, EB.Action<string, List<RedeemerItem>> callback)
        {
            ArrayList names = new ArrayList();
            foreach (GameStoreItem item in items)
            {
                names.Add(item.Name);
            }
            Request request = Hub.ApiEndPoint.Post("/store/use");
            request.AddData("items", names);
            request.AddData("context", context);
            Send(request, false, null, callback);
        }

        public void SellItems(GameStoreSellOrder[] orders, EB.Action<string, List<RedeemerItem>> callback)
        {
            ArrayList list = new ArrayList();
            foreach (GameStoreSellOrder order in orders)
            {
                list.Add(new Hashtable { { "item", order.Pricing.ItemName }, { "pricing", order.Pricing.PricingID }, { "quantity", order.Quantity } });
            }
            Request request = Hub.ApiEndPoint.Post("/store/sell");
            request.AddData("orders", list);
            Send(request, false, null, callback);
        }

        void Buy(GameStoreBuyOrder[] orders, bool sync, bool silent, EB.Action<string, List<RedeemerItem>> callback)
        {
            ArrayList list = new ArrayList();
            foreach (GameStoreBuyOrder order in orders)
            {
                list.Add(new Hashtable { { "item", order.Pricing.ItemName }, { "pricing", order.Pricing.PricingID }, { "quantity", order.Quantity }, { "context", order.Context } });
            }
            Request request = Hub.ApiEndPoint.Post("/store/buy");
            request.AddData("orders", list);
            Send(request, sync, silent ? null : "Store purchase", callback);
        }

        /// <summary>A refusal is logged as a warning when what is given.</summary>
        void Send(Request request, bool sync, string what, EB.Action<string, List<RedeemerItem>> callback)
        {
            request.AddData("nonce", Nonce.Generate());
            Hub.ApiEndPoint.Service(request, response =>
            {
                if (!response.sucessful)
                {
                    if (what != null)
                    {
                        EB.Debug.LogWarning("{0} refused: {1}", what, response.error);
                    }
                    callback(response.error.ToString(), new List<RedeemerItem>());
                    return;
                }
                AddReceipts(Dot.Object("receipts", response.hashtable, null));
                List<RedeemerItem> redeemers = Dot.List<RedeemerItem>("redeemers", response.hashtable, new List<RedeemerItem>());
                if (sync)
                {
                    Hub.GetManager<InventoryManager>().Sync(() => callback(null, redeemers));
                }
                else
                {
                    callback(null, redeemers);
                }
            });
        }

        void AddReceipts(Hashtable receipts)
        {
            if (receipts == null)
            {
                return;
            }
            foreach (DictionaryEntry entry in receipts)
            {
                GameStoreReceipts[(string)entry.Key] = new GameStoreReceipt(entry.Value as Hashtable);
            }
        }
    }
}
