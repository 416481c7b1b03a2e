namespace UserGuide
{
    /// <summary>
    /// A race or mission the guide points the player to: its title and description, the race
    /// category, and for missions whether it is the player's own or the crew's.
    /// </summary>
    public class FastRecommendationData
    {
        public enum MissionType
        {
            SOLO,
            CREW
        }

        public string TitleString;
        public string DescString;
        public RaceDB.RACE_CATEGORY RaceCategory;
        public MissionType Mission;
    }
}
