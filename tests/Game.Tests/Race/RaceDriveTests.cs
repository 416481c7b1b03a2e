using UnityEngine;
using Xunit;

namespace RaceTests
{
    /// <summary>The drag race as it is driven: the cars' engine sound, the player's launch, the opponent's gears.</summary>
    [Collection("FrameLoop")]
    public class RaceDriveTests
    {
        // A script on a car's object, after its RevEngineModel: counts the buffers the engine's audio hands down.
        class AudioFilterProbe : MonoBehaviour
        {
            public int Buffers;

            void OnAudioFilterRead(float[] data, int channels)
            {
                Assert.Equal(2, channels);
                Assert.True(data.Length > 0);
                Buffers++;
            }
        }

        [Fact]
        public void EachCarBuildsItsEngineSoundFromThePlaceholderAndTheAudioPullsItsBuffersEachFrame()
        {
            using (RaceSession session = new RaceSession())
            {
                session.Load("story_1_1");
                RaceManager race = RaceManager.Instance;

                foreach (GameObject car in new[] { race.PlayerCarGameObject, race.OpponentCarGameObject })
                {
                    // The car data names the blank placeholder for the car's engine: the model is built from its file.
                    RevEngineModel sound = car.GetComponent<RevEngineModel>();
                    Assert.NotNull(sound._accelDecelModelFileHeader);
                    Assert.All(sound._accelDecelModelFileHeader.AccelRamp.pSampleFile.pSamples, sample => Assert.Equal(0f, sample));
                    Assert.True(sound.GetComponent<AudioSource>().isPlaying);

                    AudioFilterProbe probe = car.AddComponent<AudioFilterProbe>();
                    RaceSession.Run(0.2f);
                    Assert.Equal(10, probe.Buffers);
                }
            }
        }

        [Fact]
        public void ThePaddleHeldAboutASecondRevsTheEngineToThePerfectLaunchRpm()
        {
            using (RaceSession session = new RaceSession())
            {
                session.Load("story_1_1");
                RaceManager race = RaceManager.Instance;

                // The start button brings up the paddle; pressed, it starts the countdown and revs while held.
                RaceSession.Click("HudUI", "Start_Button");
                RaceSession.Run(0.5f);
                GameObject hud = WindowManager.Instance.GetWindow(FastWindowLayer.Screen, "HudUI").window.gameObject;
                UICamera.Press(EB.Util.FindComponentUnder<BoxCollider>(hud, "Paddle").gameObject, true);
                RaceSession.Run(1f);
                RaceSession.Click("HudUI", "Launch_Button");

                // The launch is graded on the rev reached: within the perfect window of the first gear's perfect RPM.
                float perfect = race.LocalPlayerCarEngine.CarTorque.PerfectShiftRPM(0);
                float launchRpm = race.LocalPlayerController.Stats.StartShiftRPM;
                Assert.InRange(launchRpm, perfect * (1f - GameplayTuning.Instance.LAUNCH_SPEED_PERFECT_WINDOW_PERCENT), perfect * (1f + GameplayTuning.Instance.LAUNCH_SPEED_PERFECT_WINDOW_PERCENT));
            }
        }

        [Fact]
        public void TheDragRaceOpponentShiftsUpToItsTopGearBeforeTheFinishAndNeverDropsBackAGearOnTheWay()
        {
            using (RaceSession session = new RaceSession())
            {
                session.Load("story_1_1");
                RaceManager race = RaceManager.Instance;
                CarEngine opponent = race.OpponentCarEngine;
                session.Start();

                // Once rolling (first gear is forced below 4 m/s), the opponent's gear only goes up, to its top gear by the
                // finish (a quarter mile).
                int gear = 0, drops = 0;
                RaceSession.RunUntil(() =>
                {
                    if (opponent.EngineSpeed > 4f && opponent.Gear < gear)
                    {
                        drops++;
                    }
                    gear = opponent.Gear;
                    return race.OpponentCarGameObject.transform.position.z > 400f;
                });
                Assert.Equal(0, drops);
                Assert.Equal(opponent.CarGear.TotalGears, gear);
            }
        }
    }
}
