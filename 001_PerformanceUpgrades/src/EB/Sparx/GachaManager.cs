using System.Collections;
using System.Collections.Generic;

namespace EB.Sparx
{
    /// <summary>
    /// The gacha: its sets of boxes come with the login data ("gacha": {sets: {name: [boxes]}}); the
    /// tokens are inventory items, so their counts are the InventoryManager's, and TokensChanged
    /// passes on the inventory changes that concern tokens. A pick spends tokens on the server and
    /// gets the prizes drawn; a free box gives one token a period.
    /// </summary>
    public class GachaManager : SubSystem
    {
        readonly Dictionary<string, GachaSet> _sets = new Dictionary<string, GachaSet>();

        /// <summary>Gets {token: new count} of the tokens that changed.</summary>
        public event EB.Action<Dictionary<string, int>> TokensChanged;

        InventoryManager Inventory
        {
            get { return Hub.GetManager<InventoryManager>(); }
        }

        public override void Connect()
        {
            _sets.Clear();
            foreach (DictionaryEntry set in Dot.Object("gacha.sets", Hub.LoginManager.LoginData, Dot.EmptyObject))
            {
                _sets[(string)set.Key] = new GachaSet((string)set.Key, set.Value as ArrayList ?? Dot.EmptyArray);
            }
            Inventory.ItemsChanged -= OnItemsChanged;
            Inventory.ItemsChanged += OnItemsChanged;
            State = SubSystemState.Connected;
        }

        public override void Disconnect(bool isLogout)
        {
            Inventory.ItemsChanged -= OnItemsChanged;
            State = SubSystemState.Disconnected;
        }

        public override void Async(string message, object payload)
        {
        }

        public GachaSet GetGachaSet(string name)
        {
            GachaSet set;
            return name != null && _sets.TryGetValue(name, out set) ? set : null;
        }

        public GachaBox GetBoxForToken(string token)
        {
            foreach (GachaSet set in _sets.Values)
            {
                GachaBox box = set.Boxes.Find(b => b.Token == token);
                if (box != null)
                {
                    return box;
                }
            }
            return null;
        }

        public int GetTokenCount(string token)
        {
            return Inventory.GetCount(token);
        }

        /// <summary>Opens the box count times, paying with currency ("token": the box's tokens).</summary>
        public void PickFromBox(GachaBox box, string currency, int count, EB.Action<string, GachaPickResult> callback)
        {
            Request request = Hub.ApiEndPoint.Post("/gacha/pick");
            request.AddData("box", box.Name);
            request.AddData("currency", currency);
            request.AddData("count", count);
            request.AddData("nonce", Nonce.Generate());
            Hub.ApiEndPoint.Service(request, response =>
            {
                if (!response.sucessful)
                {
                    callback(response.error.ToString(), null);
                    return;
                }
                callback(null, new GachaPickResult(Dot.List<RedeemerItem>("items", response.hashtable, new List<RedeemerItem>())));
            });
        }

        /// <summary>The callback gets (error, the box's token count, when the next free one may be claimed).</summary>
        public void ClaimFreeBox(GachaBox box, EB.Action<string, GachaTokenCount, int> callback)
        {
            Request request = Hub.ApiEndPoint.Post("/gacha/claimFree");
            request.AddData("box", box.Name);
            request.AddData("nonce", Nonce.Generate());
            Hub.ApiEndPoint.Service(request, response =>
            {
                if (!response.sucessful)
                {
                    callback(response.error.ToString(), null, box.FreeTime);
                    return;
                }
                box.FreeTime = Dot.Integer("freeAt", response.hashtable, box.FreeTime);
                callback(null, new GachaTokenCount(box.Token, GetTokenCount(box.Token)), box.FreeTime);
            });
        }

        void OnItemsChanged(Hashtable items)
        {
            Dictionary<string, int> tokens = new Dictionary<string, int>();
            foreach (DictionaryEntry item in items)
            {
                if (GetBoxForToken((string)item.Key) != null)
                {
                    tokens[(string)item.Key] = (int)item.Value;
                }
            }
            if (tokens.Count > 0 && TokensChanged != null)
            {
                TokensChanged(tokens);
            }
        }
    }
}
