/*
 * Renders a looping engine sound from recorded grains: it walks a ramp of grains to follow a
 * requested frequency, can play a decel ramp in step with it, and blends in an idle loop at low
 * frequencies. Callers set a target with Update and then call Write once per output buffer. Write
 * first plans the buffer in PreProcess, which steps a Playing/Crossfading state machine and queues
 * grain read actions (the accel entry first, then the decel entry for each step), plus idle-player
 * read actions. PostProcess then takes them off the queue in that same order, interpolates samples
 * from the ramp files and applies the mix-ratio ramps computed by UpdatePlayerVolumes. The grain
 * state, the crossfade progress and the mix ratios persist between Write calls, so a crossfade
 * that is cut off at the end of a buffer resumes in the next one.
 */
using System;
using System.Collections.Generic;
using SolvoTra.IO;
using UnityEngine;

namespace SolvoTra
{
    public class AccelDecelModel
    {
        /// <summary>
        /// Index of the accel grain player in CurrentGrains and CrossfadeGrains; it is also passed
        /// as grainPlayerType to choose the accel sample file.
        /// </summary>
        private const int eGrainPlayerAccel = 0;
        /// <summary>
        /// Index of the decel grain player; its slots are used only while DecelEnabled is true.
        /// </summary>
        private const int eGrainPlayerDecel = 1;
        private const int eMaxNumberGrainPlayers = 2;
        /// <summary>
        /// This is only the initial capacity; the queue grows if one buffer needs more read
        /// actions.
        /// </summary>
        private const int GrainPlayerQueueSize = 46;
        /// <summary>
        /// True only when decel was requested and the file has a DecelRamp. When it is false, the
        /// grain queue holds one entry per step instead of an accel/decel pair.
        /// </summary>
        public bool DecelEnabled { get; private set; }

        /// <summary>
        /// Holds the last parameters given to Update, with Frequency clamped to the accel ramp;
        /// ProcessNextGrain may overwrite Frequency with the centre frequency of the chosen grain.
        /// </summary>
        private AccelDecelModelUpdateParams UpdateParams;
        private AccelDecelModelControlData ModelControlData;
        /// <summary>
        /// Carries Playing or Crossfading across Write calls, so a buffer that ends mid-crossfade
        /// sends the next PreProcess straight to the crossfade branch.
        /// </summary>
        private GrainPlayerState.GrainState State;
        private GrainPlayerState[] CurrentGrains = new GrainPlayerState[eMaxNumberGrainPlayers];
        /// <summary>
        /// Holds the grains being faded in; once a crossfade completes they become the current
        /// grains.
        /// </summary>
        private GrainPlayerState[] CrossfadeGrains = new GrainPlayerState[eMaxNumberGrainPlayers];
        /// <summary>
        /// PreProcess fills this queue and PostProcess empties it within one Write. With decel
        /// enabled the entries come in accel/decel pairs, and the dequeue pattern depends on that
        /// order.
        /// </summary>
        private Queue<GrainReadAction> GrainReadActionQueue = new Queue<GrainReadAction>(GrainPlayerQueueSize);
        /// <summary>
        /// Crossfade length, in the same units as a grain's pitched size, because CrossFade
        /// compares it with positions scaled by PitchedSize.
        /// </summary>
        private float CrossfadeDuration;
        /// <summary>
        /// Records how far earlier buffers got into the current crossfade. It is reset to 0 when a
        /// new crossfade starts and advanced by the pitched size of a fade-out that was cut off.
        /// </summary>
        private float CurrentCrossfadeLocation;
        /// <summary>
        /// Output samples per period of the target frequency, computed as round(SampleRate /
        /// frequency); for example 44100 / 150 gives 294.
        /// </summary>
        private float TargetNumberOfSamples;
        private float SampleRate;
        /// <summary>
        /// Holds the idle-player read actions for the current buffer; PostProcess applies them
        /// after all grain writes.
        /// </summary>
        private Queue<ReadAction> ReadActionQueue = new Queue<ReadAction>(5);
        private SamplePlayer IdlePlayer = new SamplePlayer();
        private SamplePlayer PopPlayer = new SamplePlayer();
        private int mPopsStatus;
        private AccelDecelModelFileHeader LocalData;
        /// <summary>
        /// Mix ratios at the start of the current ramp; each grain write interpolates from these
        /// towards mTargetMixRatios across its samples.
        /// </summary>
        private MixRatios mStartMixRatios = MixRatios.Default;
        /// <summary>
        /// Ratios reached by the last write; PostProcess copies them into mStartMixRatios before
        /// each step so consecutive ramps join without a jump.
        /// </summary>
        private MixRatios mCurrentMixRatios = MixRatios.Default;
        /// <summary>
        /// Ratios most recently computed by UpdatePlayerVolumes.
        /// </summary>
        private MixRatios mTargetMixRatios = MixRatios.Default;

        /// <summary>
        /// Takes the sample rate from the accel ramp, fills both grain slots with defaults and runs
        /// Init; enableDecel takes effect only if the file has a DecelRamp.
        /// </summary>
        public AccelDecelModel(AccelDecelModelFileHeader file, bool enableDecel = true)
        {
            LocalData = file;
            SampleRate = LocalData.AccelRamp.SamplingRate;
            DecelEnabled = enableDecel;
            for(int i=0; i<eMaxNumberGrainPlayers; i++){
                CurrentGrains[i] = GrainPlayerState.Default;
                CrossfadeGrains[i] = GrainPlayerState.Default; 
            }
            Init(enableDecel);
        }

        private void Init(bool enableDecel = true)
        {
            ModelControlData = LocalData.mModelControlData;
            CrossfadeDuration = LocalData.AccelRamp.ControlData.CrossfadeDuration;

            // Init Accel 
            CurrentGrains[eGrainPlayerAccel].Init(LocalData.AccelRamp.pGrains[0], LocalData.AccelRamp, ModelControlData);
            // The centre frequency of the first accel grain becomes the starting frequency, and
            // the volume stays 0 until the first Update supplies one.
            float learnerFrequency = CurrentGrains[eGrainPlayerAccel].GetCentreFrequency();
            UpdateParams.Frequency = learnerFrequency;
            UpdateParams.Volume = 0;
            TargetNumberOfSamples = CurrentGrains[eGrainPlayerAccel].GetTargetNumberOfSamples();

            // Init Decel
            DecelEnabled = LocalData.DecelRamp != null && enableDecel;
            if(enableDecel && LocalData.DecelRamp == null)
            {
                UnityEngine.Debug.LogError("Rev Decel is enabled, but no decelRamp data found in the mod file");
            }
            if (DecelEnabled)
            {
                // Picks the decel grain nearest the starting accel frequency so both ramps start
                // in step; TargetNumberOfSamples is then recomputed as round(SampleRate /
                // frequency).
                GrainHeader decelGrainHeader = LocalData.DecelRamp.BinarySearchForGrainDecel(learnerFrequency, ModelControlData.GrainWidth);
                CurrentGrains[eGrainPlayerDecel].Init(decelGrainHeader, LocalData.DecelRamp, ModelControlData);
                TargetNumberOfSamples = (float)Math.Round(SampleRate / learnerFrequency);
                // Passing eStay places the decel grain at the found index without walking towards
                // it.
                CurrentGrains[eGrainPlayerDecel].Shift(decelGrainHeader.Index, GrainPlayerState.WalkState.eStay, ModelControlData.GrainWidth, learnerFrequency, TargetNumberOfSamples);
            }

            // Init Idle Player
            if (LocalData.IdleSampleFile != null)
            {
                // We need to init this to a known location.
                SamplePlayerUpdateParameters updateParams = SamplePlayerUpdateParameters.Default;

                // The idle loop starts at once; PreProcessSweeteners later sets its pitch and
                // volume, or zeroes the volume.
                IdlePlayer.Init(LocalData.IdleSampleFile, updateParams, true);
                IdlePlayer.Play();
            }
            // Init the volumes
            UpdatePlayerVolumes(learnerFrequency);

            // Lets set the start value to the target, since we just spawned.
            mStartMixRatios = mTargetMixRatios;
            // Without this, the first grain writes would ramp from MixRatios.Default up to the
            // computed target.
            mCurrentMixRatios = mTargetMixRatios;
        }

        public void Update(AccelDecelModelUpdateParams updateParams)
        {
            UpdateParams = updateParams;
            // Bounds Frequency by the accel ramp's MaxFrequency and MinFrequency, so the grain
            // search and the division below use a frequency the ramp covers.
            UpdateParams.Frequency = Utils.Clamp(UpdateParams.Frequency, LocalData.AccelRamp.MaxFrequency, LocalData.AccelRamp.MinFrequency);
            // Only the target is recorded here; no grain changes until the next Write. For
            // example, a SampleRate of 48000 and a Frequency of 120 give 400 samples per period.
            TargetNumberOfSamples = (float)Math.Round(SampleRate / UpdateParams.Frequency);
        }

        /// <summary>
        /// Fills outBuffer from index 0 for one buffer of size samples by planning and then
        /// rendering; without a new Update call it reuses the previous target.
        /// </summary>
        public void Write(float[] outBuffer, int size)
        {
            GrainReadActionQueue.Clear(); // This needs to be cleared at the start to help write all the data that's in the halfbuffer

            PreProcess(size);
            PostProcess(outBuffer, size);
        }

        /// <summary>
        /// Renders the queued actions. Playing steps write straight into outBuffer. For a crossfade
        /// step, the accel fade-out and fade-in are mixed in a 40-sample scratch buffer before
        /// being copied out with the mix ramp, while the decel crossfade is written directly into
        /// outBuffer.
        /// </summary>
        private void PostProcess(float[] outBuffer, int size)
        {
            // This will do all the writing to the buffer, before we call process on the sound players.
            int writePos = 0; 
            int remainingToWrite = size;

            // When nothing was planned, outBuffer is left untouched.
            if (GrainReadActionQueue.Count == 0 && ReadActionQueue.Count == 0)
            {
                return;
            }
            // Write the grains
            float[] nextToWrite = new float[40];
            int nextToWriteSize = 0;
            while (GrainReadActionQueue.Count > 0)
            {
                // Takes one accel entry and, when decel is enabled, its decel partner, matching
                // the order in which PreProcess enqueued them.
                GrainReadAction accelEntry = GrainReadActionQueue.Dequeue();
                // A placeholder that is never read while decel is off.
                GrainReadAction decelEntry = new GrainReadAction();
                if (DecelEnabled)
                {
                    decelEntry = GrainReadActionQueue.Dequeue();
                }

                // Retargets the mix for this grain's frequency and starts the ramp from where the
                // previous step ended.
                UpdatePlayerVolumes(accelEntry.GrainCentreFrequency);
                mStartMixRatios = mCurrentMixRatios;

                if (accelEntry.State == GrainReadAction.GrainReadState.ePlaying)
                {
                    int wroteThisIteration;
                    if (DecelEnabled)
                    {
                        // Renders both players in one pass using the accel entry's length, so
                        // writePos advances once for the pair.
                        wroteThisIteration = PlayNormal_Both(accelEntry, decelEntry, writePos, remainingToWrite, outBuffer);

                    }
                    else
                    {
                        wroteThisIteration = PlayNormal(accelEntry, writePos, remainingToWrite, outBuffer, eGrainPlayerAccel);
                    }
                    remainingToWrite -= wroteThisIteration;
                    writePos += wroteThisIteration;
                }
                else
                {
                    // Read to Next grain
                    if (accelEntry.State == GrainReadAction.GrainReadState.eFadingOut)
                    {
                        nextToWriteSize = 0;
                        // The fade-out overwrites the scratch buffer from index 0, so it must run
                        // before the fade-in, which adds on top of it.
                        nextToWriteSize += CrossFade(accelEntry, 0, nextToWrite.Length, nextToWrite, eGrainPlayerAccel);
                        accelEntry = GrainReadActionQueue.Dequeue();

                        if (DecelEnabled)
                        {
                            // The decel crossfade goes straight into outBuffer at writePos; for
                            // decel, CrossFade already applies the master volume and mix ratios.
                            CrossFade(decelEntry, writePos, remainingToWrite, outBuffer, eGrainPlayerDecel);
                            decelEntry = GrainReadActionQueue.Dequeue();
                        }
                    }

                    // The fade-in adds onto the fade-out in the scratch buffer, and its sample
                    // count sets how far writePos advances.
                    int bytesWritten = CrossFade(accelEntry, 0, nextToWrite.Length - nextToWriteSize, nextToWrite, eGrainPlayerAccel);
                    if (DecelEnabled)
                    {
                        // The literal 1 selects the decel player, the same as eGrainPlayerDecel.
                        CrossFade(decelEntry, writePos, remainingToWrite, outBuffer, 1);


                        float percent = 0.0f;
                        // The ratio ramps are spread over nextToWriteSize, the fade-out count; for
                        // 40 samples the step is 0.025, so the ratios reach their targets on the
                        // last sample.
                        float stepSize = 1 / (float)nextToWriteSize;
                        float accelRatio = mStartMixRatios.AccelRatio;
                        float accelRatioStepSize = (mTargetMixRatios.AccelRatio - mStartMixRatios.AccelRatio) * stepSize;
                        float filteredAccelRatio = mStartMixRatios.FilteredAccelRatio;
                        float filteredAccelRatioStepSize = (mTargetMixRatios.FilteredAccelRatio - mStartMixRatios.FilteredAccelRatio) * stepSize;

                        float masterVolumeState = ModelControlData.MasterVolume * UpdateParams.Volume;
                        for (int i = 0; i < nextToWriteSize; i++)
                        {
                            // Adds to the decel crossfade already in outBuffer, giving the sum of
                            // both players.
                            outBuffer[writePos + i] += masterVolumeState * nextToWrite[i] * (accelRatio * ModelControlData.AccelVolume_On + filteredAccelRatio * ModelControlData.AccelVolume_Off);
                            
                            accelRatio += accelRatioStepSize;
                            filteredAccelRatio += filteredAccelRatioStepSize;
                            percent += stepSize;
                        }
                    }
                    else
                    {
                        float percent = 0.0f;
                        float stepSize = 1/(float)nextToWriteSize;
                        float accelRatio = mStartMixRatios.AccelRatio;
                        float accelRatioStepSize = (mTargetMixRatios.AccelRatio - mStartMixRatios.AccelRatio) * stepSize;
                        float filteredAccelRatio = mStartMixRatios.FilteredAccelRatio;
                        float filteredAccelRatioStepSize = (mTargetMixRatios.FilteredAccelRatio - mStartMixRatios.FilteredAccelRatio) * stepSize;

                        float masterVolumeState = ModelControlData.MasterVolume * UpdateParams.Volume;

                        for (int i = 0; i < nextToWriteSize; i++)
                        {
                            // Assigns rather than adds, because in accel-only mode nothing else is
                            // written to these positions by this step.
                            outBuffer[writePos + i] = masterVolumeState * nextToWrite[i] * (accelRatio * ModelControlData.AccelVolume_On + filteredAccelRatio * ModelControlData.AccelVolume_Off);
                            
                            accelRatio += accelRatioStepSize;
                            filteredAccelRatio += filteredAccelRatioStepSize;
                            percent += stepSize;
                        }
                    }
                    // The next step starts from the targets just reached.
                    mCurrentMixRatios = mTargetMixRatios;

                    remainingToWrite -= bytesWritten;
                    writePos += bytesWritten;
                }
            }

            // Process the sound players
            while (ReadActionQueue.Count > 0)
            {
                ReadAction entry = ReadActionQueue.Dequeue();
                entry.pSamplePlayer.PostProcess(entry, outBuffer);
            }
        }
        /**
         * Crossfades between in and fade samples
         */
        private int CrossFade(GrainReadAction entry, int writeIndex, int size, float[] nextToWrite, int grainPlayerType)
        {
            // TrueRate is the pitched length in output samples, and Rate truncates it (40.7 gives
            // 40), whereas PlayNormal rounds.
            float TrueRate = entry.PitchedSize();
            int Rate = (int)TrueRate;
            // grainPlayerType chooses the sample file; a decel read needs DecelRamp to be present.
            float[] tempSample = grainPlayerType == eGrainPlayerAccel ? LocalData.AccelRamp.pSampleFile.pSamples : LocalData.DecelRamp.pSampleFile.pSamples;
            float samplesDiff = entry.EndSample - entry.StartSample;
            float one_over_CrossfadeDuration = 1f / CrossfadeDuration;
            float OneOverTrueRate = 1 / TrueRate;
            float CurrentLocation = 0.0f;

            // Handle mixing ratios
            float accelRatio = mStartMixRatios.AccelRatio;
            // The per-sample step makes the accel ratio reach its target after TrueRate output
            // samples.
            float accelRatioStepSize = (mTargetMixRatios.AccelRatio - mStartMixRatios.AccelRatio) * OneOverTrueRate;
            float decelRatio = 0.0f;
            float decelRatioStepSize = 0.0f;
            float onVol = 1.0f; // These are just for safety, where we use onVol and offVol incase they were not setup 
            float offVol = 1.0f; // below, so were not randomly multiplying nav values
            // Only decel crossfades get mix ratios and master volume here; accel crossfade output
            // stays raw in the scratch buffer, and PostProcess scales it.
            if (grainPlayerType == eGrainPlayerDecel)
            {
                offVol = ModelControlData.DecelVolume_Off;
                onVol = ModelControlData.DecelVolume_On;
                decelRatio = mStartMixRatios.DecelRampRatio;
                decelRatioStepSize = (mTargetMixRatios.DecelRampRatio - mStartMixRatios.DecelRampRatio) * OneOverTrueRate;
            }

            // Get some initial state
            float percent = 0.0f;
            float masterVolumeState = ModelControlData.MasterVolume * UpdateParams.Volume;

            // Do the write
            for (int i = 0; i < Rate; i++)
            {
                // Sample position
                float relativeSample = CurrentLocation * TrueRate + entry.StartingCrossfadeProgress; // Multiply by TrueRate to account for grain pitch
                // CurrentLocation runs from 0 towards 1, mapping the output samples linearly
                // across StartSample to EndSample.
                float sample = samplesDiff * CurrentLocation + entry.StartSample;
                // The fade-in gain is relativeSample / CrossfadeDuration, and the fade-out gain is
                // (CrossfadeDuration - relativeSample) / CrossfadeDuration. For example, with a
                // duration of 40 and relativeSample 10 the gains are 0.25 in and 0.75 out, which
                // sum to 1.
                float time = entry.State == GrainReadAction.GrainReadState.eFadingOut ? (CrossfadeDuration - relativeSample) : relativeSample;
                time *= one_over_CrossfadeDuration;

                // Linear interpolation between neighbouring samples; the integer position plus one
                // must lie inside the sample array.
                int index0ForInterp = (int)sample;
                float point0 = tempSample[index0ForInterp];
                float point1 = tempSample[index0ForInterp + 1];
                float fracForInterp = sample - index0ForInterp;
                float value = Utils.Lerp(point0, point1, fracForInterp);
                value *= time;
                if (grainPlayerType == eGrainPlayerDecel)
                {
                    value = masterVolumeState * value * (accelRatio * onVol + decelRatio * offVol);
                    accelRatio += accelRatioStepSize;
                    decelRatio += decelRatioStepSize;
                }

                int index = writeIndex + i;
                // The fade-out is written first and overwrites, and the fade-in adds, so the pair
                // sums into one crossfaded signal.
                if (entry.State == GrainReadAction.GrainReadState.eFadingOut)
                {
                    nextToWrite[index] = value;
                }
                else
                {
                    nextToWrite[index] = nextToWrite[index] + value;
                }

                CurrentLocation += OneOverTrueRate;
                percent += 1;
            }
            mCurrentMixRatios = mTargetMixRatios;

            // Returns the number of samples written, which the caller uses to advance its
            // position.
            return Rate;
        }
        /// <summary>
        /// Renders one non-crossfade step for a single player into outBuffer starting at index
        /// nextToWrite, assigning rather than adding, and returns the count written.
        /// </summary>
        private int PlayNormal(GrainReadAction entry, int nextToWrite, int size, float[] outBuffer, int grainPlayerType)
        {
            float TrueRate = entry.PitchedSize();
            // Rounded, so a TrueRate of 294.6 produces 295 output samples.
            float realRate = (float)Math.Round(TrueRate);
            int Rate = (int)realRate;
            mCurrentMixRatios = mStartMixRatios;

            float[] tempSample = grainPlayerType == eGrainPlayerAccel ? LocalData.AccelRamp.pSampleFile.pSamples : LocalData.DecelRamp.pSampleFile.pSamples;
            float OneOverTrueRate = 1 / TrueRate;
            // The source position moves from StartSample by samplesDiff times percent. For
            // example, a 441-sample grain played with a TrueRate of 400 advances about 1.10 source
            // samples per output sample, which raises the pitch.
            float startSample = entry.StartSample;
            float samplesDiff = entry.EndSample - entry.StartSample;

            // Get some initial state
            float masterVolumeState = ModelControlData.MasterVolume * UpdateParams.Volume;

            // Handle mixing ratios
            float accelRatio = mStartMixRatios.AccelRatio;
            float accelRatioStepSize = (mTargetMixRatios.AccelRatio - mStartMixRatios.AccelRatio) * OneOverTrueRate;
            float filteredAccelRatio, filteredAccelRatioStepSize;
            float onVol = 1.0f;
            float offVol = 1.0f;
            // The accel player weights its filtered ratio with AccelVolume_On/Off; the decel
            // player reuses the same variables for DecelRampRatio with DecelVolume_On/Off.
            if (grainPlayerType == eGrainPlayerAccel)
            {
                offVol = ModelControlData.AccelVolume_Off;
                onVol = ModelControlData.AccelVolume_On;
                filteredAccelRatio = mStartMixRatios.FilteredAccelRatio;
                filteredAccelRatioStepSize = (mTargetMixRatios.FilteredAccelRatio - mStartMixRatios.FilteredAccelRatio) * OneOverTrueRate;
            }
            else
            {
                offVol = ModelControlData.DecelVolume_Off;
                onVol = ModelControlData.DecelVolume_On;
                filteredAccelRatio = mStartMixRatios.DecelRampRatio;
                filteredAccelRatioStepSize = (mTargetMixRatios.DecelRampRatio - mStartMixRatios.DecelRampRatio) * OneOverTrueRate;
            }

            // Do the write
            float percent = 0.0f;
            for (int i = 0; i < Rate; i++)
            {
                float sample = startSample + samplesDiff * percent;
                int index0ForInterp = (int)sample;
                float point0 = tempSample[index0ForInterp];
                float point1 = tempSample[index0ForInterp + 1];
                float fracForInterp = sample - index0ForInterp;
                float value = Utils.Lerp(point0, point1, fracForInterp);
                // accelRatio weights the On volume and the second ratio weights the Off volume,
                // and the sum is scaled by the master volume and the update volume.
                value = masterVolumeState * value * (accelRatio * onVol + filteredAccelRatio * offVol);
                outBuffer[nextToWrite++] = value;

                percent += OneOverTrueRate;

                // Update Mixing ratios
                filteredAccelRatio += filteredAccelRatioStepSize;
                accelRatio += accelRatioStepSize;
            }
            mCurrentMixRatios = mTargetMixRatios;

            return Rate;
        }

        /// <summary>
        /// Renders the accel and decel grains together and sums them into outBuffer. Both use the
        /// accel entry's length, so the decel grain is stretched or squeezed to the same number of
        /// output samples.
        /// </summary>
        private int PlayNormal_Both(GrainReadAction accelEntry, GrainReadAction decelEntry, int nextToWrite, int size, float[] outBuffer)
        {
            float TrueRate = accelEntry.PitchedSize();
            float realRate = (float)Math.Round(TrueRate);
            int Rate = (int)realRate;
            mCurrentMixRatios = mStartMixRatios;

            float[] accelTempSample = LocalData.AccelRamp.pSampleFile.pSamples;
            float[] decelTempSample = LocalData.DecelRamp.pSampleFile.pSamples;
            float OneOverTrueRate = 1 / TrueRate;
            float accelStartSample = accelEntry.StartSample;
            float accelSamplesDiff = accelEntry.EndSample - accelEntry.StartSample;

            float decelStartSample = decelEntry.StartSample;
            float decelSamplesDiff = decelEntry.EndSample - decelEntry.StartSample;

            // Get some initial state
            float masterVolume = ModelControlData.MasterVolume * UpdateParams.Volume;

            // Handle mixing ratios
            float accelRatio = mStartMixRatios.AccelRatio;
            float accelRatioStepSize = (mTargetMixRatios.AccelRatio - mStartMixRatios.AccelRatio) * OneOverTrueRate;

            float filteredAccelRatio, filteredAccelRatioStepSize;
            {
                filteredAccelRatio = mStartMixRatios.FilteredAccelRatio;
                filteredAccelRatioStepSize = (mTargetMixRatios.FilteredAccelRatio - mStartMixRatios.FilteredAccelRatio) * OneOverTrueRate;
            }

            float decelRatio, decelRatioStepSize;
            {
                decelRatio = mStartMixRatios.DecelRampRatio;
                decelRatioStepSize = (mTargetMixRatios.DecelRampRatio - mStartMixRatios.DecelRampRatio) * OneOverTrueRate;
            }

            // Do the write
            float percent = 0.0f;
            for (int i = 0; i < Rate; i++)
            {
                // Retrieve accel sample from the file and interpolate
                float accelSampleValue = accelStartSample + accelSamplesDiff * percent;
                // The decel position uses the same percent as the accel one, so both grains finish
                // together even when their source lengths differ.
                float decelSampleValue = decelStartSample + decelSamplesDiff * percent;

                int accelIndex0ForInterp = (int)accelSampleValue;
                int decelIndex0ForInterp = (int)decelSampleValue;
                float accelPoint0 = accelTempSample[accelIndex0ForInterp];
                float accelPoint1 = accelTempSample[accelIndex0ForInterp + 1];
                float decelPoint0 = decelTempSample[decelIndex0ForInterp];
                float decelPoint1 = decelTempSample[decelIndex0ForInterp + 1];

                float accelFracForInterp = accelSampleValue - accelIndex0ForInterp;
                float decelFracForInterp = decelSampleValue - decelIndex0ForInterp;

                float accelValue = Utils.Lerp(accelPoint0, accelPoint1, accelFracForInterp);
                float decelValue = Utils.Lerp(decelPoint0, decelPoint1, decelFracForInterp);

                // Deal with mixing ratios
                accelValue = accelValue * (accelRatio * ModelControlData.AccelVolume_On + filteredAccelRatio * ModelControlData.AccelVolume_Off);
                // The decel On part follows accelRatio, which is the load share, while its Off
                // part follows decelRatio.
                decelValue = decelValue * (accelRatio * ModelControlData.DecelVolume_On + decelRatio * ModelControlData.DecelVolume_Off);

                // Master volume is applied once to the summed pair.
                outBuffer[nextToWrite++] = masterVolume * (accelValue + decelValue);

                // Update the tracking
                percent += OneOverTrueRate;
                filteredAccelRatio += filteredAccelRatioStepSize;
                decelRatio += decelRatioStepSize;
                accelRatio += accelRatioStepSize;
            }
            mCurrentMixRatios = mTargetMixRatios;

            return Rate;
        }

        private void PreProcess(int bufferSize)
        {
            // This needs to be float because we need accuracy
            // when we calculate how many samples we need to miss
            // and how many we need to crossfade.
            float size = bufferSize;

            // This makes sure all the grain readActions are placed
            // in the right order in the queue. Playing -> Crossfade
            // -> Playing, etc --> Nice and smooth
            float[] audioSampleLocations = new float[2] { -1, -1 };

            // Each pass plans a Playing step up to the crossfade point, then a crossfade to the
            // end of the grain, then returns to Playing; either branch stops once its read is
            // capped by the remaining size.
            bool cont = true;
            while (cont)
            {
                if (State == GrainPlayerState.GrainState.Playing)
                {
                    // Reads the accel grain up to where its crossfade should start, limited by the
                    // remaining size; the decel entry is enqueued right after it.
                    GrainReadAction entry = CurrentGrains[eGrainPlayerAccel].GetReadUntilCrossfade(size);
                    GrainReadActionQueue.Enqueue(entry);
                    if (DecelEnabled)
                    {
                        GrainReadAction entry_decel = CurrentGrains[eGrainPlayerDecel].GetReadUntilCrossfade(size);
                        GrainReadActionQueue.Enqueue(entry_decel);
                    }

                    // A capped read means the buffer ran out before the crossfade point; State
                    // stays Playing, so the next Write continues this grain.
                    if (entry.wasCapped)
                    {
                        cont = false;
                        break;
                    }

                    float[] grainOneSampleIntoWav = new float[2];
                    grainOneSampleIntoWav[0] = CurrentGrains[eGrainPlayerAccel].GetGrain().OffsetIntoWav + CurrentGrains[eGrainPlayerAccel].GetGrain().SizeOfGrain;
                    if (DecelEnabled)
                    {
                        grainOneSampleIntoWav[1] = CurrentGrains[eGrainPlayerDecel].GetGrain().OffsetIntoWav + CurrentGrains[eGrainPlayerDecel].GetGrain().SizeOfGrain;
                    }

                    // The remaining size shrinks by the samples just planned; it is a float so
                    // that fractional pitched lengths accumulate.
                    size -= entry.NumberToRead;
                    // The crossfade slot is seeded from the current grain, and ProcessNextGrain
                    // then chooses the next grain in that slot.
                    CrossfadeGrains[eGrainPlayerAccel] = CurrentGrains[eGrainPlayerAccel];
                    if (DecelEnabled)
                    {
                        CrossfadeGrains[eGrainPlayerDecel] = CurrentGrains[eGrainPlayerDecel];
                    }

                    ProcessNextGrain();

                    CrossfadeGrains[eGrainPlayerAccel].PreCrossfadeSetup();
                    if (DecelEnabled)
                    {
                        CrossfadeGrains[eGrainPlayerDecel].PreCrossfadeSetup();
                    }
                    // A new crossfade starts at progress 0.
                    CurrentCrossfadeLocation = 0;
                }

                // ==================== CROSSFADING:
                State = GrainPlayerState.GrainState.Crossfading;
                // The fade-out comes from the current grain and the fade-in from the newly chosen
                // one, both starting at the saved crossfade progress.
                GrainReadAction fadingOutEntry = CurrentGrains[eGrainPlayerAccel].GetReadUntilEndOfGrain(size);
                fadingOutEntry.State = GrainReadAction.GrainReadState.eFadingOut;
                GrainReadAction fadingInEntry = CrossfadeGrains[eGrainPlayerAccel].GetReadUntilEndOfGrain(size);
                fadingInEntry.State = GrainReadAction.GrainReadState.eFadingIn;

                fadingOutEntry.StartingCrossfadeProgress = CurrentCrossfadeLocation;
                fadingInEntry.StartingCrossfadeProgress = CurrentCrossfadeLocation;

                GrainReadAction fadingOutEntry_Decel = GrainReadAction.Default;
                GrainReadAction fadingInEntry_Decel = GrainReadAction.Default;
                if (DecelEnabled)
                {
                    fadingOutEntry_Decel = CurrentGrains[eGrainPlayerDecel].GetReadUntilEndOfGrain(size);
                    fadingOutEntry_Decel.State = GrainReadAction.GrainReadState.eFadingOut;
                    fadingInEntry_Decel = CrossfadeGrains[eGrainPlayerDecel].GetReadUntilEndOfGrain(size);
                    fadingInEntry_Decel.State = GrainReadAction.GrainReadState.eFadingIn;

                    fadingOutEntry_Decel.StartingCrossfadeProgress = CurrentCrossfadeLocation;
                    fadingInEntry_Decel.StartingCrossfadeProgress = CurrentCrossfadeLocation;
                }

                if (!DecelEnabled)
                {
                    GrainReadActionQueue.Enqueue(fadingOutEntry);
                    GrainReadActionQueue.Enqueue(fadingInEntry);
                }
                else
                {
                    // The order accel-out, decel-out, accel-in, decel-in is the order PostProcess
                    // takes entries off the queue.
                    GrainReadActionQueue.Enqueue(fadingOutEntry);
                    GrainReadActionQueue.Enqueue(fadingOutEntry_Decel);
                    GrainReadActionQueue.Enqueue(fadingInEntry);
                    GrainReadActionQueue.Enqueue(fadingInEntry_Decel);
                }

                // When the buffer runs out mid-crossfade, the progress is saved and State stays
                // Crossfading, so the next buffer resumes at this point.
                if (fadingOutEntry.wasCapped)
                {
                    CurrentCrossfadeLocation += fadingOutEntry.PitchedSize();
                    cont = false;
                    break;
                }

                // ==================
                audioSampleLocations[eGrainPlayerAccel] = fadingInEntry.StartSample;
                if (DecelEnabled)
                {
                    audioSampleLocations[eGrainPlayerDecel] = fadingInEntry_Decel.StartSample;
                }

                // The remaining size also drops by the pitched length of the fade-in.
                size -= fadingInEntry.PitchedSize();

                //==================================================================================================
                // POST CROSSFADING PROCESS:
                CrossfadeGrains[eGrainPlayerAccel].PostCrossfadeSetup();
                // The faded-in grain becomes current and playing resumes.
                CurrentGrains[eGrainPlayerAccel] = CrossfadeGrains[eGrainPlayerAccel];
                if (DecelEnabled)
                {
                    CrossfadeGrains[eGrainPlayerDecel].PostCrossfadeSetup();
                    CurrentGrains[eGrainPlayerDecel] = CrossfadeGrains[eGrainPlayerDecel];
                }
                State = GrainPlayerState.GrainState.Playing;
            }

            // Sweeteners
            PreProcessSweeteners(bufferSize);
        }

        /// <summary>
        /// Chooses the next grain in the CrossfadeGrains slots. When the target frequency equals
        /// the current centre frequency, it plays the adjacent grain. Otherwise it smooths towards
        /// the target and either steps one grain up or down, stays, or jumps to the grain found by
        /// binary search. The decel grain then follows the frequency of the accel grain.
        /// </summary>
        private void ProcessNextGrain()
        {
            // This is an exact float comparison; any difference at all takes the walk path below.
            if (UpdateParams.Frequency == CurrentGrains[eGrainPlayerAccel].GetCentreFrequency())
            {
                CrossfadeGrains[eGrainPlayerAccel].PlayAdjacentGrain(UpdateParams.Frequency, TargetNumberOfSamples);
                if (DecelEnabled)
                {
                    CrossfadeGrains[eGrainPlayerDecel].PlayAdjacentGrain(UpdateParams.Frequency, TargetNumberOfSamples);
                }
                return;
            }
            else
            {
                // Select the correct walk state for the accel pointers
                int currentGrainIndex = CurrentGrains[eGrainPlayerAccel].GetCentreIndex();
                // Freq blends the target with the current centre frequency using RPMSmoothness,
                // and newNSample is the period length at that blended frequency.
                float Freq = Utils.Smooth(UpdateParams.Frequency, CurrentGrains[eGrainPlayerAccel].GetCentreFrequency(), ModelControlData.RPMSmoothness);
                float newNSample = (float)Math.Round(SampleRate / Freq);

                int GrainAscend;
                int GrainDescend;
                int GrainClamp;
                GrainHeader jump = LocalData.AccelRamp.BinarySearchForGrainAccel(Freq, ModelControlData.GrainWidth);
                // Steps are one grain wide. Valid centre indices run from GrainWidth to
                // NumberOfGrains-1-GrainWidth; for example, 100 grains with a width of 2 allow
                // indices 2 to 97.
                GrainAscend = 1;
                GrainDescend = LocalData.AccelRamp.NumberOfGrains - 1 - ModelControlData.GrainWidth;
                GrainClamp = ModelControlData.GrainWidth;

                // When the search lands on the current grain, the code chooses a one-grain step
                // instead of a jump.
                if (jump.Index == currentGrainIndex)
                {
                    GrainPlayerState.WalkState state;
                    // Moving up steps only when the current index is not at the top bound and the
                    // next grain's frequency does not exceed the target; moving down is the mirror
                    // case, stopping at GrainClamp.
                    if (UpdateParams.Frequency > Freq) // Go Up?
                    {
                        if (currentGrainIndex == GrainDescend)
                        {
                            state = GrainPlayerState.WalkState.eStay;
                        }
                        else if (LocalData.AccelRamp.pGrains[currentGrainIndex + GrainAscend].Frequency <= UpdateParams.Frequency)
                        {
                            state = GrainPlayerState.WalkState.eUp;
                        }
                        else
                        {
                            state = GrainPlayerState.WalkState.eStay;
                        }
                    }
                    else // or Go down
                    {
                        if (currentGrainIndex == GrainClamp)
                        {
                            state = GrainPlayerState.WalkState.eStay;
                        }
                        else if (LocalData.AccelRamp.pGrains[currentGrainIndex - GrainAscend].Frequency > UpdateParams.Frequency)
                        {
                            state = GrainPlayerState.WalkState.eDown;
                        }
                        else
                        {
                            state = GrainPlayerState.WalkState.eStay;
                        }
                    }

                    switch (state)
                    {
                        case GrainPlayerState.WalkState.eUp:
                            {
                                int lookupIndex = currentGrainIndex + GrainAscend;
                                CrossfadeGrains[eGrainPlayerAccel].Shift(lookupIndex, state, ModelControlData.GrainWidth, Freq, newNSample);
                                break;
                            }
                        case GrainPlayerState.WalkState.eDown:
                            {
                                int lookupIndex = currentGrainIndex - GrainAscend;
                                CrossfadeGrains[eGrainPlayerAccel].Shift(lookupIndex, state, ModelControlData.GrainWidth, Freq, newNSample);
                                break;
                            }
                        case GrainPlayerState.WalkState.eStay:
                            {
                                CrossfadeGrains[eGrainPlayerAccel].PlayAdjacentGrain(Freq, newNSample);
                                // There are cases where the CurrentUpdateParams is not within 2 of any of the grains, and we just call an adjacent grain, 
                                // so all our RPM calcaultions are way off. Fix it
                                UpdateParams.Frequency = CrossfadeGrains[eGrainPlayerAccel].GetCentreFrequency();
                                break;
                            }
                    }
                }
                else
                {
                    // When the search finds a different grain, the player moves straight to it.
                    CrossfadeGrains[eGrainPlayerAccel].Shift(jump.Index, GrainPlayerState.WalkState.eStay, ModelControlData.GrainWidth, Freq, newNSample);
                }

                if (DecelEnabled)
                {
                    // The decel grain is chosen from the accel grain just picked, which keeps both
                    // ramps at matching frequencies.
                    float accelLearnerFrequency = CrossfadeGrains[eGrainPlayerAccel].GetCentreFrequency();
                    jump = LocalData.DecelRamp.BinarySearchForGrainDecel(accelLearnerFrequency, ModelControlData.GrainWidth);
                    if (jump.Index == CurrentGrains[eGrainPlayerDecel].GetCentreIndex())
                    {
                        CrossfadeGrains[eGrainPlayerDecel].PlayAdjacentGrain(CrossfadeGrains[eGrainPlayerAccel].GetCentreFrequency(), CrossfadeGrains[eGrainPlayerAccel].GetTargetNumberOfSamples());
                    }
                    else
                    {
                        // The walk direction comes from comparing the found index with the current
                        // decel index.
                        GrainPlayerState.WalkState state = jump.Index > CurrentGrains[eGrainPlayerDecel].GetCentreIndex() ? GrainPlayerState.WalkState.eUp : GrainPlayerState.WalkState.eDown;
                        CrossfadeGrains[eGrainPlayerDecel].Shift(jump.Index, state, ModelControlData.GrainWidth, Freq, newNSample);
                    }
                }
            }
        }

        // Sweeteners are all the little extra sound players that live in the model besides the main attraction: The Accel/Decel model
        // - The idle sound player is the clearest example of this. This sound player just plays the idle sample on a loop continuously
        // and has its volumes set differently over time based on when we need some idle sounds to be blended in.
        private void PreProcessSweeteners(int size)
        {
            // The idle loop is rendered only while its target ratio exceeds 0.001; otherwise its
            // volume is set to 0.
            if (IdlePlayer.IsPlaying() && mTargetMixRatios.IdleRatio > 0.001f)
            {
                SamplePlayerUpdateParameters idleUpdateParams = SamplePlayerUpdateParameters.Default;
                idleUpdateParams.Pitch = mTargetMixRatios.IdlePitch;
                idleUpdateParams.Volume = mTargetMixRatios.IdleRatio * ModelControlData.IdleVolume;
                // The idle volume is IdleRatio × IdleVolume × MasterVolume × the update volume.
                idleUpdateParams.Volume *= ModelControlData.MasterVolume * UpdateParams.Volume;
                IdlePlayer.Update(idleUpdateParams);

                int remaining = size;
                int writePos = 0;
                // Splits the buffer into read actions until it is covered, each carrying its write
                // offset; the loop needs IdlePlayer.PreProcess to return a positive NumberToRead.
                do{
                    ReadAction entry = IdlePlayer.PreProcess(remaining);
                    entry.BufferWriteIndex = writePos;

                    writePos += entry.NumberToRead;
                    remaining -= entry.NumberToRead;
                    ReadActionQueue.Enqueue(entry);
                }while(remaining > 0);
            }
            else
            {
                IdlePlayer.SetCurrentVolume(0.0f);
            }
        }

        /// <summary>
        /// Computes mTargetMixRatios from a grain frequency and UpdateParams.Load. Below a merge
        /// point it blends the idle loop in and the decel and filtered accel out using sine curves,
        /// then splits the result by load.
        /// </summary>
        private void UpdatePlayerVolumes(float targetFreq)
        {
            // Equal power cross fade
            float accelRatio = 1;
            float decelRatio = 1;
            float idleRatio = 0;
            float idlePitch = 0;
            float filteredAccelRatio = 1;
            // Idle blending is computed only when decel is enabled; in accel-only mode idleRatio
            // stays 0.
            if (DecelEnabled)
            {
                float crossFadeMergePoint = 0;
                // Technique 0 merges at the decel ramp's minimum frequency, and technique 1 merges
                // at an IdleRampIn fraction of the accel range. Any other value leaves the merge
                // point at 0.
                if (ModelControlData.IdleTechnique == 0)
                {
                    // Default legacy 
                    crossFadeMergePoint = LocalData.DecelRamp.MinFrequency;
                }
                else if (ModelControlData.IdleTechnique == 1)
                {
                    // Crossfade below MinFreq, using IdleRampIn to compute the crossfade merge point
                    crossFadeMergePoint = ModelControlData.IdleRampIn * (LocalData.AccelRamp.MaxFrequency - LocalData.AccelRamp.MinFrequency) + LocalData.AccelRamp.MinFrequency;
                }


                // For example, with an accel ramp of 50 to 250 and an IdleRampIn of 0.25 the merge
                // point is 100; a targetFreq of 75 then gives percent 0.5 and idlePitch 1.5.
                if (targetFreq < crossFadeMergePoint && LocalData.IdleSampleFile != null)
                {
                    float percent = (targetFreq - LocalData.AccelRamp.MinFrequency) / (crossFadeMergePoint - LocalData.AccelRamp.MinFrequency);
                    idleRatio = Curve.Convert(1 - percent, Curve.eCurveType.CURVE_TYPE_SINE);
                    decelRatio = Curve.Convert(percent, Curve.eCurveType.CURVE_TYPE_SINE);
                    filteredAccelRatio = decelRatio;
                    idlePitch = targetFreq / LocalData.AccelRamp.MinFrequency;
                }
            }

            // For example, a Load of 0.3 gives AccelRatio 0.3, while FilteredAccelRatio,
            // DecelRampRatio and IdleRatio are scaled by 0.7.
            float percentAccelRatio = UpdateParams.Load;
            float percentDecelRatio = 1 - UpdateParams.Load;

            mTargetMixRatios.AccelRatio = accelRatio * percentAccelRatio;
            mTargetMixRatios.FilteredAccelRatio = filteredAccelRatio * percentDecelRatio;
            mTargetMixRatios.DecelRampRatio = decelRatio * percentDecelRatio;
            mTargetMixRatios.IdleRatio = idleRatio * percentDecelRatio;
            mTargetMixRatios.IdlePitch = idlePitch;
        }
    }
}
