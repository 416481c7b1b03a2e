/*
 * In a full game session the test goes to the garage and reads the top bar's two currency labels,
 * then adds 100 hc through a debug route. It waits for the hard label to reach 150 without
 * refreshing the bar itself.
 */
using EB.Sparx;
using FeatureTests;
using SystemsTests;
using Xunit;

namespace EconomyTests
{
    [Collection("FrameLoop")]
    public class TopBarCurrencyTests
    {
        [Fact]
        public void TheTopBarsCurrenciesFollowTheServersAmounts()
        {
            using (Session game = Session.StartGame())
            {
                SocialTopBar.ToGarage();
                UnityEngine.GameObject bar = SocialTopBar.Window(FastWindowLayer.Overlay, "TopBar_Overlay").screenObject;
                Assert.Equal("5000", EB.Util.FindComponentUnder<UILabel>(bar, "CurrencyDisplaySoft").text);
                Assert.Equal("50", EB.Util.FindComponentUnder<UILabel>(bar, "CurrencyDisplayHard").text);

                // Hard currency added through the debug route that the debug menu's Add Hard Currency calls.
                Request request = game.Hub.ApiEndPoint.Post("/resources/unittest-add-resource");
                request.AddData("type", "hc");
                request.AddData("amount", 100);
                // The callback is null; the label reaching 150 is what the test waits on.
                game.Hub.ApiEndPoint.Service(request, null);
                Session.RunUntil(() => EB.Util.FindComponentUnder<UILabel>(bar, "CurrencyDisplayHard").text == "150");
            }
        }
    }
}
