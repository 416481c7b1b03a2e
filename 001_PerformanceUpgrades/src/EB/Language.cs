namespace EB
{
    /// <summary>
    /// The languages the game has a string table for (Resources/Localization/&lt;code&gt;.txt).
    /// Saved by number in the profile.
    /// </summary>
    public enum Language
    {
        English = 0,
    }
}
