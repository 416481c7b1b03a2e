/*
 * Builds synthetic engine-sound data for the SolvoTra tests and measures what comes back. Ramp
 * lays one-period sine grains back to back in one sample file, and File combines an accel ramp, an
 * optional falling decel ramp and an optional flat idle loop with shared control data. Run steps
 * an EngineSimulator at a fixed frame time, Rpm maps a frame's frequency to a 0–1 position on the
 * accel ramp, and Pitch estimates a buffer's frequency at the same rate.
 */
using System;
using System.Collections.Generic;
using SolvoTra;
using SolvoTra.IO;

namespace SolvoTraTests
{
    /// <summary>
    /// Grains and samples built for the tests: each grain is one sine period, so a rendered buffer's
    /// pitch is the frequency the model plays its grains at.
    /// </summary>
    static class SolvoTraData
    {
        /// <summary>
        /// Sample rate of every generated file; grain sizes and Pitch both divide by it.
        /// </summary>
        public const float Rate = 8000f;
        /// <summary>
        /// Fixed frame step used by Run, 50 frames per second.
        /// </summary>
        public const float Dt = 0.02f;

        public static AccelDecelModelControlData Control()
        {
            return new AccelDecelModelControlData
            {
                GrainWidth = 1, CrossfadeDuration = 8, RPMSmoothness = 1,
                MasterVolume = 1, AccelVolume_On = 1, AccelVolume_Off = 1, DecelVolume_On = 1, DecelVolume_Off = 1,
                IdleVolume = 1, IdleTechnique = 1, IdleRampIn = 0.3f,
            };
        }

        /// <summary>24 grains from 50 to 250 Hz, back to back in one file; a decel ramp runs them falling.</summary>
        public static GrainFileHeader Ramp(bool rising, GranularModelControlData control)
        {
            const int count = 24;
            var grains = new GrainHeader[count];
            var samples = new List<float>();
            for (int i = 0; i < count; i++)
            {
                int step = rising ? i : count - 1 - i;
                // The target frequency climbs evenly from 50 Hz at step 0 to 250 Hz at step 23;
                // rounding to whole samples gives 160 and 32 samples at the ends and 55 at step 11
                // (target 145.65 Hz).
                int size = (int)Math.Round(Rate / (50f + 200f * step / (count - 1)));
                // Frequency is recomputed from the rounded size so it matches the period actually
                // stored, 8000/55 = 145.45 Hz for step 11; the offset is the file length before
                // this grain is appended.
                grains[i] = new GrainHeader { Index = i, Frequency = Rate / size, OffsetIntoWav = samples.Count, SizeOfGrain = size };
                for (int s = 0; s < size; s++)
                {
                    samples.Add((float)Math.Sin(2 * Math.PI * s / size));
                }
            }
            samples.Add(0f);
            // Min and Max keep the range right for a falling ramp too, where grain 0 is the 250 Hz
            // one.
            float low = Math.Min(grains[0].Frequency, grains[count - 1].Frequency);
            float high = Math.Max(grains[0].Frequency, grains[count - 1].Frequency);
            return new GrainFileHeader
            {
                pGrains = grains, NumberOfGrains = count, pSampleFile = Samples(samples.ToArray()),
                SamplingRate = Rate, MinFrequency = low, MaxFrequency = high, ControlData = control,
            };
        }

        public static SampleFile Samples(float[] data)
        {
            return new SampleFile { pSamples = data, DataLength = data.Length };
        }

        /// <summary>A mod file: accel ramp, optional decel ramp, optional idle loop (a steady 0.5).</summary>
        public static AccelDecelModelFileHeader File(bool decel = true, bool idle = true)
        {
            var control = Control();
            var idleSamples = new float[400];
            for (int i = 0; i < idleSamples.Length; i++)
            {
                idleSamples[i] = 0.5f;
            }
            return new AccelDecelModelFileHeader
            {
                AccelRamp = Ramp(true, control),
                DecelRamp = decel ? Ramp(false, control) : null,
                IdleSampleFile = idle ? Samples(idleSamples) : null,
                mModelControlData = control,
                mEngineSimulationControlData = new EngineSimulationControlData(),
                mVehiclePhysicsControlData = new VehiclePhysicsControlData
                {
                    EngineTorque = 2000, GearRatios = new[] { 3.5f, 2.5f, 1.8f, 1.3f, 1.0f }, BrakingHorsePower = 8000, Weight = 1000,
                },
            };
        }

        public static EngineSimulationUpdateParams Input(float rpm, float throttle, int gear)
        {
            return new EngineSimulationUpdateParams { Rpm = rpm, Throttle = throttle, Gear = gear, Volume = 1 };
        }

        /// <summary>Runs the simulator for the given time and returns what each frame gave.</summary>
        public static List<AccelDecelModelUpdateParams> Run(EngineSimulator sim, float seconds, float rpm, float throttle, int gear)
        {
            var frames = new List<AccelDecelModelUpdateParams>();
            // The small margin absorbs float drift from summing Dt, so 0.1 s gives 5 frames and
            // not a sixth when t lands just under 0.1.
            for (float t = 0; t < seconds - 1e-4f; t += Dt)
            {
                frames.Add(sim.Update(Input(rpm, throttle, gear), Dt));
            }
            return frames;
        }

        /// <summary>The normalised RPM a frequency stands for on the file's accel ramp.</summary>
        public static float Rpm(AccelDecelModelFileHeader file, AccelDecelModelUpdateParams p)
        {
            // Linear in frequency: on the accel ramp's 50 to 250 Hz, 50 Hz is 0, 150 Hz is 0.5 and
            // 250 Hz is 1.
            return (p.Frequency - file.AccelRamp.MinFrequency) / (file.AccelRamp.MaxFrequency - file.AccelRamp.MinFrequency);
        }

        public static float Mean(float[] buffer)
        {
            float sum = 0;
            foreach (float v in buffer)
            {
                sum += v;
            }
            // An empty buffer gives 0/0, which is NaN.
            return sum / buffer.Length;
        }

        /// <summary>Frequency in Hz from the rising crossings of the buffer's mean.</summary>
        public static float Pitch(float[] buffer)
        {
            float mean = Mean(buffer);
            int first = -1, last = -1, crossings = 0;
            for (int i = 1; i < buffer.Length; i++)
            {
                if (buffer[i - 1] < mean && buffer[i] >= mean)
                {
                    if (first < 0)
                    {
                        first = i;
                    }
                    last = i;
                    crossings++;
                }
            }
            // Between the first and last crossing lie crossings-1 periods over last-first samples;
            // crossings at 5, 85 and 165 give 2 × 8000 / 160 = 100 Hz. With fewer than two
            // crossings the result is not finite.
            return (crossings - 1) * Rate / (last - first);
        }
    }
}
