using System;
using System.Linq;
using SolvoTra;
using Xunit;
using static SolvoTraTests.SolvoTraData;

namespace SolvoTraTests
{
    public class EngineSimulatorTests
    {
        [Fact]
        public void ClutchThenDrivingThenUpShiftShapeTheModelParams()
        {
            var file = File();
            var sim = new EngineSimulator(file);
            // Idling in neutral (the simulator starts in gear 0).
            var idle = Run(sim, 1.0f, 0f, 0f, 0);
            Assert.Equal(0f, Rpm(file, idle.Last()), 3);
            Assert.Equal(0f, idle.Last().Load, 3);

            // Throttle from idle: the clutch revs toward ClutchRPMSpike (0.6) above the car's 0.1, load to full.
            var clutch = Run(sim, 0.5f, 0.1f, 1f, 0);
            Assert.InRange(clutch.Max(p => Rpm(file, p)), 0.55f, 0.61f);
            Assert.InRange(clutch.Last().Load, 0.95f, 1f);
            // ...then merges down to the car's RPM and hands back to driving, which follows the RPM at once.
            Assert.Equal(0.3f, Rpm(file, Run(sim, 0.8f, 0.3f, 1f, 0).Last()), 3);
            var driving = Run(sim, 0.1f, 0.9f, 1f, 0);
            Assert.Equal(0.9f, Rpm(file, driving.Last()), 3);

            // Up-shift: RPM falls to the new gear's 0.5 with load dropped, then the attack spikes the volume.
            var shift = Run(sim, 0.7f, 0.5f, 1f, 1);
            Assert.True(shift[0].DisableSmoothness);
            Assert.Equal(0f, shift.Min(p => p.Load), 3);
            Assert.True(shift.Max(p => p.Volume) > 1.2f);
            Assert.Equal(0.5f, Rpm(file, shift.Last()), 3);
            Assert.False(shift.Last().DisableSmoothness);
            Assert.Equal(1f, shift.Last().Volume, 3);
            Assert.Equal(1f, shift.Last().Load, 3);
        }

        [Fact]
        public void OffThrottleUpShiftSkipsTheAttackAndDownShiftRevsToTheTop()
        {
            var file = File();
            var sim = new EngineSimulator(file);
            Run(sim, 0.1f, 0.9f, 0.3f, 0);
            var up = Run(sim, 0.3f, 0.5f, 0f, 1);
            Assert.True(up.Max(p => p.Volume) <= 1f);
            Assert.Equal(0.5f, Rpm(file, up.Last()), 3);

            var down = Run(sim, 0.4f, 0.6f, 0f, 0);
            Assert.Equal(1f, down.Max(p => Rpm(file, p)), 3);
            Assert.Equal(0.6f, Rpm(file, down.Last()), 3);
        }

        [Fact]
        public void PopsPlayForPopDurationAfterThrottleRelease()
        {
            var sim = new EngineSimulator(File());
            Run(sim, 0.1f, 0.5f, 0.3f, 0);
            Run(sim, 0.5f, 0.5f, 0f, 0);
            Assert.True(sim.PopShouldBePlaying);
            Run(sim, 0.3f, 0.5f, 0f, 0);
            Assert.False(sim.PopShouldBePlaying);
        }

        [Fact]
        public void ShiftingWithoutInitThrows()
        {
            var sim = new EngineSimulator(File());
            sim.ChangeState(sim.mStates.mShiftingState);
            Assert.Throws<Exception>(() => sim.Update(Input(0.5f, 1f, 0), Dt));
        }
    }
}
