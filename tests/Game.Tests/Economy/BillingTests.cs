/*
 * Buys a real-money pack through a PackagePurchaseBar built by hand, with polling pushed out to
 * 1000 seconds. The constructor adds the bar's named children and the audio and blocker managers,
 * binds the bar to a shown, valid payout and waits for setup requests to finish. Buy clicks,
 * checks that one request is out under the server-transaction blocker, and waits for its answer.
 */
using System.Linq;
using EB.Sparx;
using SystemsTests;
using UnityEngine;
using Xunit;

namespace EconomyTests
{
    /// <summary>A real-money pack bought from the game's PackagePurchaseBar, where a test has the billing stand-in pay (unpaid: CurrencyStoreTests).</summary>
    [Collection("FrameLoop")]
    public class BillingTests : EconomyFixture
    {
        readonly GameObject _bar;
        readonly GameObject _buyButton;

        // No idle polling, so a call in flight is the purchase.
        public BillingTests() : base(1000f)
        {
            _bar = new GameObject("PackagePurchaseBar");
            new GameObject("UIAudio").AddComponent<UIAudioManager>();
            new GameObject("Blockers").AddComponent<BusyBlockerManager>();
            foreach (string label in new[] { "ProductCostLabel", "CostTextLabel", "SalesDescriptionLabel", "RegularPriceLabel", "TimerLabel" })
            {
                View.Child(_bar, label).AddComponent<UILabel>();
            }
            View.Child(_bar, "ClockContainer");
            View.Child(_bar, "BackgroundSprite").AddComponent<UISprite>();
            _buyButton = View.Child(_bar, "BuyButton");
            _buyButton.AddComponent<BoxCollider>();
            _bar.AddComponent<PackagePurchaseBar>().SetData(Hub.PaymentsManager.Payouts.First(p => p.show && p.valid));
            // With InFlight back at 0 here, Buy's check for exactly 1 counts the purchase request
            // alone.
            RunUntil(() => Hub.ApiEndPoint.InFlight == 0);
        }

        void Buy()
        {
            // Calls the click handler registered on the button directly, without a camera hit
            // test.
            UIEventListener.Get(_buyButton).onClick(_buyButton);
            Assert.True(BusyBlockerManager.Instance.CheckBlocker(FastBlockerFlag.ServerTransaction));
            Assert.Equal(1, Hub.ApiEndPoint.InFlight);
            RunUntil(() => Hub.ApiEndPoint.InFlight == 0);
        }

        [Fact]
        public void APackIsPaidOnlyWhenTheTestSaysSo()
        {
            Server.BillingPays = true;

            Buy();

            // The other fixture tests start at 50 hc, so 150 means the pack credited 100.
            Assert.Equal(150, Hub.ResourcesManager.GetAmount("hc"));
        }
    }
}
