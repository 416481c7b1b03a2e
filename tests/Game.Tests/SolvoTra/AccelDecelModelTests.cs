/*
 * Checks the accel/decel granular model by feeding it engine-simulator output at a fixed RPM and
 * examining the rendered samples. Render steps simulator and model six times, writing a
 * 1024-sample buffer each pass and returning only the last one. Pitch checks compare the grain
 * frequency with the accel ramp's linear mapping of RPM, and mean checks show whether the steady
 * idle signal is mixed in.
 */
using System;
using SolvoTra;
using Xunit;
using static SolvoTraTests.SolvoTraData;

namespace SolvoTraTests
{
    public class AccelDecelModelTests
    {
        /// <summary>Feeds the model from the engine simulator at one RPM and returns the last buffer.</summary>
        static float[] Render(AccelDecelModel model, EngineSimulator sim, float rpm)
        {
            var buffer = new float[1024];
            // Six passes give the model time to settle; each pass overwrites the same buffer.
            for (int i = 0; i < 6; i++)
            {
                model.Update(sim.Update(Input(rpm, 0.3f, 0), Dt));
                model.Write(buffer, buffer.Length);
            }
            return buffer;
        }

        [Fact]
        public void WriteRendersGrainsAtThePitchOfTheRpmWithIdleBelowTheMergePoint()
        {
            var file = File();
            var sim = new EngineSimulator(file);
            var model = new AccelDecelModel(file);
            float min = file.AccelRamp.MinFrequency, max = file.AccelRamp.MaxFrequency;

            float[] low = Render(model, sim, 0.2f);
            // Expected pitch is linear in RPM between the ramp limits: at 0.2 it is min + 0.2 *
            // (max - min), so min 100 and max 600 would give 200, accepted within plus or minus
            // 5%.
            Assert.InRange(Pitch(low), (min + 0.2f * (max - min)) * 0.95f, (min + 0.2f * (max - min)) * 1.05f);
            // Idle (a steady 0.5) is mixed in at 0.5 * sin(pi/6) * (1 - load 0.3).
            Assert.InRange(Mean(low), 0.15f, 0.2f);

            float[] high = Render(model, sim, 0.8f);
            Assert.InRange(Pitch(high), (min + 0.8f * (max - min)) * 0.95f, (min + 0.8f * (max - min)) * 1.05f);
            // At 0.8 the RPM is above the merge point, so there is no idle offset and the grains
            // alone average near zero.
            Assert.InRange(Mean(high), -0.05f, 0.05f);
        }

        [Fact]
        public void WithoutADecelRampOnlyAccelPlaysAndIdleStaysOut()
        {
            var file = File(decel: false);
            // Decel is asked for, but the file has no decel ramp, so DecelEnabled reads false; the
            // mean near zero at RPM 0.2 shows idle is not mixed in either.
            var model = new AccelDecelModel(file, enableDecel: true);
            float[] low = Render(model, new EngineSimulator(file), 0.2f);

            Assert.False(model.DecelEnabled);
            float expected = file.AccelRamp.MinFrequency + 0.2f * (file.AccelRamp.MaxFrequency - file.AccelRamp.MinFrequency);
            Assert.InRange(Pitch(low), expected * 0.95f, expected * 1.05f);
            Assert.InRange(Mean(low), -0.05f, 0.05f);
        }

        [Fact]
        public void PatternBasedGrainsPlayAtThePitchOfTheRpm()
        {
            var file = File(decel: false, idle: false);
            // RandomizationType 2 with patterns of 4 to 8 and oscillation 3 drives the grain
            // offsets from patterns; the pitch tolerance widens to plus or minus 10% for that
            // jitter.
            file.mModelControlData.RandomizationType = 2;
            file.mModelControlData.MinPatternLength = 4;
            file.mModelControlData.MaxPatternLength = 8;
            file.mModelControlData.PatternOscilation = 3;
            float[] buffer = Render(new AccelDecelModel(file), new EngineSimulator(file), 0.5f);

            float expected = file.AccelRamp.MinFrequency + 0.5f * (file.AccelRamp.MaxFrequency - file.AccelRamp.MinFrequency);
            Assert.InRange(Pitch(buffer), expected * 0.9f, expected * 1.1f);
        }
    }
}
