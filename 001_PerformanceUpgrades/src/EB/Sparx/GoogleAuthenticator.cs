namespace EB.Sparx
{
    /// <summary>Sign-in with a Google account: not available on this machine, so never logged in.</summary>
    public class GoogleAuthenticator : Authenticator
    {
        public const string AuthName = "google";

        public override string Name { get { return AuthName; } }

        public override bool IsLoggedIn { get { return false; } }
    }
}
