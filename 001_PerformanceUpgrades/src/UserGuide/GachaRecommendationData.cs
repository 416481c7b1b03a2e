namespace UserGuide
{
    /// <summary>A gacha box set the guide points the player to, and which kind of set it is.</summary>
    public class GachaRecommendationData
    {
        public enum GachaType
        {
            DAILY,
            SPECIAL,
            STASH,
            STORY
        }

        public GachaType gachaType;
        public string GachaSetName;
    }
}
