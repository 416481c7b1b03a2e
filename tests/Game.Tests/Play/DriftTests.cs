using RaceTests;
using UnityEngine;
using Xunit;

namespace PlayTests
{
    /// <summary>A drift race: DriftAiDriver moves the car along the drift spline of the level (no physics).</summary>
    [Collection("FrameLoop")]
    public class DriftTests
    {
        // The drift race opens with the second chapter, once the first chapter's two races are won.
        static void LoadTheFirstDriftRace(RaceSession session)
        {
            session.Win("story_1_1");
            RaceSession.RunUntil(() => RaceDB.GetRaceData("story_1_2") != null);
            session.Win("story_1_2");
            session.Load("story_2_1");
        }

        [Fact]
        public void TheDriftDriverTakesThePlayersCarAlongTheSplineThroughItsFirstCorner()
        {
            using (RaceSession session = new RaceSession())
            {
                LoadTheFirstDriftRace(session);
                RaceManager race = RaceManager.Instance;
                AiSpline spline = TrackGenerator.Instance.Spline;
                Assert.IsType<DriftAiDriver>(race.LocalAiDriver);
                // The city_hills road turns right, left and right: the drift spline finds its three corners.
                Assert.Equal(3, spline.GetComponent<DriftSpline>()._corners.Count);

                session.Start();
                RaceSession.Run(22f);

                // Past the first corner (a right turn to the east), the car is on the spline where its driver is.
                DriftAiDriver driver = (DriftAiDriver)race.LocalAiDriver;
                Transform car = race.PlayerCarGameObject.transform;
                float time = driver.ActualMainSplineTime;
                Assert.InRange(time * spline.SplineLength, 230f, 400f);
                Assert.True(Vector3.Distance(spline.GetPosition(time), car.position) < 0.5f, "car at " + car.position);
                Assert.True(car.forward.x > 0.9f, "heading " + car.forward);
                Assert.True(car.position.x > 40f);
            }
        }

        [Fact]
        public void TheDriftRaceStartedOnTheHudGoesAndRunsToItsResults()
        {
            using (RaceSession session = new RaceSession())
            {
                LoadTheFirstDriftRace(session);
                RaceManager race = RaceManager.Instance;

                // The HUD's start button and gas pedal start the countdown, as in the drag race; GO starts the race.
                RaceSession.Click("HudUI", "Start_Button");
                RaceSession.Run(0.5f);
                RaceSession.Click("HudUI", "Paddle");
                RaceSession.RunUntil(() => race.RaceState == RaceManager.RACE_STATE.STARTED);
                // The road takes about 20 s to drive.
                RaceSession.Run(20f);
                RaceSession.RunUntil(() => RaceSession.IsOpen("Results_Screen") && race.LastRaceRewards != null);
            }
        }
    }
}
