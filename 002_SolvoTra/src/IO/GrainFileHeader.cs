namespace SolvoTra.IO
{
    /// <summary>
    /// A ramp: a sample file cut into grains, in the order they lie in the file. An accel ramp's
    /// grains rise in frequency, a decel ramp's fall.
    /// </summary>
    public class GrainFileHeader
    {
        public GrainHeader[] pGrains;

        public int NumberOfGrains;

        public SampleFile pSampleFile;

        public float SamplingRate;

        public float MinFrequency;

        public float MaxFrequency;

        public GranularModelControlData ControlData;

        /// <summary>
        /// On a rising ramp, finds the highest grain at or below the frequency (the first grain if
        /// none is), kept grainWidth grains away from either end.
        /// </summary>
        public GrainHeader BinarySearchForGrainAccel(float frequency, int grainWidth)
        {
            int low = 0;
            int high = NumberOfGrains - 1;
            while (low < high)
            {
                int mid = (low + high + 1) / 2;
                if (pGrains[mid].Frequency <= frequency)
                {
                    low = mid;
                }
                else
                {
                    high = mid - 1;
                }
            }
            return pGrains[Utils.Clamp(low, NumberOfGrains - 1 - grainWidth, grainWidth)];
        }

        /// <summary>
        /// On a falling ramp, finds the highest grain at or below the frequency (the last grain if
        /// none is), kept grainWidth grains away from either end.
        /// </summary>
        public GrainHeader BinarySearchForGrainDecel(float frequency, int grainWidth)
        {
            int low = 0;
            int high = NumberOfGrains - 1;
            while (low < high)
            {
                int mid = (low + high) / 2;
                if (pGrains[mid].Frequency <= frequency)
                {
                    high = mid;
                }
                else
                {
                    low = mid + 1;
                }
            }
            return pGrains[Utils.Clamp(low, NumberOfGrains - 1 - grainWidth, grainWidth)];
        }
    }
}
