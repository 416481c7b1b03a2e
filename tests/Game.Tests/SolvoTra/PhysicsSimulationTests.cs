/*
 * Checks the vehicle physics stepped at the shared Dt. Drive repeats one throttle and brake input
 * for a span of seconds and records each frame's engine params. The first test accelerates for 8
 * s, then brakes the same physics object with throttle still held, so the braking run starts from
 * the speed and gear the first run reached.
 */
using System.Collections.Generic;
using SolvoTra;
using Xunit;
using static SolvoTraTests.SolvoTraData;

namespace SolvoTraTests
{
    public class PhysicsSimulationTests
    {
        static List<EngineSimulationUpdateParams> Drive(PhysicsSimulation physics, float seconds, float throttle, float brake)
        {
            var frames = new List<EngineSimulationUpdateParams>();
            // Dt is added as a float, so the frame count can differ by one from seconds / Dt.
            for (float t = 0; t < seconds; t += Dt)
            {
                frames.Add(physics.Update(new PhysicsUpdateParams { Throttle = throttle, Brake = brake }, Dt));
            }
            return frames;
        }

        [Fact]
        public void ThrottleAcceleratesAndShiftsUpAtTheUpShiftRpmBrakingShiftsDown()
        {
            var physics = new PhysicsSimulation(File().mVehiclePhysicsControlData);
            var accel = Drive(physics, 8f, 1f, 0f);
            for (int i = 1; i < accel.Count; i++)
            {
                Assert.True(accel[i].Velocity > accel[i - 1].Velocity);
                if (accel[i].Gear != accel[i - 1].Gear)
                {
                    Assert.Equal(accel[i - 1].Gear + 1, accel[i].Gear);
                    // Each up-shift must be exactly one gear, taken when the frame before it was
                    // near 0.95 RPM.
                    Assert.InRange(accel[i - 1].Rpm, 0.93f, 0.97f);
                }
            }
            Assert.True(accel[accel.Count - 1].Gear >= 3);

            var braking = Drive(physics, 8f, 1f, 1f);
            // With the brake pressed, the throttle handed to the engine is zero even though 1 is
            // passed in.
            Assert.Equal(0f, braking[0].Throttle);
            for (int i = 1; i < braking.Count; i++)
            {
                Assert.True(braking[i].Velocity <= braking[i - 1].Velocity);
                Assert.True(braking[i].Gear <= braking[i - 1].Gear);
            }
            Assert.Equal(1, braking[braking.Count - 1].Gear);
            Assert.Equal(0f, braking[braking.Count - 1].Velocity);
        }

        [Fact]
        public void TopGearCapsTheSpeedAtFullRpm()
        {
            var physics = new PhysicsSimulation(File().mVehiclePhysicsControlData);
            var frames = Drive(physics, 60f, 1f, 0f);
            var last = frames[frames.Count - 1];
            // After 60 s at full throttle the car sits in gear 5 with RPM pinned at the top, so
            // top gear limits the speed.
            Assert.Equal(5, last.Gear);
            Assert.InRange(last.Rpm, 0.99f, 1f);
        }
    }
}
