namespace EB.Sparx
{
    /// <summary>A sign-in service the player can log in with.</summary>
    public abstract class Authenticator
    {
        public abstract string Name { get; }

        public abstract bool IsLoggedIn { get; }
    }
}
