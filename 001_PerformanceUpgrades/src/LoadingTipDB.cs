/// <summary>
/// The tips loading screens show: the string table's ID_UI_LOADING_TIP_1, _2 … (numbered without
/// gaps).
/// </summary>
public static class LoadingTipDB
{
    private const string TIP_ID_PREFIX = "ID_UI_LOADING_TIP_";

    /// <summary>One of the tips in the current language, or empty when the table has none.</summary>
    public static string GetRandomLocalizedTip()
    {
        int count = 0;
        while (EB.Localizer.HasString(TIP_ID_PREFIX + (count + 1)))
        {
            count++;
        }
        return count > 0 ? EB.Localizer.GetString(TIP_ID_PREFIX + UnityEngine.Random.Range(1, count + 1)) : string.Empty;
    }
}
