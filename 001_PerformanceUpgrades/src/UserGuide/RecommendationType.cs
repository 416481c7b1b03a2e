namespace UserGuide
{
    /// <summary>
    /// The kind of recommendation a toast shows, set on its UserGuideDisplayWidget: prize boxes
    /// (GachaRecommendationData), currency offers and sales (CurrencyStoreRecommendationData), the
    /// next race (FastRecommendationData by race category) or a mission (FastRecommendationData by
    /// mission type).
    /// </summary>
    public enum RecommendationType
    {
        GACHA,
        CURRENCY_STORE,
        RACE,
        MISSION
    }
}
