/*
 * Runs the hub against the test server on the frame loop, with a session per test that includes
 * two probe managers. The probes record what the hub hands a subsystem: the login data's race list
 * on connect, each push by message and race id, and the tutorial table fetched by an
 * auto-refreshing manager. The tests cover login and connect, the game's RaceDB manager, parsing
 * under a comma-decimal culture, server pushes, the order of pushes carried on replies, and errors
 * reaching callbacks. Tests that need RaceDBManager open a session of their own inside the test.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using EB.Sparx;
using SystemsTests;
using UnityEngine;
using Xunit;

namespace SparxTests
{
    /// <summary>The Hub against the server stand-in on a free loopback port, driven by the frame loop.</summary>
    [Collection("FrameLoop")]
    public class HubTests : IDisposable
    {
        // Probes that record what a subsystem sees; the game's RaceDBManager is driven below too.
        public class RacesProbe : SubSystem
        {
            /// <summary>
            /// Set on Connect from the nextRaces.raceData path of the login data.
            /// </summary>
            public ArrayList Races;
            public readonly List<string> Pushes = new List<string>();

            public override void Connect()
            {
                Races = EB.Dot.Array("nextRaces.raceData", Hub.LoginManager.LoginData, null);
                State = SubSystemState.Connected;
            }

            public override void Disconnect(bool isLogout) { State = SubSystemState.Disconnected; }

            public override void Async(string message, object payload)
            {
                // Message and raceId are joined into one string so a whole push is compared in a
                // single assert.
                Pushes.Add(message + " " + EB.Dot.String("raceId", payload, null));
            }
        }

        public class TutorialProbe : AutoRefreshingManager
        {
            public Hashtable Data;

            /// <summary>
            /// OnData keeps the fetched table and calls back with true; the login test reads
            /// tutorialData from it.
            /// </summary>
            public TutorialProbe() : base("tutorialdata", 1) { }

            public override void OnData(Hashtable data, EB.Action<bool> callback)
            {
                Data = data;
                callback(true);
            }

            public override void Disconnect(bool isLogout) { }

            public override void Async(string message, object payload) { }
        }

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own session, which
        /// Dispose closes.
        /// </summary>
        readonly Session _session = new Session(typeof(RacesProbe), typeof(TutorialProbe));
        readonly Hub _hub;

        public HubTests()
        {
            _hub = _session.Hub;
        }

        public void Dispose()
        {
            _session.Dispose();
        }

        [Fact]
        public void LogsInAsGuestAndConnectsEverySubsystemWithTheLoginData()
        {
            Assert.Equal(SubSystemState.Connected, _hub.LoginManager.State);
            Assert.True(_hub.LoginManager.LocalUserId.Value > 0);
            Assert.Same(_hub, Hub.Instance);
            // Story races open one at a time; the others are always open.
            Assert.Equal(new[] { "story_1_1", "grind_1", "cb_tokyo_1", "cb_tokyo_2", "cb_tokyo_3", "cb_rio_1", "cb_rio_2", "ranked_1" }, _hub.GetManager<RacesProbe>().Races.Cast<Hashtable>().Select(r => (string)r["ri"]));
            Assert.Single(EB.Dot.Array("tutorialData", _hub.GetManager<TutorialProbe>().Data, null));

            // The game's API class, over the hub's end point: the rows, then none once the hash is known.
            Hashtable tuning = null;
            // A fetch with an empty hash returns all 4 rows plus a dbHash; sending that hash back
            // yields an empty tuningData.
            new CarTuningSparxAPI(_hub.ApiEndPoint).FetchCarTuningDB(string.Empty, t => tuning = t);
            Session.RunUntil(() => tuning != null);
            Assert.Equal(4, EB.Dot.Array("tuningData", tuning, null).Count);
            string hash = EB.Dot.String("dbHash", tuning, null);
            tuning = null;
            new CarTuningSparxAPI(_hub.ApiEndPoint).FetchCarTuningDB(hash, t => tuning = t);
            Session.RunUntil(() => tuning != null);
            Assert.Empty(EB.Dot.Array("tuningData", tuning, null));

            // Disconnect(true) is a logout: subsystems go to Disconnected and the local user is
            // cleared.
            _hub.Disconnect(true);
            Assert.Equal(SubSystemState.Disconnected, _hub.GetManager<RacesProbe>().State);
            Assert.Null(_hub.LoginManager.LocalUser);
        }

        [Fact]
        public void TheGamesRaceDBManagerConnectsWithTheSeededRaces()
        {
            using (Session session = new Session(typeof(RaceDBManager)))
            {
                Assert.Equal(SubSystemState.Connected, session.Hub.GetManager<RaceDBManager>().State);
                Assert.Equal(new[] { "story_1_1", "grind_1", "cb_tokyo_1", "cb_tokyo_2", "cb_tokyo_3", "cb_rio_1", "cb_rio_2", "ranked_1" }.OrderBy(id => id), RaceDB.GetNextAvailableRaceIDList().OrderBy(id => id));
            }
        }

        [Fact]
        public void ASeededObjectiveWithADotDecimalParsesOnADeviceWithCommaDecimals()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // de-DE uses a comma as decimal separator, so a culture-sensitive parse of 14.5 would
            // read the dot as a group separator and give 145; the finally block restores the
            // culture for later tests.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                using (new Session(typeof(RaceDBManager)))
                {
                    Assert.Equal(new[] { 14.5f }, RaceDB.GetRaceData("story_1_1").ObjectiveList);
                }
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void AServerPushReachesTheSubsystemItNames()
        {
            RacesProbe races = _hub.GetManager<RacesProbe>();
            // The push names the user id and the subsystem by its class name, RacesProbe, which
            // routes it to that probe's Async.
            _session.Server.Push(_hub.LoginManager.LocalUserId.Value, "RacesProbe", "opponent-updated", new JsonObject { ["raceId"] = "grind_1" });
            Session.RunUntil(() => races.Pushes.Count > 0);
            Assert.Equal(new[] { "opponent-updated grind_1" }, races.Pushes);
        }

        [Fact]
        public void PushesOnRepliesAreAppliedInTheOrderTheServerMadeThem()
        {
            int answered = 0;
            // Twenty part grants are sent without waiting; an inventory count of 20 shows each
            // reply's pushes were applied and none was lost or replaced by an older one.
            for (int i = 0; i < 20; i++)
            {
                Request request = _hub.ApiEndPoint.Post("/performance_upgrades/unittest-addpart");
                request.AddData("upgradePart", "1_engine_1");
                _hub.ApiEndPoint.Service(request, response => answered++);
            }
            Session.RunUntil(() => answered == 20);
            Assert.Equal(20, _hub.InventoryManager.GetCount("1_engine_1"));
        }

        [Fact]
        public void ARefusedCallReachesItsCallbackWithTheError()
        {
            string error = null;
            Hashtable opponent = new Hashtable();
            // opponent starts non-null, so the assert proves the callback passed null data along
            // with the error.
            new RankedRacesAPI(_hub.ApiEndPoint).GetOpponent("car_attribute_vireo_gt", "no_such_race", (err, data) => { error = err; opponent = data; });
            Session.RunUntil(() => error != null);
            Assert.Equal("no race no_such_race", error);
            Assert.Null(opponent);
        }
    }
}
