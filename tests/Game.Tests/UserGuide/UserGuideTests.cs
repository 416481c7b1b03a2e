/*
 * Starts the whole game up to the main menu with Session.StartGame, then asks UserGuideManager for
 * recommendations of each kind and checks their data against the seeded player. After the free
 * daily box is claimed through GachaManager and the server answers, the gacha recommendation list
 * comes back empty.
 */
using System.Linq;
using EB.Sparx;
using SystemsTests;
using UserGuide;
using Xunit;

namespace UserGuideTests
{
    /// <summary>What the user guide recommends a new player, kind by kind, from the managers' state.</summary>
    [Collection("FrameLoop")]
    public class UserGuideTests
    {
        [Fact]
        public void ANewPlayerIsPointedToTheFreeBoxUntilItIsClaimedAndToTheFirstStoryRace()
        {
            using (Session game = Session.StartGame())
            {
                // Single fails the test unless exactly one gacha recommendation exists, the daily
                // briefcase box.
                Recommendation box = UserGuideManager.GetRecommendations(RecommendationType.GACHA).Single();
                GachaRecommendationData boxData = (GachaRecommendationData)box.RecommendationData;
                Assert.Equal(GachaRecommendationData.GachaType.DAILY, boxData.gachaType);
                Assert.Equal("briefcase", boxData.GachaSetName);
                Assert.Equal("daily_box", ((ShowGachaAction)box.Action).BoxName);

                // Only the first race recommendation is checked; it must be the story race titled
                // First Light.
                FastRecommendationData race = (FastRecommendationData)UserGuideManager.GetRecommendations(RecommendationType.RACE)[0].RecommendationData;
                Assert.Equal(RaceDB.RACE_CATEGORY.STORY, race.RaceCategory);
                Assert.Equal("First Light", race.TitleString);
                // The starter offer never runs out; the sale on the gold packs does.
                Recommendation store = UserGuideManager.GetRecommendations(RecommendationType.CURRENCY_STORE).Single();
                Assert.Equal(CurrencyStoreRecommendationData.CurrencyRecommendationType.SALE, ((CurrencyStoreRecommendationData)store.RecommendationData).offerType);

                bool claimed = false;
                // The callback flags success only when err is null, so if the claim errors,
                // RunUntil's ten-second limit fails the test.
                game.Hub.GachaManager.ClaimFreeBox(game.Hub.GachaManager.GetGachaSet("briefcase").Boxes[0], (err, count, freeAt) => claimed = err == null);
                Session.RunUntil(() => claimed);

                Assert.Empty(UserGuideManager.GetRecommendations(RecommendationType.GACHA));
            }
        }
    }
}
