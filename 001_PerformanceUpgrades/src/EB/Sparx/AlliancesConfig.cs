using System.Collections;
using System.Collections.Generic;

namespace EB.Sparx
{
    /// <summary>
    /// The server's rules for crews (login data "alliances.config"): what creating and joining
    /// cost, the rewards for a first join, the ranks, the ways a crew takes members (pubTypes),
    /// the name and tag lengths, the shortest name search and the most members a crew holds.
    /// </summary>
    public class AlliancesConfig
    {
        public List<RedeemerItem> createCost { get; private set; }
        public List<RedeemerItem> joinCost { get; private set; }
        public List<RedeemerItem> firstJoinRewards { get; private set; }
        public List<AllianceRank> ranks { get; private set; }
        public Dictionary<string, AlliancePubType> pubTypes { get; private set; }
        public int name_min_len { get; private set; }
        public int name_max_len { get; private set; }
        public int tag_min_len { get; private set; }
        public int tag_max_len { get; private set; }
        public int name_min_search_len { get; private set; }
        public int membership_max { get; private set; }

        public AlliancesConfig(Hashtable data)
        {
            createCost = Dot.List<RedeemerItem>("createCost", data, new List<RedeemerItem>());
            joinCost = Dot.List<RedeemerItem>("joinCost", data, new List<RedeemerItem>());
            firstJoinRewards = Dot.List<RedeemerItem>("firstJoinRewards", data, new List<RedeemerItem>());
            ranks = Dot.List<AllianceRank>("ranks", data, new List<AllianceRank>());
            pubTypes = new Dictionary<string, AlliancePubType>();
            foreach (DictionaryEntry entry in Dot.Object("pubTypes", data, new Hashtable()))
            {
                pubTypes[(string)entry.Key] = new AlliancePubType(entry.Value as Hashtable);
            }
            name_min_len = Dot.Integer("name_min_len", data, 0);
            name_max_len = Dot.Integer("name_max_len", data, 0);
            tag_min_len = Dot.Integer("tag_min_len", data, 0);
            tag_max_len = Dot.Integer("tag_max_len", data, 0);
            name_min_search_len = Dot.Integer("name_min_search_len", data, 0);
            membership_max = Dot.Integer("membership_max", data, 0);
        }
    }
}
