/*
 * Reads one entry of the "levelups" list into its category, new level and reward redeemers;
 * LevelRewardsManager queues these nodes and GetNextLevelUp hands them out by category.
 */
using System.Collections;
using System.Collections.Generic;

namespace EB.Sparx
{
    /// <summary>A level the player reached in a category, and the rewards it gave.</summary>
    public class LevelUpNode
    {
        public readonly string Category;
        public readonly int NewLevel;
        public readonly List<RedeemerItem> Rewards = new List<RedeemerItem>();

        public LevelUpNode(Hashtable data)
        {
            Category = Dot.String("category", data, string.Empty);
            NewLevel = Dot.Integer("level", data, 0);
            // A missing "rewards" key yields an empty list, so Rewards is never null.
            foreach (object reward in Dot.Array("rewards", data, new ArrayList()))
            {
                Rewards.Add(new RedeemerItem(reward as Hashtable));
            }
        }
    }
}
