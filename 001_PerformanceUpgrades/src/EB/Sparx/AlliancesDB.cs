using System.Collections;
using System.Collections.Generic;

namespace EB.Sparx
{
    /// <summary>
    /// What the client knows about crews: the config, the local player's crew, the last
    /// recommended and searched crews, and every crew seen so far by id (one object per crew,
    /// updated in place).
    /// </summary>
    public class AlliancesDB
    {
        readonly Dictionary<Id, Alliance> _alliances = new Dictionary<Id, Alliance>();

        public AlliancesConfig config { get; internal set; }
        public Alliance currentAlliance { get; internal set; }
        public List<Alliance> recommendedResults { get; internal set; }
        public List<Alliance> searchResults { get; internal set; }

        public AlliancesDB()
        {
            recommendedResults = new List<Alliance>();
            searchResults = new List<Alliance>();
        }

        public Alliance GetAlliance(Id aid)
        {
            Alliance alliance;
            return aid != null && _alliances.TryGetValue(aid, out alliance) ? alliance : null;
        }

        public AllianceRank GetRank(string name)
        {
            return config != null ? config.ranks.Find(rank => rank.name == name) : null;
        }

        /// <summary>The rank just above this one (the lowest of the higher values); null at the top.</summary>
        public AllianceRank GetNextRank(AllianceRank rank)
        {
            AllianceRank next = null;
            if (rank != null && config != null)
            {
                foreach (AllianceRank other in config.ranks)
                {
                    if (other.value > rank.value && (next == null || other.value < next.value))
                    {
                        next = other;
                    }
                }
            }
            return next;
        }

        /// <summary>The rank just below this one; null at the bottom.</summary>
        public AllianceRank GetPreviousRank(AllianceRank rank)
        {
            AllianceRank previous = null;
            if (rank != null && config != null)
            {
                foreach (AllianceRank other in config.ranks)
                {
                    if (other.value < rank.value && (previous == null || other.value > previous.value))
                    {
                        previous = other;
                    }
                }
            }
            return previous;
        }

        /// <summary>The crew the server sent, as the one object kept for its id; null for none.</summary>
        internal Alliance Store(Hashtable data)
        {
            if (data == null)
            {
                return null;
            }
            Id aid = new Id(Dot.Find("aid", data));
            Alliance alliance = GetAlliance(aid);
            if (alliance == null)
            {
                alliance = new Alliance(this, data);
                _alliances[aid] = alliance;
            }
            else
            {
                alliance.Update(data);
            }
            return alliance;
        }

        internal List<Alliance> StoreAll(ArrayList list)
        {
            List<Alliance> result = new List<Alliance>();
            foreach (object data in list ?? new ArrayList())
            {
                result.Add(Store(data as Hashtable));
            }
            return result;
        }
    }
}
