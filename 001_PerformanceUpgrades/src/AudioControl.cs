/// <summary>
/// The player's sound levels (options and pause menus) and the mute while the game is paused.
/// </summary>
public static class AudioControl
{
    private static bool _muted;

    /// <summary>
    /// The music level kept in the options (EB.Options.Music).
    /// </summary>
    public static float MusicLevel
    {
        get { return EB.Options.Music; }
        set { EB.Options.Music = value; }
    }

    /// <summary>
    /// Scales every car and scene sound (CarAudio sets emitter volumes through it); kept in the
    /// options (EB.Options.SFX).
    /// </summary>
    public static float SFXLevel
    {
        get { return EB.Options.SFX; }
        set { EB.Options.SFX = value; }
    }

    public static void Mute(bool mute)
    {
        _muted = mute;
    }
}
