namespace EB.Sparx
{
    /// <summary>
    /// The Android games service. It is not available on this machine: the player is never signed
    /// in to it, has no email from it, and its screens don't open.
    /// </summary>
    public class GooglePlayGamesManager : PlatformManagerAbstract
    {
        public override bool IsLoggedIn { get { return false; } }

        public override void Connect()
        {
            State = SubSystemState.Connected;
        }

        public override void Disconnect(bool isLogout)
        {
            State = SubSystemState.Disconnected;
        }

        public override void Async(string message, object payload)
        {
        }

        /// <summary>The signed-in account's email; null while not signed in.</summary>
        public string GetEmail()
        {
            return null;
        }

        public override void ShowLeaderboardUI()
        {
            EB.Debug.LogWarning("Google Play Games: not available");
        }

        public override void ShowAchievementsUI()
        {
            EB.Debug.LogWarning("Google Play Games: not available");
        }
    }
}
