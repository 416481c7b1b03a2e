/*
 * Tests how Profile reports race results to the server. A win and a loss update Progression's
 * counts, open the next story race and add experience. A result the server refuses counts nothing
 * and lifts the busy blocker again. Results also feed the user's profile stats on the server.
 * Racing lists the managers each Session starts, and Await turns a result callback into a wait
 * over frames.
 */
using System.Collections.Generic;
using ProfileTests;
using SystemsTests;
using Xunit;

namespace ProgressionTests
{
    [Collection("FrameLoop")]
    public class RaceResultTests
    {
        /// <summary>
        /// The managers that every Session in this class starts with.
        /// </summary>
        static readonly System.Type[] Racing = { typeof(RaceDBManager), typeof(OwnedCarsManager), typeof(MatchManager) };

        /// <summary>
        /// Calls report with a callback that stores the rewards, then steps frames until they are
        /// non-null. It therefore suits only results the server accepts; the refusal test waits on
        /// its own flag instead.
        /// </summary>
        static RaceDBSparxAPI.RaceRewards Await(System.Action<EB.Action<RaceDBSparxAPI.RaceRewards>> report)
        {
            RaceDBSparxAPI.RaceRewards rewards = null;
            report(r => rewards = r);
            Session.RunUntil(() => rewards != null);
            return rewards;
        }

        [Fact]
        public void AWonAndALostRaceAreCountedAndTheWinsExperienceRaisesTheLevel()
        {
            Profiles.NewMachine();
            using (new Session(Racing))
            {
                Profile profile = Profiles.StartDriving();
                Progression progression = Progression.Instance;
                // The counts are read before reporting, so the asserts check the change rather
                // than an absolute value.
                int storyWins = progression.TotalWon("story_1_1");
                int grindLosses = progression.TotalLost("grind_1");
                Assert.Equal(1, profile.Level);

                // The seed's first story race gives 100 xp for a win: the second xp level.
                Await(done => profile.AddRaceWon("story_1_1", RaceDB.GetRaceData("story_1_1"), new List<float[]>(), 1f, null, done));

                Assert.Equal(storyWins + 1, progression.TotalWon("story_1_1"));
                Assert.True(progression.IsRaceCompleted("story_1_1"));
                Assert.Equal("story_1_1", progression.LastWonStoryRaceID);
                // The next story race opens.
                Session.RunUntil(() => RaceDB.GetNextAvailableRaceIDList().Contains("story_1_2"));
                // Level and XP change only after the reward reply is handled, so they are waited
                // for rather than asserted at once.
                Session.RunUntil(() => profile.Level == 2);
                Assert.Equal(100, profile.XP);

                Await(done => profile.AddRaceLost("grind_1", new List<float[]>(), 1f, null, done));

                Assert.Equal(grindLosses + 1, progression.TotalLost("grind_1"));
                Assert.Equal(storyWins + 1, progression.TotalWon("story_1_1"));
                // The loss adds 10 xp on top of the win's 100, giving 110, and the level stays at
                // 2.
                Session.RunUntil(() => profile.XP == 110);
                Assert.Equal(2, profile.Level);
            }
        }
    
        [Fact]
        public void ARaceTheServerRefusesIsNotCountedAndTheScreenIsFreedAgain()
        {
            Profiles.NewMachine();
            using (new Session(Racing))
            {
                Profile profile = Profiles.StartDriving();
                int wins = Progression.Instance.TotalWon("story_2_1");

                // The second chapter is not open to a new player.
                bool answered = false;
                RaceDBSparxAPI.RaceRewards rewards = null;
                // Await is not used here, because a refused result answers with null rewards.
                profile.AddRaceWon("story_2_1", RaceDB.GetRaceData("story_2_1"), new List<float[]>(), 1f, null, r => { answered = true; rewards = r; });
                // The report sets the DelayedServerCommunication blocker at once, before any frame
                // has run.
                Assert.True(BusyBlockerManager.Instance.CheckBlocker(FastBlockerFlag.DelayedServerCommunication));
                Session.RunUntil(() => answered);

                Assert.Null(rewards);
                Assert.Equal(wins, Progression.Instance.TotalWon("story_2_1"));
                // The refusal's callback has cleared the blocker again.
                Assert.False(BusyBlockerManager.Instance.CheckBlocker(FastBlockerFlag.DelayedServerCommunication));
            }
        }
    
        [Fact]
        public void EveryRaceResultCountsOnThePlayersProfileStats()
        {
            Profiles.NewMachine();
            using (Session session = new Session(Racing))
            {
                Profile profile = Profiles.StartDriving();

                // The same race twice: the profile screen shows races played as wins plus losses.
                Await(done => profile.AddRaceWon("grind_1", RaceDB.GetRaceData("grind_1"), new List<float[]>(), 1f, null, done));
                Await(done => profile.AddRaceWon("grind_1", RaceDB.GetRaceData("grind_1"), new List<float[]>(), 1f, null, done));
                Await(done => profile.AddRaceLost("grind_1", new List<float[]>(), 1f, null, done));

                EB.Sparx.UserProfile stats = null;
                // Reads the local user's profile from the server through the hub; the wait ends
                // when the callback delivers it.
                session.Hub.UserProfileManager.GetProfile(session.Hub.LoginManager.LocalUserId, false, (err, p) => stats = p);
                Session.RunUntil(() => stats != null);
                // The two wins and one loss on grind_1 show in these stats as 2 and 1.
                Assert.Equal(2, stats.GetIntStat("twn", 0));
                Assert.Equal(1, stats.GetIntStat("tls", 0));
            }
        }
    }
}
