using System.Collections.Generic;
using RaceTests;
using UnityEngine;
using Xunit;

namespace PlayTests
{
    /// <summary>The traffic of a street race, which the race level's TrafficManager spawns and drives along its lanes.</summary>
    [Collection("FrameLoop")]
    public class TrafficTests
    {
        [Fact]
        public void AStreetRacesTrafficManagerSpawnsCarsAheadOfThePlayerThatDriveOnAlongTheirLanes()
        {
            using (RaceSession session = new RaceSession())
            {
                // The second story race, a street race with light traffic, open once the first is won.
                session.Win("story_1_1");
                session.Load("story_1_2");
                TrafficManager traffic = TrackGenerator.Instance._trafficManager;
                RaceSession.RunUntil(() => traffic._initialized);
                AiSpline spline = TrackGenerator.Instance.Spline;
                List<AiTrafficVehicle> cars = traffic.AiTrafficVehicles;
                Assert.Equal(GameplayTuning.Instance.TRAFFIC_PARAMETERS[(int)TrafficManager.TrafficLevel.LIGHT].NUMBER_OF_TRAFFIC_CARS, cars.Count);
                float[] times = new float[cars.Count];
                for (int i = 0; i < cars.Count; i++)
                {
                    // Each stands on its lane, at least the starting distance ahead of the player.
                    Assert.True(cars[i].CurrentTime * spline.SplineLength >= traffic._minimumStartingDistanceFromPlayer, cars[i].name + " at " + cars[i].transform.position);
                    Assert.True(Vector3.Distance(spline.GetPosition(cars[i].CurrentTime, cars[i].lane), cars[i].transform.position) < 0.1f, cars[i].name + " at " + cars[i].transform.position);
                    times[i] = cars[i].CurrentTime;
                }

                session.Start();
                RaceSession.Run(3f);

                // Once the race is on, each has driven up the road on its lane.
                for (int i = 0; i < cars.Count; i++)
                {
                    float driven = (cars[i].CurrentTime - times[i]) * spline.SplineLength;
                    Assert.True(driven > 5f, cars[i].name + " drove " + driven + " m");
                    Vector3 onLane = spline.GetPosition(cars[i].CurrentTime, cars[i].lane);
                    Vector3 side = Vector3.Cross(Vector3.up, spline.GetForward(cars[i].CurrentTime, cars[i].lane));
                    Assert.True(Mathf.Abs(Vector3.Dot(cars[i].transform.position - onLane, side)) < 0.1f, cars[i].name + " at " + cars[i].transform.position + ", lane at " + onLane);
                }
            }
        }
    }
}
