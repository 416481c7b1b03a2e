namespace SolvoTra
{
    using System;

    /// <summary>
    /// Keeps track of an audio files current state.
    /// </summary>
    public struct GrainPlayerState
    {
        /// <summary>
        /// The state of the player.
        /// </summary>
        public enum GrainState
        {
            /// <summary>
            /// Because this is a struct, its methods change only the copy they are called on. The
            /// caller must keep and reuse the same stored value.
            /// </summary>
            Playing,
            Crossfading
        }

        /// <summary>
        /// Present direction through the grain set.
        /// </summary>
        public enum WalkState
        {
            eUp,
            eDown,
            eStay
        }

        /// <summary>
        /// The ppatern generator. 
        /// This will only exist when <see cref="GranularModelControlData.RandomizationType"/> is set to PATTERN_BASED
        /// </summary>
        /// <value>The ppatern generator.</value>
        public PatternGenerator PatternGenerator { get; private set; }

        /// <summary>
        /// The grain.
        /// </summary>
        IO.GrainHeader pGrain;

        /// <summary>
        /// The data.
        /// </summary>
        IO.GrainFileHeader pData;

        /// <summary>
        /// The control data.
        /// </summary>
        IO.GranularModelControlData mpControlData;

        /// <summary>
        /// The index to the current grain we are playing in the sorted grain set
        /// </summary>
        int GrainIndex;

        /// <summary>
        /// The index to the centre grain we are playing in the sorted grain set
        /// </summary>
        int CentreIndex;

        /// <summary>
        /// The previous count.
        /// </summary>
        int PreviousOffset;

        /// <summary>
        /// The sample rate.
        /// </summary>
        float SampleRate;

        /// <summary>
        /// The number of samples that were read in from the audio file
        /// </summary>
        float NumberOfSamples;

        /// <summary>
        /// The frequency of the target grain 
        /// </summary>
        float CentreFrequency;

        /// <summary>
        /// The number samples we wish to read from the given grain
        /// </summary>
        float TargetNumberOfSamples;

        /// <summary>
        /// The current sample we are playing.
        /// </summary>
        float CurrentSample;

        /// <summary>
        /// The randoms.
        /// </summary>
        static int[] randoms = { -2, 1, 0, -2, 2, 0, -1, 2 };

        /// <summary>
        /// The next random.
        /// </summary>
        static int nextRandom;

        /// <summary>
        /// Initialise the player
        /// </summary>
        /// <param name="_pGrain">The grain to play.</param>
        /// <param name="_pData">The audio data that holds the grain to play</param>
        /// <param name="pControlData">Control data.</param>
        public void Init(IO.GrainHeader _pGrain, IO.GrainFileHeader _pData, IO.GranularModelControlData pControlData)
        {
            // Every Init replaces the pattern generator, so any pattern already in progress is
            // dropped.
            PatternGenerator = new PatternGenerator();
            PatternGenerator.Init(pControlData);

            pData = _pData;
            pGrain = _pGrain;
            // The target size starts equal to the grain's own size, so the pitch ratio is 1 until
            // Shift or PlayAdjacentGrain sets a target.
            NumberOfSamples = pGrain.SizeOfGrain;
            mpControlData = pControlData;
            SampleRate = pData.SamplingRate;
            CentreIndex = pGrain.Index;
            GrainIndex = pGrain.Index;
            TargetNumberOfSamples = pGrain.SizeOfGrain;
            CentreFrequency = pGrain.Frequency;
        }

        /// <summary>
        /// Shift the player to a new grain
        /// </summary>
        /// <param name="centre">Index of the new centre grain.</param>
        /// <param name="walkState">The direction we exited the grain set</param>
        /// <param name="width">The width we should walk in</param>
        /// <param name="centreFrequency">Centre frequency.</param>
        /// <param name="targetNumberOfSamples">Target number of samples.</param>
        public void Shift(int centre, WalkState walkState, int width, float centreFrequency, float targetNumberOfSamples)
        {
            CentreIndex = centre;

            // eStay keeps the previous offset.
            switch (walkState)
            {
                case WalkState.eUp:
                    PreviousOffset = width;
                    break;
                case WalkState.eDown:
                    PreviousOffset = -width;
                    break;
            }

            // The offset is dropped to zero when the walked index would leave [1, NumberOfGrains −
            // 1]. The centre itself is not range checked.
            if (centre + PreviousOffset > pData.NumberOfGrains - 1)
            {
                PreviousOffset = 0;
            }
            else if (centre + PreviousOffset < 1)
            {
                PreviousOffset = 0;
            }

            TargetNumberOfSamples = targetNumberOfSamples;
            CentreFrequency = centreFrequency;
            GrainIndex = centre + PreviousOffset;

            pGrain = pData.pGrains[GrainIndex];
            NumberOfSamples = pGrain.SizeOfGrain;
        }

        /// <summary>
        /// Play a random grain within the width of the current grain
        /// </summary>
        /// <param name="centreFrequency">Centre frequency.</param>
        /// <param name="targetNumberOfSamples">Target number of samples.</param>
        public void PlayAdjacentGrain(float centreFrequency, float targetNumberOfSamples)
        {
            // The centre is clamped so that any offset within ±GrainWidth stays in range. For
            // example, 20 grains and a width of 2 clamp the centre to 3–17.
            int UpperBound = (pData.NumberOfGrains - 1) - mpControlData.GrainWidth;
            int LowerBound = mpControlData.GrainWidth + 1;
            if (CentreIndex > UpperBound)
            {
                CentreIndex = UpperBound;
            }
            if (CentreIndex < LowerBound)
            {
                CentreIndex = LowerBound;
            }

            int Next = UInt16.MaxValue;
            float Random = 0.0f;

            switch (mpControlData.RandomizationType)
            {
                default:
                case 0:
                    do
                    {
                        Random = Utils.Rand();
                        // The draw repeats until the index is in range and, for non-zero widths,
                        // differs from the last offset. A width of 0 always gives 0.
                        Next = (int)(((mpControlData.GrainWidth * 2) + 1) * Random) - mpControlData.GrainWidth;
                    } while ((Next == PreviousOffset && mpControlData.GrainWidth != 0) || ((CentreIndex + Next) < 0 || (CentreIndex + Next) >= pData.NumberOfGrains));
                    break;
                case 1:
                    // nextRandom is static, so every player shares one walk through the fixed
                    // table, and the first read uses randoms[1].
                    ++nextRandom;
                    nextRandom %= randoms.Length;
                    Next = randoms[nextRandom];
                    break;
                case 2:
                    Next = PatternGenerator.ReadNextOffset(mpControlData);
                    break;
                case 3:
                    Next = 0;
                    break;
            }

            GrainIndex = CentreIndex + Next;
            pGrain = pData.pGrains[GrainIndex];

            NumberOfSamples = pGrain.SizeOfGrain;
            TargetNumberOfSamples = targetNumberOfSamples;
            CentreFrequency = centreFrequency;
            // The offset is remembered so the next random pick avoids repeating it.
            PreviousOffset = Next;
        }

        /// <summary>
        /// Reads from the start of the grain until the crossfade window.
        /// </summary>
        /// <returns>The until crossfade.</returns>
        /// <param name="maxPlayable">Max playable.</param>
        public GrainReadAction GetReadUntilCrossfade(float maxPlayable)
        {
            GrainReadAction ReadAction = GrainReadAction.Default;

            ReadAction.GrainCentreFrequency = CentreFrequency;
            // Counts here are in output (pitched) samples. The read stops CrossfadeDuration
            // samples short of the target end, leaving room for the crossfade.
            ReadAction.NumberToRead = TargetNumberOfSamples - mpControlData.CrossfadeDuration - CurrentSample;

            if (ReadAction.NumberToRead >= maxPlayable)
            {
                // A capped read leaves CurrentSample partway through, so the next call continues
                // from there.
                ReadAction.wasCapped = true;
                ReadAction.NumberToRead = maxPlayable;
            }

            // For example, a 400-sample grain with a target of 200 has a ratio of 2. A
            // CurrentSample of 50 then starts 100 file samples past OffsetIntoWav.
            float Start = ConvertPitchedToUnpitched(CurrentSample);

            ReadAction.StartSample = Start + pGrain.OffsetIntoWav;
            ReadAction.EndSample = ReadAction.StartSample + ConvertPitchedToUnpitched(ReadAction.NumberToRead);

            ReadAction.State = GrainReadAction.GrainReadState.ePlaying;

            CurrentSample += ReadAction.NumberToRead;

            if (mpControlData.LowPassEnabled)
            {
                // The cutoff follows the pitched centre frequency times HarmonicToTrack, so the
                // filter moves with RPM.
                ReadAction.Cutoff = GetCentreFrequency() * mpControlData.HarmonicToTrack;
            }

            return ReadAction;
        }

        /// <summary>
        /// Reads the from end of the crossfade until the end of the grain
        /// </summary>
        /// <returns>The until end of grain.</returns>
        /// <param name="maxPlayable">Max playable.</param>
        public GrainReadAction GetReadUntilEndOfGrain(float maxPlayable)
        {
            GrainReadAction ReadAction = GrainReadAction.Default;

            ReadAction.GrainCentreFrequency = CentreFrequency;
            // This reads the remainder, including the crossfade window, up to the target end.
            ReadAction.NumberToRead = TargetNumberOfSamples - CurrentSample;

            if (ReadAction.NumberToRead > maxPlayable)
            {
                ReadAction.wasCapped = true;
                ReadAction.NumberToRead = maxPlayable;
            }

            float Start = ConvertPitchedToUnpitched(CurrentSample);

            ReadAction.StartSample = Start + pGrain.OffsetIntoWav;
            ReadAction.EndSample = ReadAction.StartSample + ConvertPitchedToUnpitched(ReadAction.NumberToRead);

            ReadAction.State = GrainReadAction.GrainReadState.ePlaying;

            CurrentSample += ReadAction.NumberToRead;

            if (mpControlData.LowPassEnabled)
            {
                ReadAction.Cutoff = GetCentreFrequency() * mpControlData.HarmonicToTrack;
            }

            return ReadAction;
        }

        /// <summary>
        /// Converts the number of pitched samples to unpitched samples;
        /// Pitched - The number of samples that we would have available using the target grain sample count (TargetNumberOfSamples)
        /// Unpitched - The number of sample as they is appear in the unpitched untouched audio file.
        /// </summary>
        /// <returns>The targetPitch.</returns>
        /// <param name="pitchedSampleCount">Pitch sample count</param>
        float ConvertPitchedToUnpitched(float pitchedSampleCount)
        {
            // This ratio is file samples per output sample, so TargetNumberOfSamples must be
            // non-zero.
            float Ratio = NumberOfSamples / TargetNumberOfSamples;

            return pitchedSampleCount * Ratio;
        }

        /// <summary>
        /// Converts the number of unpitched sample to pitched;
        /// Pitched - The number of samples that we would have available using the target grain sample count (TargetNumberOfSamples)
        /// Unpitched - The number of sample as they is appear in the unpitched untouched audio file.
        /// </summary>
        /// <returns>The un pitch.</returns>
        /// <param name="unPitchedSampleCount">Un pitched sample count.</param>
        float ConvertUnpitchedToPitched(float unPitchedSampleCount)
        {
            float Ratio = NumberOfSamples / TargetNumberOfSamples;

            return unPitchedSampleCount / Ratio;
        }

        /// <summary>
        /// Gets the size frequency.
        /// </summary>
        /// <returns>The size frequency.</returns>
        public float GetSizeFrequency()
        {
            // This is the pitch implied by the grain length. For example, 44100 / 441 gives 100
            // Hz.
            return SampleRate / pGrain.SizeOfGrain;
        }

        public void PreCrossfadeSetup()
        {
            // This moves to the grain one below pGrain.Index, so the index must be at least 1.
            // Reading resumes at the start of the crossfade window.
            GrainIndex = pGrain.Index - 1;
            pGrain = pData.pGrains[GrainIndex];
            NumberOfSamples = pGrain.SizeOfGrain;
            CurrentSample = TargetNumberOfSamples - mpControlData.CrossfadeDuration;
        }

        public void PostCrossfadeSetup()
        {
            // This moves to the grain one above pGrain.Index and restarts at its first sample.
            GrainIndex = pGrain.Index + 1;
            pGrain = pData.pGrains[GrainIndex];
            NumberOfSamples = pGrain.SizeOfGrain;
            CurrentSample = 0;
        }

        /// <returns> default action </returns>
        public static GrainPlayerState Default
        {
            get
            {
                // Index values of -1 mark a player that has no grain yet.
                return new GrainPlayerState
                {
                    pGrain = new IO.GrainHeader(),
                    pData = new IO.GrainFileHeader(),
                    mpControlData = new IO.GranularModelControlData(),
                    GrainIndex = -1,
                    CentreIndex = -1,
                    PreviousOffset = -1,
                };
            }
        }

        public float GetCentreFrequency()
        {
            return CentreFrequency;
        }

        public float GetNumberOfSamples()
        {
            return NumberOfSamples;
        }

        public float GetTargetNumberOfSamples()
        {
            return TargetNumberOfSamples;
        }

        public IO.GrainHeader GetGrain()
        {
            return pGrain;
        }

        public int GetCentreIndex()
        {
            return CentreIndex;
        }
    }
}
