namespace EB.Sparx
{
    /// <summary>A platform's games service (sign-in, leaderboards, achievements).</summary>
    public abstract class PlatformManagerAbstract : SubSystem
    {
        public abstract bool IsLoggedIn { get; }

        public abstract void ShowLeaderboardUI();

        public abstract void ShowAchievementsUI();
    }
}
