/// <summary>
/// The player's sound levels (options and pause menus) and the mute while the game is paused.
/// </summary>
public static class AudioControl
{
    private static bool _muted;

    public static float MusicLevel = 1f;

    /// <summary>
    /// Scales every car and scene sound (CarAudio sets emitter volumes through it).
    /// </summary>
    public static float SFXLevel = 1f;

    public static void Mute(bool mute)
    {
        _muted = mute;
    }
}
