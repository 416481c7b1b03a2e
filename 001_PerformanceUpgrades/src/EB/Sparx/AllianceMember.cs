/*
 * Builds a crew member from the server's hashtable, falling back to empty strings, zero and empty
 * collections for missing fields, and takes its entitlements from the rank of the same name in the
 * AlliancesDB config.
 */
using System.Collections;
using System.Collections.Generic;

namespace EB.Sparx
{
    /// <summary>
    /// A member of a crew: {uid, name, rank, lastLogin (posix time), stats}. Its entitlements are
    /// those of its rank in the crews config.
    /// </summary>
    public class AllianceMember
    {
        public Id uid { get; private set; }
        public string name { get; private set; }
        public string rank { get; private set; }
        public int lastLogin { get; private set; }
        public Dictionary<string, AllianceStat> stats { get; private set; }
        public List<string> entitlements { get; private set; }

        public AllianceMember(Hashtable data, AlliancesDB db)
        {
            uid = new Id(Dot.Find("uid", data));
            name = Dot.String("name", data, string.Empty);
            rank = Dot.String("rank", data, string.Empty);
            lastLogin = Dot.Integer("lastLogin", data, 0);
            stats = Alliance.ReadStats(data);
            AllianceRank memberRank = db.GetRank(rank);
            // GetRank returns null when the config is missing or has no such rank; the member then
            // gets an empty list, so HasEntitlement is false for everything.
            entitlements = memberRank != null ? memberRank.entitlements : new List<string>();
        }

        public bool HasEntitlement(string entitlement)
        {
            return entitlements.Contains(entitlement);
        }

        public bool IsLocal()
        {
            // False while no Hub instance exists, whatever the uid.
            return Hub.Instance != null && uid == Hub.Instance.LoginManager.LocalUserId;
        }
    }
}
