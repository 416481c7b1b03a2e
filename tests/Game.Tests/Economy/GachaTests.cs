using System.Collections.Generic;
using System.Linq;
using EB.Sparx;
using Xunit;

namespace EconomyTests
{
    /// <summary>The gacha: picks that spend tokens and draw from a box's prizes, and free boxes once a period.</summary>
    [Collection("FrameLoop")]
    public class GachaTests : EconomyFixture
    {
        GachaManager Gacha { get { return Hub.GachaManager; } }

        /// <summary>
        /// The done flag is separate because a successful pick reports a null error, so error alone
        /// cannot end the wait.
        /// </summary>
        string Pick(GachaBox box, int count, out GachaPickResult result)
        {
            string error = null;
            GachaPickResult picked = null;
            bool done = false;
            Gacha.PickFromBox(box, "token", count, (err, r) => { error = err; picked = r; done = true; });
            RunUntil(() => done);
            result = picked;
            return error;
        }

        [Fact]
        public void APickSpendsATokenAndDrawsFromTheBoxsPossiblePrizes()
        {
            GachaBox box = Gacha.GetGachaSet("base").Boxes.First(b => b.Name == "basic_box");
            // The token maps back to the same box instance.
            Assert.Same(box, Gacha.GetBoxForToken(box.Token));
            GameStorePricing pricing = Hub.GameStoreManager.GetItem(box.Token).Pricings[0];
            Assert.Null(Wait(cb => Hub.GameStoreManager.BuyItem(new GameStoreBuyOrder(pricing), cb)).Item1);
            List<Dictionary<string, int>> changes = new List<Dictionary<string, int>>();
            // Subscribed after the buy, so the recorded changes come from the pick.
            Gacha.TokensChanged += changes.Add;

            GachaPickResult result;
            Assert.Null(Pick(box, 1, out result));

            Assert.InRange(result.Items.Count, box.MinItems, box.MaxItems);
            Assert.All(result.Items, item => Assert.Contains(box.PossiblePrizes, prize => prize.IsSameItem(item)));
            Assert.Equal(0, Gacha.GetTokenCount(box.Token));
            Assert.Equal(0, changes.Last()[box.Token]);

            // With the one token spent, the pick fails and gives no result.
            Assert.StartsWith("not enough", Pick(box, 1, out result));
            Assert.Null(result);
        }

        [Fact]
        public void AFreeBoxGivesOneTokenAPeriod()
        {
            GachaBox box = Gacha.GetGachaSet("briefcase").Boxes.Single(b => b.IsFreeBox);
            Assert.Equal(GachaBox.Free.FREE_AVAILABLE, box.FreeState);

            string error = "none";
            int freeTime = 0;
            Gacha.ClaimFreeBox(box, (err, tokens, time) => { error = err; freeTime = time; });
            RunUntil(() => error != "none");

            Assert.Null(error);
            Assert.Equal(1, Gacha.GetTokenCount(box.Token));
            // A period of one day is 86400 seconds; the 10-second floor allows for time passing
            // between the claim and the check.
            Assert.InRange(freeTime - EB.Time.Now, 86390, 86400);
            Assert.NotEqual(GachaBox.Free.No, box.FreeState);
            Assert.NotEqual(GachaBox.Free.Available, box.FreeState);

            // The sentinel is reset because a null error means success.
            error = "none";
            Gacha.ClaimFreeBox(box, (err, tokens, time) => error = err);
            RunUntil(() => error != "none");
            Assert.Equal("free box not ready", error);
            // The refused claim leaves the single token from the first claim.
            Assert.Equal(1, Gacha.GetTokenCount(box.Token));
        }
    }
}
