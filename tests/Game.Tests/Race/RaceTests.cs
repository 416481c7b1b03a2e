using UnityEngine;
using Xunit;

namespace RaceTests
{
    /// <summary>A race from the front end: the race level, the cars on it, the start.</summary>
    [Collection("FrameLoop")]
    public class RaceTests
    {
        static void AssertNear(Vector3 expected, Vector3 actual)
        {
            Assert.True(Mathf.Abs(expected.x - actual.x) < 0.05f && Mathf.Abs(expected.z - actual.z) < 0.05f, "expected " + expected + ", was " + actual);
        }

        [Fact]
        public void TheRaceSelectStartsTheFirstStoryDragRaceOnItsLevelWithBothCarsOnTheStartLine()
        {
            using (RaceSession session = new RaceSession())
            {
                RaceSession.RaceFromRaceSelect();

                RaceManager race = RaceManager.Instance;
                Assert.Equal("story_1_1", race.RaceData.RaceID);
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

        [Fact]
        public void ADragRaceStartedOnTheHudRunsToTheFinishReportsItsRewardsAndGoesBackToTheGarage()
        {
            using (RaceSession session = new RaceSession())
            {
                session.Load("story_1_1");
                RaceManager race = RaceManager.Instance;
                Transform player = race.PlayerCarGameObject.transform, opponent = race.OpponentCarGameObject.transform;
                int won = Progression.Instance.TotalWon("story_1_1"), lost = Progression.Instance.TotalLost("story_1_1");

                // The HUD's start button brings up the gas pedal; its first press starts the countdown, then GO.
                RaceSession.Click("HudUI", "Start_Button");
                RaceSession.Run(0.5f);
                Assert.Equal(RaceManager.RACE_STATE.NOT_STARTED, race.RaceState);
                RaceSession.Click("HudUI", "Paddle");
                RaceSession.Run(2f);
                Assert.Equal(RaceManager.RACE_STATE.NOT_STARTED, race.RaceState);
                RaceSession.RunUntil(() => race.RaceState == RaceManager.RACE_STATE.STARTED);

                // Both cars launch and go up the quarter mile; the player's crossing of the finish line (its trigger, as
                // the car's front reaches it) ends the race.
                float crossedAt = 0f;
                EB.Action<GameObject, object> crossing = (target, data) => crossedAt = player.position.z;
                EB.Sequence.Component.AddListener("PlayerFinishedRace", crossing);
                RaceSession.RunUntil(() => RaceSession.IsOpen("Results_Screen") && race.LastRaceRewards != null);
                EB.Sequence.Component.RemoveListener("PlayerFinishedRace", crossing);
                Assert.InRange(crossedAt, 398f, 402f);
                Assert.True(player.position.z > 400f && opponent.position.z > 100f, "player at " + player.position + ", opponent at " + opponent.position);
                Assert.True(race.LocalPlayerCarEngine.Gear >= 1 && race.OpponentCarEngine.Gear >= 1);
                Assert.Equal(race.HasPlayerWon ? won + 1 : won, Progression.Instance.TotalWon("story_1_1"));
                Assert.Equal(race.HasPlayerWon ? lost : lost + 1, Progression.Instance.TotalLost("story_1_1"));
                // The server's rewards for the race.
                Assert.True(race.LastRaceRewards.xp > 0 && race.LastRaceRewards.softCurrency > 0);

                // Tapping through the results leaves the race for the garage.
                RaceSession.Click("Results_Screen", "FullScreenInput");
                RaceSession.Run(1f);
                RaceSession.Click("Results_Screen", "FullScreenInput");
                RaceSession.RunUntil(() => RaceSession.IsOpen("Garage_Screen"));
                Assert.True(Setup.Instance.IsInFE);
                Assert.True(TrackGenerator.Instance == null);
            }
        }

        [Fact]
        public void TheHudsStartButtonFadesTheSmallTachometerIn()
        {
            using (RaceSession session = new RaceSession())
            {
                session.Load("story_1_1");
                Tachometer tachometer = EB.Util.FindComponent<Tachometer>(WindowManager.Instance.GetWindow(FastWindowLayer.Screen, "HudUI").window.gameObject);

                RaceSession.Click("HudUI", "Start_Button");
                RaceSession.Run(1f);
                Assert.Equal(1f, tachometer._tachBG.alpha);
            }
        }

        [Fact]
        public void QuittingFromThePauseMenuReportsALossAndGoesBackToTheGarage()
        {
            using (RaceSession session = new RaceSession())
            {
                session.Load("story_1_1");
                GameObject player = RaceManager.Instance.PlayerCarGameObject;
                int lost = Progression.Instance.TotalLost("story_1_1");

                // The pause menu's quit: the race is reported as given up, then left for the garage.
                RaceSession.PauseAndChoose("ButtonQuit");
                RaceSession.RunUntil(() => RaceSession.IsOpen("Garage_Screen"));

                Assert.Equal(lost + 1, Progression.Instance.TotalLost("story_1_1"));
                Assert.Equal(RaceManager.GAME_STATE.IN_GARAGE, RaceManager.Instance.GameState);
                Assert.True(Setup.Instance.IsInFE);
                // The race level, its locators and the cars on them are gone.
                Assert.True(TrackGenerator.Instance == null);
                Assert.True(player == null);
                Assert.False(RaceSession.IsOpen("HudUI"));
            }
        }

        [Fact]
        public void RestartingFromThePauseMenuLoadsTheRaceAgainWithNewCars()
        {
            using (RaceSession session = new RaceSession())
            {
                session.Load("story_1_1");
                TrackGenerator firstLevel = TrackGenerator.Instance;
                GameObject firstCar = RaceManager.Instance.PlayerCarGameObject;

                // The pause menu's restart: the race is reported as given up, left, and its level loaded again.
                RaceSession.PauseAndChoose("ButtonRestart");
                RaceSession.RunUntil(() => TrackGenerator.Instance != firstLevel && RaceSession.IsOpen("HudUI") && RaceManager.Instance.OpponentCarGameObject != null);

                Assert.True(firstLevel == null);
                Assert.True(firstCar == null);
                Assert.Equal("story_1_1", RaceManager.Instance.RaceData.RaceID);
                Assert.Equal(RaceManager.GAME_STATE.IN_RACE, RaceManager.Instance.GameState);
                Assert.False(Setup.Instance.IsInFE);
                Assert.NotNull(RaceManager.Instance.PlayerCarGameObject);
                Assert.Equal(1, Object.FindObjectsOfType<TrackGenerator>().Length);
            }
        }
    }
}
