/*
 * Checks that MoviePlayer.Play has already run its completion callback and cleared IsPlaying by
 * the time it returns, with the shared frame loop reset before and after.
 */
using UnityEngine;
using Xunit;

namespace SystemsTests
{
    [Collection("FrameLoop")]
    public class MoviePlayerTests
    {
        [Fact]
        public void PlayingAMovieCompletesAndIsNoLongerPlaying()
        {
            FrameLoop.Reset();
            MoviePlayer player = new GameObject("MoviePlayer").AddComponent<MoviePlayer>();
            bool completed = false;
            player.Play("intro", () => completed = true);
            Assert.True(completed);
            Assert.False(MoviePlayer.IsPlaying);
            FrameLoop.Reset();
        }
    }
}
