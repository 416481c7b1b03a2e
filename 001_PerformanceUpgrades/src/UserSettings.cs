/// <summary>
/// The player's settings saved with the profile under "settings" as JSON text.
/// </summary>
public class UserSettings
{
    /// <summary>
    /// AI skill levels, easiest first.
    /// </summary>
    public enum DIFFICULTY
    {
        NOVICE,
        EASY,
        MEDIUM,
        HARD,
        EXPERT
    }

    /// <summary>
    /// The settings as JSON text. No setting is stored yet, so this is an empty object.
    /// </summary>
    public string ToJson()
    {
        return "{}";
    }

    /// <summary>
    /// Settings read from parsed JSON (null when nothing was saved). No setting is stored yet, so
    /// every input gives a fresh UserSettings.
    /// </summary>
    public static UserSettings FromJson(object json)
    {
        return new UserSettings();
    }
}
