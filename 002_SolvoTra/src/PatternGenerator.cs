namespace SolvoTra
{
    using System;

    /// <summary>
    /// Pattern generator.
    /// </summary>
    public class PatternGenerator
    {
        /// <summary>
        /// The max length for the permutation
        /// </summary>
        const int MaxPossibleLength = 70;

        /// <summary>
        /// the current pattern
        /// </summary>
        int mActivePattern;

        /// <summary>
        /// the amount of time before we change the pattern permutation
        /// </summary>
        int mOscillator;

        /// <summary>
        /// Internal representation of a pattern
        /// </summary>
        private class Pattern
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="SolvoTra.PatternGenerator.Pattern"/> class.
            /// </summary>
            public Pattern()
            {
                Size = 0;
                Next = 0;
                for (int i = 0; i < MaxPossibleLength; ++i)
                {
                    // Slots hold UInt16.MaxValue until Init writes real offsets.
                    Offset[i] = UInt16.MaxValue;
                }
            }

            /// <summary>
            ///Initializes the patern with the control data.
            /// </summary>
            /// <param name="pControlData">P control data.</param>
            public void Init(IO.GranularModelControlData pControlData)
            {
                float Random = Utils.Rand();

                // Rand is in [0,1), so Size falls in [MinPatternLength, MaxPatternLength).
                // MaxPatternLength must stay at or below 70 to fit Offset, and Size must be above
                // zero because Increment takes the remainder by it.
                this.Size = (int)(Random * (pControlData.MaxPatternLength - pControlData.MinPatternLength) + pControlData.MinPatternLength);
                // The start value lies outside any reachable offset, so the first draw is never
                // rejected.
                int PreviousValue = 0xFFFFFFF;
                for (int i = 0; i < Size; ++i)
                {
                    int NextValue = -1;
                    do
                    {
                        Random = Utils.Rand();
                        // This gives a uniform offset in [-GrainWidth, GrainWidth]. For example,
                        // GrainWidth 2 gives (int)(5 × r) − 2, which is one of −2 to 2.
                        NextValue = (int)(((pControlData.GrainWidth * 2) + 1) * Random) - pControlData.GrainWidth;
                    }
                    while (NextValue == PreviousValue);

                    Offset[i] = NextValue;

                    PreviousValue = NextValue;
                }

                Next = 0;
            }

            /// <returns> the next offset of the pattern </returns>
            public int Increment()
            {
                // The pattern loops and wraps back to its first offset after Size reads.
                int Value = Offset[Next];
                ++Next;
                Next %= Size;

                return Value;
            }

            private int Size;

            private int Next;

            private int[] Offset = new int[MaxPossibleLength];
        }

        /// <summary>
        /// The m patterns.
        /// </summary>
        Pattern[] mPatterns = new Pattern[2];

        /// <summary>
        /// Initializes a new instance of the <see cref="SolvoTra.PatternGenerator"/> class.
        /// </summary>
        public PatternGenerator()
        {
            mPatterns[0] = new Pattern();
            mPatterns[1] = new Pattern();
        }

        /// <summary>
        /// Init the specified pControlData.
        /// </summary>
        /// <param name="pControlData">P control data.</param>
        public void Init(IO.GranularModelControlData pControlData)
        {
            mActivePattern = 0;
            mOscillator = 0;
            mPatterns[0].Init(pControlData);
            mPatterns[1].Init(pControlData);
        }

        /// <summary>
        /// Reads the next offset.
        /// </summary>
        /// <returns>The next offset.</returns>
        /// <param name="pControlData">P control data.</param>
        public int ReadNextOffset(IO.GranularModelControlData pControlData)
        {
            ++mOscillator;
            // After PatternOscilation + 1 reads, the other pattern becomes active, and the one
            // just left is regenerated for the next cycle.
            if (mOscillator > pControlData.PatternOscilation)
            {
                Pattern MostRecentlyPlayed = mPatterns[mActivePattern];

                mOscillator = 0;
                ++mActivePattern;
                mActivePattern %= 2;

                MostRecentlyPlayed.Init(pControlData);
            }

            // A cosine ease maps progress 0 → 0, 0.5 → 0.5 and 1 → 1. WeightingForNext therefore
            // falls from 1 to 0, so reads move gradually from the active pattern to the other one.
            float CrossfadeValue = (float)mOscillator / (float)pControlData.PatternOscilation;
            CrossfadeValue = ((float)Math.Cos((1.0f - CrossfadeValue) * Math.PI) / 2.0f) + 0.5f;

            float WeightingForNext = 1.0f - CrossfadeValue;

            float Rand = Utils.Rand();

            //switch patterns at the half way point
            Pattern ActivePattern = mPatterns[Rand < WeightingForNext ? mActivePattern : (mActivePattern + 1) % 2];
            // Both patterns advance on every read so they stay in step. Only the chosen pattern's
            // offset is returned.
            Pattern OtherPattern = mPatterns[Rand > WeightingForNext ? mActivePattern : (mActivePattern + 1) % 2];

            int ActiveReturnValue = ActivePattern.Increment();
            OtherPattern.Increment();

            return ActiveReturnValue;
        }
    }
}
