using System;
using System.Collections;
using System.Collections.Generic;

namespace EB.Sparx
{
    /// <summary>
    /// The player's resources and buffs: from the login data ("resources": {name: {amount, max}},
    /// "buffs": [..]), then kept current by the server's "update" pushes ({resources: same shape, max
    /// left out when it stays}), each of which raises OnResourceChange with the resources it touched.
    /// </summary>
    public class ResourcesManager : SubSystem
    {
        readonly Dictionary<string, ResourcesType> _resources = new Dictionary<string, ResourcesType>();
        List<Buff> _buffs = new List<Buff>();

        public event EB.Action<ResourcesStatus> OnResourceChange;

        public override void Connect()
        {
            _resources.Clear();
            Update(Dot.Object("resources", Hub.LoginManager.LoginData, Dot.EmptyObject));
            _buffs = Dot.List<Buff>("buffs", Hub.LoginManager.LoginData, new List<Buff>());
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
                ResourcesStatus status = new ResourcesStatus(Update(Dot.Object("resources", payload, Dot.EmptyObject)));
                if (OnResourceChange != null)
                {
                    OnResourceChange(status);
                }
            }
        }

        public long GetAmount(string name)
        {
            ResourcesType resource = GetResource(name);
            return resource != null ? resource.Amount : 0;
        }

        /// <summary>Null for a resource the player has never had.</summary>
        public ResourcesType GetResource(string name)
        {
            ResourcesType resource;
            return _resources.TryGetValue(name, out resource) ? resource : null;
        }

        public List<Buff> GetBuffs()
        {
            return _buffs;
        }

        List<ResourcesType> Update(Hashtable resources)
        {
            List<ResourcesType> changed = new List<ResourcesType>();
            foreach (DictionaryEntry entry in resources)
            {
                string name = (string)entry.Key;
                ResourcesType resource = GetResource(name);
                if (resource == null)
                {
                    resource = new ResourcesType(name);
                    _resources[name] = resource;
                }
                resource.Amount = Convert.ToInt64(Dot.Find("amount", entry.Value) ?? 0L);
                resource.Max = Convert.ToInt64(Dot.Find("max", entry.Value) ?? resource.Max);
                changed.Add(resource);
            }
            return changed;
        }
    }
}
