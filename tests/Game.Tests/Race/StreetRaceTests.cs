using UnityEngine;
using Xunit;

namespace RaceTests
{
    /// <summary>A street race: an AI opponent and the level's traffic on the road.</summary>
    [Collection("FrameLoop")]
    public class StreetRaceTests
    {
        [Fact]
        public void AStreetRaceWithTrafficRunsToItsFinishTakesThePassedTrafficOffTheRoadAndLeavesNoneInTheGarage()
        {
            using (RaceSession session = new RaceSession())
            {
                // The second story race, a street race with light traffic, open once the first is won.
                session.Win("story_1_1");
                session.Load("story_1_2");
                RaceManager race = RaceManager.Instance;
                Assert.Equal(RaceDB.RACE_TYPE.STREET, race.RaceData.RaceType);
                TrafficManager traffic = TrackGenerator.Instance._trafficManager;
                RaceSession.RunUntil(() => traffic._initialized);
                Assert.NotEmpty(traffic.AiTrafficVehicles);
                Transform player = race.PlayerCarGameObject.transform, opponent = race.OpponentCarGameObject.transform;

                // The opponent's driver and the player's throttle take both cars past the traffic to the finish.
                session.Start();
                RaceSession.RunUntil(() => RaceSession.IsOpen("Results_Screen") && race.LastRaceRewards != null && opponent.position.z > 400f);
                Assert.True(player.position.z > 400f && opponent.position.z > 400f, "player at " + player.position + ", opponent at " + opponent.position);
                Assert.True(race.LastRaceRewards.xp > 0);

                // Each traffic car the player left behind was taken off the road to the start of the spline: none is
                // spawned again in the last 200 m before the finish.
                foreach (AiTrafficVehicle car in traffic.AiTrafficVehicles)
                {
                    Assert.Equal(0f, car.CurrentTime);
                }

                // Back in the garage, the traffic has gone with the level.
                RaceSession.Click("Results_Screen", "FullScreenInput");
                RaceSession.Run(1f);
                RaceSession.Click("Results_Screen", "FullScreenInput");
                RaceSession.RunUntil(() => RaceSession.IsOpen("Garage_Screen"));
                RaceSession.Run(0.1f);
                Assert.Empty(Object.FindObjectsOfType<AiTrafficVehicle>());
            }
        }

        [Fact]
        public void AfterACrashThePlayersCarIsPutBackOnItsLaneAndDrivesOnToTheFinish()
        {
            using (RaceSession session = new RaceSession())
            {
                session.Win("story_1_1");
                session.Load("story_1_2");
                RaceManager race = RaceManager.Instance;
                CollisionControlledAiDriver driver = (CollisionControlledAiDriver)race.LocalAiDriver;
                Transform player = race.PlayerCarGameObject.transform;
                session.Start();
                RaceSession.RunUntil(() => player.position.z > 100f);

                // The car stops dead, as against something on the road: the race takes it for a crash and holds the car.
                player.GetComponent<Rigidbody>().velocity = Vector3.zero;
                RaceSession.RunUntil(() => driver.ResettingPlayerCar);
                Assert.False(race.CameraManager.IsInControl);

                // A moment later it stands on its lane again, facing up the road, and the camera follows it.
                RaceSession.RunUntil(() => !driver.ResettingPlayerCar);
                Assert.True(Vector3.Distance(driver.CurrentAiSpline.GetPosition(driver.CurrentSplineTime, driver.CurrentLane), player.position) < 0.1f, "player at " + player.position);
                Assert.True(race.CameraManager.IsInControl);

                // It shifts up again and crosses the line going forwards.
                RaceSession.RunUntil(() => race.LocalPlayerCarEngine.Gear > 1);
                RaceSession.RunUntil(() => RaceSession.IsOpen("Results_Screen"));
                Assert.True(player.position.z > 402f && race.LocalPlayerCarEngine.EngineSpeed > 0f, "player at " + player.position + ", " + race.LocalPlayerCarEngine.EngineSpeed + " m/s");
            }
        }
    }
}
