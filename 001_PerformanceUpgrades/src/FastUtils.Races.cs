public static partial class FastUtils
{
    /// <summary>The icon font's character for a race type (in the private use area, after UPGRADE).</summary>
    public static string RaceTypeIconFontChar(RaceDB.RACE_TYPE raceType)
    {
        return ((char)((int)FastSpecialCharacters.UPGRADE + 1 + (int)raceType)).ToString();
    }
}
