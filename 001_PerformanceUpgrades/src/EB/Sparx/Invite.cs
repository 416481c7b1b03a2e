using System.Collections;
using System.Collections.Generic;

namespace EB.Sparx
{
    /// <summary>
    /// An invite or request between players: {id, category ("friend_join", "alliance_join",
    /// "help"), type ("invite" or "request"), sender, senderName, organization (the crew it is
    /// about), data, expiry (posix seconds, 0 for never), remainingTargets, acceptedTargets,
    /// rejectedTargets}.
    /// </summary>
    public class Invite
    {
        public string id { get; private set; }
        public string category { get; private set; }
        public string type { get; private set; }
        public Id sender { get; private set; }
        public string senderName { get; private set; }
        public Id organization { get; private set; }
        public Hashtable data { get; private set; }
        public int expiry { get; private set; }
        public List<Id> remainingTargets { get; private set; }
        public List<Id> acceptedTargets { get; private set; }
        public List<Id> rejectedTargets { get; private set; }

        public Invite(Hashtable source)
        {
            id = Dot.String("id", source, string.Empty);
            category = Dot.String("category", source, string.Empty);
            type = Dot.String("type", source, string.Empty);
            sender = new Id(Dot.Find("sender", source));
            senderName = Dot.String("senderName", source, string.Empty);
            organization = new Id(Dot.Find("organization", source));
            data = Dot.Object("data", source, new Hashtable());
            expiry = Dot.Integer("expiry", source, 0);
            remainingTargets = Ids("remainingTargets", source);
            acceptedTargets = Ids("acceptedTargets", source);
            rejectedTargets = Ids("rejectedTargets", source);
        }

        public bool IsExpired()
        {
            return expiry > 0 && expiry <= Time.Now;
        }

        /// <summary>Seconds left before it expires; 0 once expired (or for one that never does).</summary>
        public int GetExpiryCountdown()
        {
            return expiry > 0 ? System.Math.Max(0, expiry - Time.Now) : 0;
        }

        static List<Id> Ids(string key, Hashtable source)
        {
            List<Id> ids = new List<Id>();
            foreach (object uid in Dot.Array(key, source, new ArrayList()))
            {
                ids.Add(new Id(uid));
            }
            return ids;
        }
    }
}
