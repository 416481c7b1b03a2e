using System.Collections;

namespace EB.Sparx
{
    /// <summary>A reward given on reaching a level of a levelled resource (category "xp", "rp").</summary>
    public class LevelMilestone
    {
        public readonly string category;
        public readonly int level;
        public readonly RedeemerItem redeemer;

        public LevelMilestone(Hashtable data)
        {
            category = Dot.String("category", data, string.Empty);
            level = Dot.Integer("level", data, 0);
            Hashtable item = Dot.Object("redeemer", data, null);
            redeemer = item != null ? new RedeemerItem(item) : null;
        }
    }
}
