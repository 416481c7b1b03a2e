namespace UserGuide
{
    /// <summary>Opens the currency store, where the packs on sale are bought.</summary>
    public class ShowCurrencyStoreAction : RecommendationAction
    {
        public override void Invoke()
        {
            WindowManager.Instance.Open(FastWindowLayer.Popup, "CurrencyStore_Screen");
        }
    }
}
