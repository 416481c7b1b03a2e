/// <summary>
/// Debug menu switch for the on-screen race info (off in a shipped game).
/// </summary>
public static class DebugRaceInfo
{
    public static bool Show = false;
}
