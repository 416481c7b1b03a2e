/*
 * Builds one LevelRewardsType per entry of the server's "types" list, in list order;
 * LevelRewardsManager looks levels up in Types by name.
 */
using System.Collections;
using System.Collections.Generic;

namespace EB.Sparx
{
    /// <summary>The player's levels, one type per levelled resource.</summary>
    public class LevelRewardsStatus
    {
        public List<LevelRewardsType> Types { get; private set; }

        public LevelRewardsStatus(ArrayList types)
        {
            // An empty list leaves Types empty, so GetLevel then reports 0 for every name.
            Types = new List<LevelRewardsType>();
            foreach (object type in types)
            {
                Types.Add(new LevelRewardsType(type as Hashtable));
            }
        }
    }
}
