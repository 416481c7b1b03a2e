/*
 * Sends admin redeems through RedeemablesManager and reads whether the server redeemed them: a
 * race redeem is, a "lottery" one is not.
 */
using EB.Sparx;
using Xunit;

namespace EconomyTests
{
    /// <summary>The debug menu's admin redeems, sent by the RedeemablesManager.</summary>
    [Collection("FrameLoop")]
    public class RedeemableTests : EconomyFixture
    {
        bool Redeem(Redeemable.RedeemerCopyData data)
        {
            Redeemable redeemable = new Redeemable();
            redeemable.urlPath = "/resources/admin-redeem";
            redeemable.AddData(null, data);
            data.Clear();
            Hub.RedeemablesManager.Add(redeemable);
            // Result stays null until the manager has the server's answer.
            RunUntil(() => redeemable.Result != null);
            return redeemable.Result.result.redeemed;
        }

        [Fact]
        public void ARaceRedeemIsRedeemedAndAnUnknownOneIsNot()
        {
            Redeemable.RedeemerCopyData data = new Redeemable.RedeemerCopyData();
            data["nonce"] = Nonce.Generate();
            data["type"] = "race";
            data["raceId"] = "story_1_1";
            Assert.True(Redeem(data));

            data["type"] = "lottery";
            Assert.False(Redeem(data));
        }
    }
}
