/*
 * Claims prize boxes through PrizesManager. In the first test, the seed's one unclaimed box is
 * claimed with ClaimAll. The count, the BoxesClaimed report and the granted resources are checked.
 * In the second test the server adds a box worth 7 upgrade points. The test waits for DataChanged,
 * claims the box and reads its label. A second claim by id is checked.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using EB.Sparx;
using Xunit;

namespace EconomyTests
{
    /// <summary>Prize boxes claimed through the PrizesManager, and what they gave read back by the game's translators.</summary>
    [Collection("FrameLoop")]
    public class PrizesTests : EconomyFixture
    {
        PrizesManager Prizes { get { return Hub.PrizesManager; } }

        [Fact]
        public void ClaimingAllGrantsTheBoxesItemsAndReportsTheClaim()
        {
            Assert.Single(Prizes.UnclaimedBoxes);
            List<PrizeClaimUpdate> reported = null;
            Prizes.BoxesClaimed += updates => reported = updates;
            // Starts at -1 because 0 is a valid claim count.
            int claimed = -1;

            Prizes.ClaimAll(count => claimed = count);
            RunUntil(() => claimed >= 0);

            Assert.Equal(1, claimed);
            Assert.Single(reported);
            Assert.Empty(Prizes.UnclaimedBoxes);
            // The store tests start at 5000 coins, so 6000 means the box gave 1000.
            Assert.Equal(6000, Hub.ResourcesManager.GetAmount("sc"));
            Assert.Equal(1, Hub.GachaManager.GetTokenCount("gacha_token_basic"));
        }

        [Fact]
        public void ABoxTheServerSendsCanBeClaimedAndItsPrizesReadBackThroughTheCurrencyTranslator()
        {
            bool changed = false;
            Prizes.DataChanged += () => changed = true;
            Server.AddPrizeBox(Hub.LoginManager.LocalUserId.Value, new JsonObject { ["from"] = "test", ["items"] = new JsonArray(new JsonObject { ["t"] = "res", ["n"] = "up", ["q"] = 7 }) });
            RunUntil(() => changed);
            PrizeBox box = Prizes.UnclaimedBoxes.Single(b => b.From == "test");

            List<Prize> prizes = null;
            Prizes.ClaimBox(box, p => prizes = p);
            RunUntil(() => prizes != null);

            Prize prize = prizes.Single();
            Assert.Equal(7, prize.Quantity);
            // 100 at start plus the box's 7.
            Assert.Equal(107, Hub.ResourcesManager.GetAmount("up"));
            Assert.Equal("ID_UI_CURRENCY_UPGRADE_POINTS", Hub.RedeemerManager.GetLabel(prize));

            prizes = null;
            // A null callback is swapped for a list holding one null, so the wait ends and the
            // assertion below sees that the claimed box gives nothing again.
            Prizes.ClaimBox(box.Id, p => prizes = p ?? new List<Prize> { null });
            RunUntil(() => prizes != null);
            Assert.Null(prizes.Single());
        }
    }
}
