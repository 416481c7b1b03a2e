namespace SolvoTra
{
    using System;

    /// <summary>
    /// Sample player.
    /// </summary>
    public class SamplePlayer
    {
        /// <summary>
        /// The sample file to use.
        /// </summary>
        IO.SampleFile pSampleFile;

        /// <summary>
        /// The update parameters.
        /// </summary>
        SamplePlayerUpdateParameters UpdateParams;

        /// <summary>
        /// The current sample we are reading from.
        /// </summary>
        float CurrentSample;

        /// <summary>
        /// The current volume.
        /// </summary>
        float CurrentVolume;

        /// <summary>
        /// Whether playback restarts from the beginning at the end of the data.
        /// </summary>
        bool Loop;

        /// <summary>
        /// The state enum.
        /// </summary>
        private enum eSamplePlayerState
        {
            Invalid,
            Playing,
            Paused,
            Finished
        }

        /// <summary>
        /// Meta information of the players state
        /// </summary>
        eSamplePlayerState State;

        /// <summary>
        /// Initializes a new instance of the <see cref="SolvoTra.SamplePlayer"/> class.
        /// </summary>
        public SamplePlayer()
        {
        }

        /// <summary>
        /// Init the player.
        /// </summary>
        /// <param name="file">File.</param>
        /// <param name="updateParams">Update parameters.</param>
        /// <param name="loop">If set to <c>true</c> loop.</param>
        public void Init(IO.SampleFile file, SamplePlayerUpdateParameters updateParams, bool loop)
        {
            pSampleFile = file;
            this.UpdateParams = updateParams;
            Loop = loop;

            CurrentVolume = updateParams.Volume;
            CurrentSample = 0;

            // The player starts playing as soon as it is initialised.
            State = eSamplePlayerState.Playing;
        }

        /// <summary>
        /// Play this instance.
        /// </summary>
        public void Play()
        {
            State = eSamplePlayerState.Playing;
        }

        /// <summary>
        /// Pause this instance.
        /// </summary>
        public void Pause()
        {
            State = eSamplePlayerState.Paused;
            // Zeroing the volume makes the block after resuming ramp up from silence.
            CurrentVolume = 0;
        }

        /// <returns><c>true</c>, if finished was ised, <c>false</c> otherwise.</returns>
        public bool IsFinished()
        {
            // A player that was never initialised (Invalid) counts as finished.
            return State == eSamplePlayerState.Invalid || State == eSamplePlayerState.Finished;
        }

        /// <returns><c>true</c>, if playing was ised, <c>false</c> otherwise.</returns>
        public bool IsPlaying()
        {
            return State == eSamplePlayerState.Playing;
        }

        /// <summary>
        /// Update with the specified updateParams.
        /// </summary>
        /// <param name="updateParams">Update parameters.</param>
        public void Update(SamplePlayerUpdateParameters updateParams)
        {
            UpdateParams = updateParams;
        }

        public void SetCurrentVolume(float currentVolume)
        {
            CurrentVolume = currentVolume;
        }

        /// <summary>
        /// Precursor to <see cref="PostProcess"/>. Allows the mixer to gather information on the player
        /// for pre mix callbacks. For example, this allows the mixer to work out how much data should be ducked. 
        /// </summary>
        /// <returns>Read action for the player.</returns>
        /// <param name="bufferSize">Buffer size in bytes.</param>
        public ReadAction PreProcess(int bufferSize)
        {
            // subtract 1 so we dont go off the end
            float MaxSampleIndex = pSampleFile.DataLength - 1;

            float NumberOfSamplesToRead = bufferSize;
            // Pitch sets how many file samples each output sample covers. For example, Pitch 1.5
            // over 512 samples reads 768 file samples.
            float AmountToReadInTime = UpdateParams.Pitch * NumberOfSamplesToRead;

            float EndSample = CurrentSample + AmountToReadInTime;

            ReadAction Entry;
            Entry = new ReadAction();

            Entry.StartSample = CurrentSample;
            Entry.StartVolume = CurrentVolume;
            Entry.EndVolume = UpdateParams.Volume;
            Entry.pSamplePlayer = this;

            // Each block ramps from the last volume to the new one, so volume changes never jump
            // within a buffer.
            CurrentVolume = UpdateParams.Volume;

            // we need to avoid wrapping back to around to the beginning
            if (EndSample > MaxSampleIndex)
            {
                // The read stops at MaxSampleIndex, which keeps the +1 neighbour read in
                // PostProcess in range. When looping, the next call restarts from sample 0.
                Entry.EndSample = MaxSampleIndex;
                if (Loop)
                {
                    CurrentSample = 0.0f; // reset ot the start
                }
                else
                {
                    if (CurrentSample >= MaxSampleIndex)
                    {
                        State = eSamplePlayerState.Finished;
                    }
                    CurrentSample = MaxSampleIndex;
                }
                // we read in a smaller amount than was supposed to based on the pitch. 
                Entry.NumberToRead = (int)((Entry.EndSample - Entry.StartSample) / UpdateParams.Pitch);
                bufferSize -= Entry.NumberToRead;

                return Entry;
            }

            Entry.EndSample = EndSample;
            Entry.NumberToRead = bufferSize;

            CurrentSample = EndSample;
            bufferSize = 0;

            return Entry;
        }

        /// <summary>
        /// Postprocesses data the given read action
        /// </summary>
        /// <param name="entry">Read action.</param>
        /// <param name="outBuffer">Out buffer.</param>
        public void PostProcess(ReadAction entry, float[] outBuffer)
        {
            // usually 'hopSize'
            float NumberOfSamplesToRead = entry.NumberToRead;
            float ReciprolalNumberOfSamplesToRead = 1.0f / NumberOfSamplesToRead;

            // A paused or finished player writes nothing, and the buffer is left as it was.
            if (State == eSamplePlayerState.Playing)
            {
                // 
                // We need to mix from one value to the next, we can then linearly interpolate
                //
                float StartSample = entry.StartSample;
                float StartVol = entry.StartVolume;

                float SampleInterval = entry.EndSample - entry.StartSample;
                float VolumeInterval = (entry.EndVolume - entry.StartVolume) * ReciprolalNumberOfSamplesToRead;

                float SampleFileCursor = 0;

                float[] SamplingData = pSampleFile.pSamples;

                int BufferIdx = entry.BufferWriteIndex;

                for (int i = 0; i < entry.NumberToRead; i++)
                {
                    // The cursor steps from 0 to (n − 1)/n, so reads cover StartSample up to just
                    // before EndSample.
                    float ReadPosition = (StartSample + SampleInterval * SampleFileCursor);
                    int ReadCursor = (int)ReadPosition;

                    float v1 = SamplingData[ReadCursor];
                    float v2 = SamplingData[ReadCursor + 1];
                    float t = (ReadPosition) - (ReadCursor);

                    float InterpolatedValue = Utils.Lerp(v1, v2, t);
                    InterpolatedValue *= StartVol;

                    // Whatever is already in the buffer is scaled by DuckScale before this player
                    // adds its output. Only players mixed earlier are ducked.
                    outBuffer[BufferIdx] = (outBuffer[BufferIdx] * UpdateParams.DuckScale) + InterpolatedValue;
                    BufferIdx++;

                    SampleFileCursor += ReciprolalNumberOfSamplesToRead;
                    StartVol += VolumeInterval;
                }
            }
        }
    }
}
