/// <summary>
/// Debug menu switches for the on-screen car info of the player's and the opponent's car (off in a
/// shipped game).
/// </summary>
public static class DebugPlayerInfo
{
    public static bool ShowPlayerInfo = false;
    public static bool ShowOpponentInfo = false;
}
