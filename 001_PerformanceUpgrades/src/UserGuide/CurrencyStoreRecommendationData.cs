namespace UserGuide
{
    /// <summary>A currency store recommendation: an offer, or a sale on the store's packages.</summary>
    public class CurrencyStoreRecommendationData
    {
        public enum CurrencyRecommendationType
        {
            OFFER,
            SALE
        }

        public CurrencyRecommendationType offerType;
    }
}
