using RaceTests;
using UnityEngine;
using Xunit;

namespace PlayTests
{
    /// <summary>The cars of a race driven by the game's drivetrain on the engine stand-in's flat ground.</summary>
    [Collection("FrameLoop")]
    public class DrivingTests
    {
        [Fact]
        public void ACarWhoseDataPutsTheRedZoneAtMaxRpmKeepsItsCurvesRpmRangeAndTheDatasTorque()
        {
            FrameLoop.Reset();
            GameObject car = (GameObject)Object.Instantiate(Resources.Load("cars/car_attribute_vireo_gt"));
            CarTorque torque = car.GetComponentInChildren<CarTorque>();

            torque.Initialize(new CarDB.CarMetaData { redZone = 7500f, maxRPM = 7500f, maxTorque = 400f });

            // The red zone and max RPM of the data are refused; the prefab's max RPM stays.
            Assert.Equal(7200f, torque.MaxRPM);
            Assert.Equal(400f, torque.MaxTorqueInFtLb, 1);
            FrameLoop.Reset();
        }

        [Fact]
        public void AfterTheStartTheThrottleDrivesThePlayersCarUpItsLaneAndTheShifterPutsItInSecondGear()
        {
            using (RaceSession session = new RaceSession())
            {
                session.Load("story_1_1");
                RaceManager race = RaceManager.Instance;
                CarEngine engine = race.LocalPlayerCarEngine;
                Transform car = race.PlayerCarGameObject.transform;

                // Until the start the car stands on its wheels at the line, the engine running.
                engine.ToggleEngineOn(true);
                RaceSession.Run(1f);
                Vector3 start = car.position;
                Assert.InRange(start.y, 0f, 0.5f);

                session.Start();
                RaceSession.Run(6f);

                // The launch leaves the throttle open: the car has gone up its lane, gaining speed, its clock running.
                Assert.Equal(1f, engine.Throttle);
                Assert.InRange(car.position.z - start.z, 10f, 150f);
                Assert.InRange(car.position.x - start.x, -0.3f, 0.3f);
                Assert.InRange(car.position.y, 0f, 0.5f);
                float speed = car.GetComponent<Rigidbody>().velocity.z;
                Assert.True(speed > 3f, "speed " + speed);
                Assert.InRange(race.LocalPlayerController.TotalRaceTime, 5.5f, 6.5f);
                RaceSession.Run(1f);
                Assert.True(car.GetComponent<Rigidbody>().velocity.z > speed);

                // The HUD's shifter.
                int gear = engine.Gear;
                engine.ShiftUp();
                RaceSession.Run(1f);
                Assert.Equal(gear + 1, engine.Gear);
            }
        }

        [Fact]
        public void TheHudsLaneChangeSteersThePlayersCarOntoTheNextLaneOfTheSpline()
        {
            using (RaceSession session = new RaceSession())
            {
                // A street race (the second story race, open once the first is won): the drivers steer.
                session.Win("story_1_1");
                session.Load("story_1_2");
                session.Start();
                RaceManager race = RaceManager.Instance;
                AiDriver driver = race.LocalAiDriver;
                AiSpline spline = TrackGenerator.Instance.Spline;
                Transform car = race.PlayerCarGameObject.transform;
                RaceSession.Run(3f);
                int lane = driver.CurrentLane;

                driver.ChangeLaneLeft();
                RaceSession.Run(8f);

                // The driver took the next lane to the left and the car follows it along the spline (the street runs along
                // z; the spline time lags the car by a frame along it).
                Assert.Equal(lane - 1, driver.CurrentLane);
                Vector3 onLane = spline.GetPosition(driver.ActualMainSplineTime, driver.CurrentLane);
                Assert.True(Mathf.Abs(onLane.x - car.position.x) < 0.6f && Mathf.Abs(onLane.z - car.position.z) < 2f, "car at " + car.position + ", lane at " + onLane);
                Assert.True(car.position.z > 40f);
            }
        }

        [Fact]
        public void ASlowCarEnteringAJumpIsSpedUpToTheJumpSpeedOnItsSlowPath()
        {
            using (RaceSession session = new RaceSession())
            {
                session.Win("story_1_1");
                session.Load("story_1_2");
                session.Start();
                Transform car = RaceManager.Instance.PlayerCarGameObject.transform;
                RaceSession.Run(2f);
                Vector3 start = car.position;

                // A jump whose trigger is on the car (at about 18 km/h, under the 50 km/h of the fast path) and whose slow
                // path runs 40 m straight up the road.
                var path = new GameObject("JumpSpline_Slow").AddComponent<Spline>();
                path._cubicBezSpline = new CBSpline();
                path._nodes = new[] { new GameObject("Node").AddComponent<SplineNode>(), new GameObject("Node").AddComponent<SplineNode>() };
                path._nodes[0].transform.position = start;
                path._nodes[1].transform.position = start + new Vector3(0f, 0f, 40f);
                path.RefreshSpline();
                var jump = new GameObject("Jump").AddComponent<JumpSplines>();
                jump._slowSpline = path;
                jump.transform.position = start;
                jump.gameObject.AddComponent<BoxCollider>().isTrigger = true;

                // Past the path's half the car goes at least the 80 km/h that makes the jump.
                RaceSession.RunUntil(() => car.position.z > start.z + 30f);
                float speed = car.GetComponent<Rigidbody>().velocity.magnitude;
                Assert.True(speed > 80f / 3.6f - 0.5f, "speed " + speed);
            }
        }

        [Fact]
        public void AnObjectSetToBreakOnAwakeBreaksAfterItsDelayWithNoCarToHitIt()
        {
            FrameLoop.Reset();
            try
            {
                var whole = new GameObject("Whole").AddComponent<MeshRenderer>();
                var breakable = new GameObject("Barrier").AddComponent<BreakableObject>();
                breakable.gameObject.AddComponent<BoxCollider>();
                breakable._breakOnAwake = true;
                breakable._breakOnAwakeDelay = 0.5f;
                breakable._renderersToTurnOff = new Renderer[] { whole };

                FrameLoop.Run(40, 0.02f);

                Assert.False(whole.enabled);
                Assert.False(breakable.GetComponent<Collider>().enabled);
            }
            finally
            {
                FrameLoop.Reset();
            }
        }
    }
}
