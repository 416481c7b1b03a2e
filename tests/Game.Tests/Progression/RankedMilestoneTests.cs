/*
 * Tests that RankedRacesManager's milestones and reward thresholds follow the hub's
 * LevelRewardsManager level for "rp". The rp is first added on the server and then pushed to the
 * client.
 */
using System.Text.Json.Nodes;
using EB.Sparx;
using Xunit;

namespace ProgressionTests
{
    [Collection("FrameLoop")]
    public class RankedMilestoneTests
    {
        [Fact]
        public void RankedRacesManagerTakesItsMilestonesAndLevelFromLevelRewards()
        {
            using (SystemsTests.Session session = new SystemsTests.Session(typeof(RankedRacesManager)))
            {
                RankedRacesManager ranked = RankedRacesManager.Instance;
                // A new player starts at milestone 1, with milestone 2 next.
                Assert.Equal(1, ranked.GetCurrentMilestone());
                Assert.Equal(2, ranked.GetNextMilestone());

                // The player wins 60 rp on the server, which tells the client: the seed's rp thresholds are 0, 50, 150 ….
                bool added = false;
                // The post gives the rp on the server. The Push then sends the client the
                // ResourcesManager update that raises its rp level.
                Request request = session.Hub.ApiEndPoint.Post("/resources/unittest-add-resource");
                request.AddData("type", "rp");
                request.AddData("amount", 60);
                session.Hub.ApiEndPoint.Service(request, response => added = response.sucessful);
                SystemsTests.Session.RunUntil(() => added);
                session.Server.Push(session.Hub.LoginManager.LocalUserId.Value, "ResourcesManager", "update", new JsonObject { ["resources"] = new JsonObject { ["rp"] = new JsonObject { ["amount"] = 60 } } });
                // With 60 rp against thresholds of 0, 50 and 150, the rp level is 2.
                SystemsTests.Session.RunUntil(() => session.Hub.LevelRewardsManager.GetLevel("rp") == 2);

                Assert.Equal(2, ranked.GetCurrentMilestone());
                Assert.Equal(3, ranked.GetNextMilestone());
                ranked.UpdateCurrentLevelRewards();
                // Level 2 lies between the 50 and 150 thresholds.
                Assert.Equal(50, ranked.CurrentLevelRewards.PreviousResourceThreshold);
                Assert.Equal(150, ranked.CurrentLevelRewards.NextResourceThreshold);
                Assert.Single(session.Hub.LevelRewardsManager.GetNextLevelUp("rp").Rewards);
                // The second call returns null, so the first call used up the pending level-up.
                Assert.Null(session.Hub.LevelRewardsManager.GetNextLevelUp("rp"));
            }
        }
    }
}
