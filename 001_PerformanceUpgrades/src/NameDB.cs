/// <summary>
/// The names an opponent marked "random" is given: the string table's ID_OPPONENT_NAME_1, _2 …
/// (numbered without gaps).
/// </summary>
public static class NameDB
{
    /// <summary>One of the names' string ids, or the plain opponent label when the table has none.</summary>
    public static string GetRandomNameStringID()
    {
        return FastUtils.GetRandomNumberedStringID("ID_OPPONENT_NAME_") ?? "ID_UI_HUD_OPPONENT";
    }
}
