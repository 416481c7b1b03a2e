/// <summary>
/// The names an opponent marked "random" is given: the string table's ID_OPPONENT_NAME_1, _2 …
/// (numbered without gaps).
/// </summary>
public static class NameDB
{
    private const string NAME_ID_PREFIX = "ID_OPPONENT_NAME_";

    /// <summary>One of the names' string ids, or the plain opponent label when the table has none.</summary>
    public static string GetRandomNameStringID()
    {
        int count = 0;
        while (EB.Localizer.HasString(NAME_ID_PREFIX + (count + 1)))
        {
            count++;
        }
        return count > 0 ? NAME_ID_PREFIX + UnityEngine.Random.Range(1, count + 1) : "ID_UI_HUD_OPPONENT";
    }
}
