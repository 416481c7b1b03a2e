/*
 * Writes sound files into a per-test temporary folder that Resources reads from, builds a
 * RevEngineModel from them, and uses Render's output to check the pitch against the RPM, silence
 * when muted or when no file exists, and a matinee engine-audio event setting the model's RPM.
 * Dispose restores the resource root and deletes the folder.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;
using static SolvoTraTests.SolvoTraData;

namespace PlayTests
{
    /// <summary>A car's engine sound from a mod file the test writes: the sound's pitch follows the RPM fed each frame.</summary>
    [Collection("FrameLoop")]
    public class RevEngineModelTests : IDisposable
    {
        /// <summary>
        /// The Guid keeps each test instance's files apart, since xUnit builds a new instance for
        /// every test.
        /// </summary>
        readonly string _root = Path.Combine(Path.GetTempPath(), "play-rev-" + Guid.NewGuid().ToString("N"));

        public RevEngineModelTests()
        {
            FrameLoop.Reset();
            Directory.CreateDirectory(Path.Combine(_root, "Sounds"));
            // The tests rely on this root so that an Initialize path such as "Sounds/x_V8_24_1"
            // reads the file written under it.
            Resources.rootPath = _root;
        }

        public void Dispose()
        {
            FrameLoop.Reset();
            Resources.rootPath = null;
            Directory.Delete(_root, true);
        }

        static float[] Render(RevEngineModel model, float rpm)
        {
            // 2048 interleaved stereo floats, so each channel holds 1024 samples.
            var data = new float[2048];
            for (int i = 0; i < 6; i++)
            {
                // The RPM is set again before each of the six frames, and the same buffer is
                // passed every time, so what is returned is what the sixth call left in it.
                model.RPM = rpm;
                FrameLoop.Step(Dt);
                model.OnAudioFilterRead(data, 2);
            }
            var left = new float[data.Length / 2];
            for (int i = 0; i < left.Length; i++)
            {
                // The left and right samples must match before the left channel alone is returned.
                Assert.Equal(data[2 * i], data[2 * i + 1]);
                left[i] = data[2 * i];
            }
            return left;
        }

        [Fact]
        public void SoundFollowsTheRpmAndIsSilentWhenMuted()
        {
            var file = File();
            System.IO.File.WriteAllText(Path.Combine(_root, "Sounds", "x_V8_24_1.json"), EB.JSON.Stringify(EB.Serialization.Serialize(file)));
            var model = new GameObject("car_0").AddComponent<RevEngineModel>();
            model.Initialize("Sounds/x_V8_24_1", 1f, false);
            model.Volume = 1f;
            model.Throttle = 0.3f;
            float min = file.AccelRamp.MinFrequency, max = file.AccelRamp.MaxFrequency;

            float low = Pitch(Render(model, 0.2f));
            float high = Pitch(Render(model, 0.8f));

            // The expected pitch is min + rpm × (max − min), within 5%: with a min of 100 and a
            // max of 300, an RPM of 0.2 gives 140 and a range of 133 to 147.
            Assert.InRange(low, (min + 0.2f * (max - min)) * 0.95f, (min + 0.2f * (max - min)) * 1.05f);
            Assert.InRange(high, (min + 0.8f * (max - min)) * 0.95f, (min + 0.8f * (max - min)) * 1.05f);
            Assert.True(model.GetComponent<AudioSource>().isPlaying);

            model.ToggleMute(true);
            Assert.All(Render(model, 0.8f), v => Assert.Equal(0f, v));
        }

        [Fact]
        public void ACarWithoutASoundBankIsSilent()
        {
            var model = new GameObject("car_0").AddComponent<RevEngineModel>();
            model.Initialize("Sounds/x_V8_24_9", 1f, false);
            model.Volume = 1f;

            // No file was written for this name, so no header is loaded and the output stays zero.
            Assert.Null(model._accelDecelModelFileHeader);
            Assert.All(Render(model, 0.8f), v => Assert.Equal(0f, v));
        }

        [Fact]
        public void AMatineeEngineAudioEventReplaysItsRevOnThePlayersCar()
        {
            Directory.CreateDirectory(Path.Combine(_root, "Prefab_EngineAudio"));
            // The event's Path "rev" names this one-line file; after one frame the test expects
            // the model's RPM to be 0.2, the curve's first value.
            System.IO.File.WriteAllText(Path.Combine(_root, "Prefab_EngineAudio", "rev.txt"), "rev : EngineAudioSimulator(_rpmCurve=0:0.2;1:0.9)\n");
            new GameObject("Tuning").AddComponent<Tuning>();
            var car = new GameObject("car_0");
            var engine = car.AddComponent<CarEngine>();
            var model = car.AddComponent<RevEngineModel>();
            new GameObject("AnimNode").transform.parent = car.transform;
            var stage = new GameObject("Stage");
            new GameObject("Camera").AddComponent<Camera>().transform.parent = stage.transform;
            var container = new EB.Editor.MatineeContainer { CurrentStage = stage };

            new PlayEngineAudio { Path = "rev", track = new EB.Editor.MatineeTrack { parentContainer = container } }.StartEvent();
            FrameLoop.Step(Dt);

            // The simulator under the stage has taken the car's engine sound over and sets the curve's RPM.
            Assert.True(stage.GetComponentInChildren<EngineAudioSimulator>().IsPlaying);
            Assert.False(engine.UpdatingEngineSound);
            Assert.Equal(0.2f, model.RPM, 3);
        }
    }
}
