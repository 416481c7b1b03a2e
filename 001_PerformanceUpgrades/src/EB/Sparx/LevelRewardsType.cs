using System.Collections;

namespace EB.Sparx
{
    /// <summary>The player's level in one levelled resource ("xp", "rp"), and the amounts where that level starts and the next one does.</summary>
    public class LevelRewardsType
    {
        public readonly string Name;
        public readonly int Level;
        public readonly long PreviousResourceThreshold;
        public readonly long NextResourceThreshold;

        public LevelRewardsType(Hashtable data)
        {
            Name = Dot.String("name", data, string.Empty);
            Level = Dot.Integer("level", data, 0);
            PreviousResourceThreshold = System.Convert.ToInt64(Dot.Find("prev", data) ?? 0L);
            NextResourceThreshold = System.Convert.ToInt64(Dot.Find("next", data) ?? 0L);
        }
    }
}
