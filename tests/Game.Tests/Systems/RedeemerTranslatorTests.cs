/*
 * Checks how the redeemer manager turns a reward into an icon path and string-table keys, inside a
 * connected Session so Hub.Instance is set. Hard currency gets a store icon plus name and
 * description keys, while experience gets an empty texture name.
 */
using EB.Sparx;
using Xunit;

namespace SystemsTests
{
    /// <summary>
    /// Shares the FrameLoop collection, so xUnit never runs it alongside other tests that reset the
    /// static frame loop.
    /// </summary>
    [Collection("FrameLoop")]
    public class RedeemerTranslatorTests
    {
        [Fact]
        public void ACurrencyRewardShowsTheStoreIconAndTheCurrencysNameAndDescription()
        {
            using (new Session())
            {
                RedeemerManager redeemers = Hub.Instance.RedeemerManager;
                RedeemerItem gold = new RedeemerItem("res", "hc", 25);
                Assert.Equal("Bundles/UITextures/StoreIcons/store_icon_hc_gold", redeemers.GetTextureName(gold));
                Assert.Equal("ID_UI_CURRENCY_HARD", redeemers.GetLabel(gold));
                Assert.Equal("ID_UI_CURRENCY_DESCRIPTION_HARD", redeemers.GetDescription(gold));

                // The results screen's reward column titles.
                Assert.Equal("ID_UI_CURRENCY_XP", FastUtils.GetCurrencyLocStringForResource("xp"));
                // Experience has a name but no store icon.
                Assert.Equal(string.Empty, redeemers.GetTextureName(new RedeemerItem("res", "xp", 40)));
            }
        }
    }
}
