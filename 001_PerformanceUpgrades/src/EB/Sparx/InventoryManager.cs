using System;
using System.Collections;
using System.Collections.Generic;

namespace EB.Sparx
{
    /// <summary>
    /// How many of each inventory item the player has: from the login data ("inventory": {name:
    /// count}), then from the server's "update" pushes ({items: {name: count}}), each raising
    /// ItemsChanged with the counts it changed. AddItem and UseItem change counts here and are sent
    /// to the server by the next Sync (POST /inventory/sync), which answers with all counts.
    /// </summary>
    public class InventoryManager : SubSystem
    {
        readonly Dictionary<string, int> _counts = new Dictionary<string, int>();
        readonly Dictionary<string, int> _pending = new Dictionary<string, int>();

        /// <summary>Gets {name: new count} of the items that changed.</summary>
        public event EB.Action<Hashtable> ItemsChanged;

        public override void Connect()
        {
            _counts.Clear();
            _pending.Clear();
            Set(Dot.Object("inventory", Hub.LoginManager.LoginData, Dot.EmptyObject));
            State = SubSystemState.Connected;
        }

        public override void Disconnect(bool isLogout)
        {
            State = SubSystemState.Disconnected;
        }

        public override void Async(string message, object payload)
        {
            if (message == "update")
            {
                Set(Dot.Object("items", payload, Dot.EmptyObject));
            }
        }

        public int GetCount(string name)
        {
            int count;
            return name != null && _counts.TryGetValue(name, out count) ? count : 0;
        }

        public void AddItem(string name, int quantity)
        {
            Change(name, quantity);
        }

        public void UseItem(string name, int quantity)
        {
            Change(name, -quantity);
        }

        public void Sync()
        {
            Sync(null);
        }

        /// <summary>Sends the changes made here and takes the server's counts; done runs after, either way.</summary>
        public void Sync(EB.Action done)
        {
            Hashtable changes = new Hashtable();
            foreach (KeyValuePair<string, int> change in _pending)
            {
                changes[change.Key] = change.Value;
            }
            _pending.Clear();
            Request request = Hub.ApiEndPoint.Post("/inventory/sync");
            request.AddData("changes", changes);
            Hub.ApiEndPoint.Service(request, response =>
            {
                if (response.sucessful)
                {
                    Set(Dot.Object("items", response.hashtable, Dot.EmptyObject));
                }
                else
                {
                    EB.Debug.LogError("Inventory sync failed: {0}", response.error);
                }
                if (done != null)
                {
                    done();
                }
            });
        }

        void Change(string name, int delta)
        {
            int pending;
            _pending.TryGetValue(name, out pending);
            _pending[name] = pending + delta;
            Set(new Hashtable { { name, Math.Max(0, GetCount(name) + delta) } });
        }

        void Set(Hashtable counts)
        {
            Hashtable changed = new Hashtable();
            foreach (DictionaryEntry entry in counts)
            {
                string name = (string)entry.Key;
                int count = Convert.ToInt32(entry.Value);
                if (count != GetCount(name))
                {
                    changed[name] = count;
                }
                _counts[name] = count;
            }
            if (changed.Count > 0 && ItemsChanged != null)
            {
                ItemsChanged(changed);
            }
        }
    }
}
