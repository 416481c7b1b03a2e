/*
 * Tests that DriftTuning.LoadTuningData overwrites only the fields named in the server's tuning
 * and leaves every other field at its set value.
 */
using UnityEngine;
using Xunit;

namespace ProgressionTests
{
    [Collection("FrameLoop")]
    public class TuningTests
    {
        [Fact]
        public void LoadTuningDataSetsAFieldFromTheServersTuningAndLeavesTheOthers()
        {
            using (SystemsTests.Session session = new SystemsTests.Session())
            {
                DriftTuning tuning = new GameObject("Tuning").AddComponent<DriftTuning>();
                // Both fields are set to values other than the expected ones, so both a change and
                // no change can be seen.
                tuning.AngleRange = 1f;
                tuning.DecayValue = 7f;

                tuning.LoadTuningData();

                // The seed's tuning has "tuning.AngleRange" only.
                Assert.Equal(40f, tuning.AngleRange);
                Assert.Equal(7f, tuning.DecayValue);
            }
        }
    }
}
