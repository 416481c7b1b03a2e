/// <summary>
/// The tips loading screens show: the string table's ID_UI_LOADING_TIP_1, _2 … (numbered without
/// gaps).
/// </summary>
public static class LoadingTipDB
{
    /// <summary>One of the tips in the current language, or empty when the table has none.</summary>
    public static string GetRandomLocalizedTip()
    {
        string id = FastUtils.GetRandomNumberedStringID("ID_UI_LOADING_TIP_");
        return id != null ? EB.Localizer.GetString(id) : string.Empty;
    }
}
