namespace SolvoTra
{
    /// <summary> 
    /// Meta information on how the granular model should read part or all of a grain. 
    /// </summary>
    public struct GrainReadAction
    {
        /// <summary>
        /// The state of a read action.
        /// </summary>
        public enum GrainReadState
        {
            ePlaying,
            eFadingIn,
            eFadingOut
        }

        /// <summary>
        /// The nth sample index from the beginning of the audio file that the action should start reading from.
        /// </summary>
        public float StartSample;

        /// <summary>
        /// The nth sample index from the beginning of the audio file that the action should stop reading at
        /// </summary>
        public float EndSample;

        /// <summary>
        /// The number of sample that should be read.
        /// </summary>
        public float NumberToRead;

        /// <summary>
        /// The grain's playing frequency.
        /// Note that this is not the frequency that was associated with the grain in the file.
        /// Note that the frequency of the grain has be pitched using the GrainSet.
        /// </summary>
        public float GrainCentreFrequency;

        /// <summary>
        /// During a crossfade, this value indicates the current crossfade progress.
        /// </summary>
        public float StartingCrossfadeProgress;

        /// <summary>
        /// If the action was capped at a max length
        /// </summary>
        public bool wasCapped;

        /// <summary>
        /// The actions state <see cref="GrainReadState"/>
        /// </summary>
        public GrainReadState State;

        /// <summary>
        /// The cutoff to apply to the grain action, will only be set if the grain set has <see cref="GranularModelControlData.LowPassEnabled"/> enabled
        /// </summary>
        public float Cutoff;

        /// <returns>unpitched size</returns>
        public float UnpitchedSize()
        {
            // This size is in source-file samples, while PitchedSize is in output samples.
            return EndSample - StartSample;
        }

        /// <returns> pitched size</returns>
        public float PitchedSize()
        {
            return NumberToRead;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents the current <see cref="SolvoTra.GrainReadAction"/>.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents the current <see cref="SolvoTra.GrainReadAction"/>.</returns>
        public override string ToString()
        {
            return string.Format("[GrainReadAction: StartSample:{0}, EndSample:{1} NumberToRead:{2} GrainCentreFrequency:{3} StartingCrossfadeProgress:{4} wasCapped:{5} State:{6} Cutoff:{7} ]", StartSample, EndSample, NumberToRead, GrainCentreFrequency, StartingCrossfadeProgress, wasCapped, State, Cutoff);
        }

        /// <returns> default action </returns>
        public static GrainReadAction Default
        {
            get
            {
                // The -1 values mark an action that has not been filled in. Cutoff keeps 22000
                // unless the read methods set it from the grain's frequency.
                return new GrainReadAction
                {
                    StartSample = -1,
                    EndSample = -1,
                    NumberToRead = -1,
                    Cutoff = 22000,
                };
            }
        }
    }
}
