namespace EB.Sparx
{
    /// <summary>The account a player signed in with, beside the device's guest login.</summary>
    public class AuthData
    {
        public Authenticator Authenticator;
        public string Name;
        public string Email;
    }
}
