/*
 * Checks PatternGenerator offsets over 20 freshly initialised generators, each read 12 times:
 * every offset must lie within plus or minus GrainWidth and differ from the one before it.
 */
using System;
using SolvoTra;
using SolvoTra.IO;
using Xunit;

namespace SolvoTraTests
{
    public class PatternGeneratorTests
    {
        [Fact]
        public void OffsetsStayWithinTheGrainWidthAndNeverRepeatInARow()
        {
            // A long oscillation keeps the reads on the first pattern for one pass of its 12 offsets.
            var control = new GranularModelControlData { GrainWidth = 2, MinPatternLength = 12, MaxPatternLength = 12, PatternOscilation = 100000 };
            for (int run = 0; run < 20; run++)
            {
                var generator = new PatternGenerator();
                generator.Init(control);
                // int.MaxValue can never be an offset in range, so the first read always passes
                // the repeat check.
                int previous = int.MaxValue;
                for (int i = 0; i < 12; i++)
                {
                    int offset = generator.ReadNextOffset(control);
                    Assert.InRange(offset, -2, 2);
                    Assert.NotEqual(previous, offset);
                    previous = offset;
                }
            }
        }
    }
}
