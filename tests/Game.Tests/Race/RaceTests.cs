using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

namespace RaceTests
{
    /// <summary>A race as the player starts it: Setup against the server stand-in, from the front end to the race level.</summary>
    [Collection("FrameLoop")]
    public class RaceTests : IDisposable
    {
        readonly SparxServer.Server _server = new SparxServer.Server(0);

        public RaceTests()
        {
            FrameLoop.Reset();
            RaceDB.Reset();
            Application.persistentDataPath = Directory.CreateTempSubdirectory("RaceTests-").FullName;
            Environment.SetEnvironmentVariable(Setup.ApiUrlSetting, _server.Url);
            new GameObject("Setup").AddComponent<Setup>();
        }

        public void Dispose()
        {
            FrameLoop.Reset();
            _server.Dispose();
            Environment.SetEnvironmentVariable(Setup.ApiUrlSetting, null);
        }

        static void RunUntil(Func<bool> done)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(10), "timed out");
                FrameLoop.Step(0.02f);
                Thread.Sleep(1);
            }
        }

        static bool IsOpen(string screen)
        {
            WindowManager.WindowInfo info = WindowManager.Instance.GetWindow(FastWindowLayer.Screen, screen);
            return info != null && info.window.state == Window.State.Open;
        }

        static void AssertNear(Vector3 expected, Vector3 actual)
        {
            Assert.True(Mathf.Abs(expected.x - actual.x) < 0.05f && Mathf.Abs(expected.z - actual.z) < 0.05f, "expected " + expected + ", was " + actual);
        }

        [Fact]
        public void TheFirstStoryDragRaceLoadsItsLevelWithBothCarsOnTheStartLineAndOpensTheHud()
        {
            RunUntil(() => IsOpen("MainMenu_Screen"));
            Profile.Instance.CurrentRaceId = "story_1_1";
            RaceManager.Instance.LoadRace();
            RunUntil(() => IsOpen("HudUI"));

            RaceManager race = RaceManager.Instance;
            AiSpline spline = TrackGenerator.Instance.Spline;
            Assert.Equal(RaceManager.GAME_STATE.IN_RACE, race.GameState);
            Assert.Equal(RaceDB.RACE_TYPE.DRAG, race.RaceData.RaceType);
            Assert.False(Setup.Instance.IsInFE);
            // The level's road and its four lanes, the finish a quarter mile from the start.
            Assert.Equal(4, spline.Lanes.Length);
            Assert.InRange(race.FinishSplineTime * spline.SplineLength, 400f, 404f);

            // Each car stands at its locator, which the spawn put on its start lane at the start line.
            GameObject player = race.PlayerCarGameObject, opponent = race.OpponentCarGameObject;
            Assert.Equal("LOCATOR_PLAYER", player.transform.root.name);
            Assert.True(player.transform.root.CompareTag("Player"));
            Assert.True(opponent.transform.root.CompareTag("AI"));
            AssertNear(spline.GetPosition(0f, spline._playerStartLane), player.transform.root.position);
            AssertNear(spline.GetPosition(0f, spline._opponentStartLane), opponent.transform.root.position);

            // Both are driven on the level's spline; the HUD waits for the player to start.
            Assert.Same(spline, race.LocalAiDriver.CurrentAiSpline);
            Assert.Same(spline, race.OpponentAiDriver.CurrentAiSpline);
            Assert.Equal(RaceManager.RACE_STATE.NOT_STARTED, race.RaceState);
        }
    }
}
