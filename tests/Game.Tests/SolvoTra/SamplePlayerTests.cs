/*
 * Checks the sample player's reads against a file whose sample values equal their indices, so each
 * output value names the sample it came from: pitch sets the step through the file, volume scales
 * it, and a paused player leaves the output untouched.
 */
using SolvoTra;
using Xunit;
using static SolvoTraTests.SolvoTraData;

namespace SolvoTraTests
{
    public class SamplePlayerTests
    {
        /// <summary>Sample i holds the value i, so the output shows which file samples were read.</summary>
        static SamplePlayer Player(float volume, float pitch)
        {
            var ramp = new float[100];
            for (int i = 0; i < ramp.Length; i++)
            {
                ramp[i] = i;
            }
            var settings = SamplePlayerUpdateParameters.Default;
            settings.Volume = volume;
            settings.Pitch = pitch;
            var player = new SamplePlayer();
            player.Init(Samples(ramp), settings, true);
            return player;
        }

        [Fact]
        public void PlaysAtPitchAndVolumeAndLoopsAtTheEnd()
        {
            // A player that was never initialised already reports itself finished.
            Assert.True(new SamplePlayer().IsFinished());
            SamplePlayer player = Player(0.5f, 2f);
            Assert.True(player.IsPlaying());

            var buffer = new float[10];
            player.PostProcess(player.PreProcess(10), buffer);
            // Every second file sample at half volume.
            for (int i = 0; i < 10; i++)
            {
                Assert.Equal(i, buffer[i], 3);
            }

            // The first read covered samples 0 to 19, since pitch 2 steps two file samples per
            // output; these three start at 20, 40 and 60, so the next one begins at 80.
            for (int i = 0; i < 3; i++)
            {
                player.PreProcess(10);
            }
            // The read at 80 stops at the last sample (99) with fewer samples, and the next starts over.
            ReadAction end = player.PreProcess(10);
            Assert.Equal(80f, end.StartSample);
            Assert.Equal(99f, end.EndSample);
            Assert.Equal(9, end.NumberToRead);
            Assert.Equal(0f, player.PreProcess(10).StartSample);
        }

        [Fact]
        public void PausedPlayerWritesNothing()
        {
            SamplePlayer player = Player(1f, 1f);
            ReadAction read = player.PreProcess(4);
            player.Pause();
            // Filled with 7s so that any write by PostProcess would show; the pause falls between
            // PreProcess and PostProcess.
            var buffer = new[] { 7f, 7f, 7f, 7f };
            player.PostProcess(read, buffer);
            Assert.Equal(new[] { 7f, 7f, 7f, 7f }, buffer);
        }
    }
}
