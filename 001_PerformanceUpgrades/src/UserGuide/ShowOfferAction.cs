namespace UserGuide
{
    /// <summary>Opens the offer popup on the offer the toast is showing.</summary>
    public class ShowOfferAction : RecommendationAction
    {
        public EB.Sparx.Offer displayOffer;

        public override void Invoke()
        {
            WindowManager.WindowInitInfo initInfo = new WindowManager.WindowInitInfo();
            initInfo.data = displayOffer;
            WindowManager.Instance.Open(FastWindowLayer.Popup, "StickerPrize_Popup", initInfo);
        }
    }
}
