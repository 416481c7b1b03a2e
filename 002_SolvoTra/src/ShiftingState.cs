/*
 * Drives the simulator's output RPM, load, volume and visual RPM through timed curves while a gear
 * change is in progress, then hands control back to the driving state. Init picks the up- or
 * down-shift path and primes the Interpolation objects from the current output values; each Update
 * advances them by deltaTime, writes them into mpSim.mSimulationOutputData and moves to the next
 * phase when the RPM curve finishes. An upshift runs a fall phase and, under throttle, an attack
 * phase with optional wobble; a downshift runs a rev phase and a release phase. Init must run
 * before each Update sequence, because every exit resets the phase to eShiftingStateNone, which
 * Update rejects.
 */
namespace SolvoTra
{
using System;

    /// <summary>
    /// Shifting state.
    /// </summary>
    public class ShiftingState : IState
    {   
        /// <summary>
        /// The engine sim.
        /// </summary>
        EngineSimulator mpSim;

        /// <summary>
        /// Enum that contains all possible states in the shifting state.
        /// </summary>
        private enum eShiftingState
        {
            eShiftingStateNone,
            eUpShiftingFall,
            eUpShiftingAttack,
            eDownShiftRiseRev,
            eDownShiftRiseRelease,
            eShiftingState_Max
        }

        /// <summary>
        /// The shifting state meta inforamtion.
        /// </summary>
        private eShiftingState meShiftingState;

        /// <summary>
        /// The m shifting R.
        /// </summary>
        Interpolation mShiftingRPM = new Interpolation();

        /// <summary>
        /// The m shifting load.
        /// </summary>
        Interpolation mShiftingLoad = new Interpolation();

        /// <summary>
        /// The m shifting volume.
        /// </summary>
        Interpolation mShiftingVolume = new Interpolation();

        /// <summary>
        /// The m shifting visual RPM.
        /// </summary>
        Interpolation mShiftingVisualRPM = new Interpolation();

        /// <summary>
        /// The m wobble vol.
        /// </summary>
        Oscillation mWobbleVol = new Oscillation();

        /// <summary>
        /// The m wobble pitch.
        /// </summary>
        Oscillation mWobblePitch = new Oscillation();

        /// <summary>
        /// Initializes a new instance of the <see cref="SolvoTra.ShiftingState"/> class.
        /// </summary>
        /// <param name="sim">Sim.</param>
        public ShiftingState(EngineSimulator sim)
        {
            mpSim = sim;
        }

        /// <summary>
        /// Init the specified upShift.
        /// </summary>
        /// <param name="upShift">If set to <c>true</c> up shift.</param>
        public void Init(bool upShift)
        {
            if (upShift)
            {
                meShiftingState = eShiftingState.eUpShiftingFall;
                
                // The fall glides output RPM from its current value to the simulator's incoming
                // RPM over UpShiftDuration, while load drops to 0 and volume settles to 1 within
                // 0.1 seconds.
                float StartRPM = mpSim.mUpdateParams.Rpm;
                mShiftingRPM.Init(mpSim.mSimulationOutputData.Rpm, StartRPM, mpSim.mEngineSimulationControlData.UpShiftDuration, Curve.eCurveType.CURVE_TYPE_LINEAR);
                mShiftingLoad.Init(mpSim.mSimulationOutputData.Load, 0.0f, 0.1f, Curve.eCurveType.CURVE_TYPE_LINEAR);
                mShiftingVolume.Init(mpSim.mSimulationOutputData.VolumeScale, 1.0f, 0.1f, Curve.eCurveType.CURVE_TYPE_LINEAR);

                // The visual RPM curve spans the fall and attack durations together, so the
                // displayed RPM moves in one ramp while the audible RPM dips and spikes.
                mShiftingVisualRPM.Init(mpSim.mSimulationOutputData.Rpm, StartRPM, mpSim.mEngineSimulationControlData.UpShiftDuration + mpSim.mEngineSimulationControlData.UpShiftAttackDuration, Curve.eCurveType.CURVE_TYPE_LINEAR);

                // Set for the whole upshift and cleared on each upshift exit; the downshift path
                // neither sets nor clears it.
                mpSim.mSimulationOutputData.DisableSmoothness = true;
            }
            else
            {
                meShiftingState = eShiftingState.eDownShiftRiseRev;
                
                // The downshift first revs to RPM 1.0 and full load over half of
                // DownShiftDuration; the other half is spent in the release phase.
                mShiftingRPM.Init(mpSim.mSimulationOutputData.Rpm, 1.0f, mpSim.mEngineSimulationControlData.DownShiftDuration / 2.0f, Curve.eCurveType.CURVE_TYPE_LINEAR);
                mShiftingLoad.Init(mpSim.mSimulationOutputData.Load, 1.0f, mpSim.mEngineSimulationControlData.DownShiftDuration / 2.0f, Curve.eCurveType.CURVE_TYPE_LINEAR);
                mShiftingVolume.Init(mpSim.mSimulationOutputData.VolumeScale, 1.0f, 0.1f, Curve.eCurveType.CURVE_TYPE_LINEAR);
            }
        }

        /// <summary>
        /// Update the specified updateParams and deltaTime.
        /// </summary>
        /// <param name="updateParams">Update parameters.</param>
        /// <param name="deltaTime">Delta time.</param>
        public void Update(EngineSimulationUpdateParams updateParams, float deltaTime)
        {
            switch (meShiftingState)
            {
                // Update only works after Init has chosen a phase; the none and max values, and
                // any other unlisted value, throw.
                case eShiftingState.eShiftingStateNone:
                default:
                    throw new Exception("Invalid State");
                case eShiftingState.eUpShiftingFall:
                    mpSim.mSimulationOutputData.Rpm        = mShiftingRPM.Update(deltaTime);
                    mpSim.mSimulationOutputData.Load       = mShiftingLoad.Update(deltaTime);
                    mpSim.mSimulationOutputData.VolumeScale = mShiftingVolume.Update(deltaTime);
                    // The visual RPM curve also receives the live input RPM each step, and it is
                    // not reinitialised when the phase changes, so it keeps running into the
                    // attack phase.
                    mpSim.mSimulationOutputData.VisualRPM = mShiftingVisualRPM.Update(deltaTime, updateParams.Rpm);
                    if (mShiftingRPM.IsFinished())
                    {
                        meShiftingState = eShiftingState.eUpShiftingAttack;
                      
                        float Rpm = updateParams.Rpm;
                        // With throttle above 0.3 the upshift gets an attack spike; at or below
                        // it, the shift ends as soon as the fall completes.
                        if (updateParams.Throttle > 0.3f)
                        {
                            // Starts the attack a fraction UpShiftAttackRPM of the way from the
                            // input RPM up to 1, then falls back to it: Rpm 0.6 and attack 0.25
                            // give 0.6 + 0.4 * 0.25 = 0.7, easing to 0.6 over
                            // UpShiftAttackDuration.
                            float StartRpm = ((1.0f - Rpm) * mpSim.mEngineSimulationControlData.UpShiftAttackRPM) + Rpm;
                            float Time = mpSim.mEngineSimulationControlData.UpShiftAttackDuration;
                            mShiftingRPM.Init(StartRpm, Rpm, Time, Curve.eCurveType.CURVE_TYPE_LINEAR);
                            // Load restarts from 0 after the fall; the attack phase then updates
                            // it with the live throttle as its second argument.
                            mShiftingLoad.Init(0.0f, mpSim.mSimulationOutputData.Load, mpSim.mEngineSimulationControlData.UpShiftAttackThrottleTime, Curve.eCurveType.CURVE_TYPE_LINEAR); 
                            // Volume jumps to UpShiftAttackVolumeSpike and decays back to 1 over
                            // the same time as the RPM spike.
                            mShiftingVolume.Init(mpSim.mEngineSimulationControlData.UpShiftAttackVolumeSpike, 1.0f, Time, Curve.eCurveType.CURVE_TYPE_LINEAR);

                            mWobbleVol.Init(mpSim.mEngineSimulationControlData.UpShiftWobbleVolAmp, mpSim.mEngineSimulationControlData.UpShiftWobbleVolFreq, mpSim.mEngineSimulationControlData.UpShiftWobbleDuration, 0.8f, 1.0f);
                            mWobblePitch.Init(mpSim.mEngineSimulationControlData.UpShiftWobblePitchAmp, mpSim.mEngineSimulationControlData.UpShiftWobblePitchFreq, mpSim.mEngineSimulationControlData.UpShiftWobbleDuration, 0.0f, 1.0f);
                        }
                        else
                        {
                            mpSim.mSimulationOutputData.DisableSmoothness = false;
                            meShiftingState = eShiftingState.eShiftingStateNone;
                            // Returning straight after ChangeState stops this state from running
                            // any more of its step once control has passed to the driving state.
                            mpSim.ChangeState(mpSim.mStates.mDrivingState);
                            return;
                        }
                    }
                    break;
                case eShiftingState.eUpShiftingAttack:
                    mpSim.mSimulationOutputData.Rpm        = mShiftingRPM.Update(deltaTime, updateParams.Rpm);
                    mpSim.mSimulationOutputData.Load       = mShiftingLoad.Update(deltaTime, updateParams.Throttle);
                    mpSim.mSimulationOutputData.VolumeScale = mShiftingVolume.Update(deltaTime);
                    mpSim.mSimulationOutputData.VisualRPM = mShiftingVisualRPM.Update(deltaTime, updateParams.Rpm);
                    if (mpSim.mEngineSimulationControlData.UpShiftWobbleEnabled)
                    {
                        // Wobble multiplies the RPM and volume already computed above, so it rides
                        // on top of the spike rather than replacing it.
                        mpSim.mSimulationOutputData.Rpm *= mWobblePitch.Update(deltaTime);
                        mpSim.mSimulationOutputData.VolumeScale *= mWobbleVol.Update(deltaTime);
                    }
                    if (mShiftingRPM.IsFinished())
                    {
                        // The attack ends only when the RPM spike is done and, if wobble is on,
                        // the pitch wobble has also finished; until then the finished RPM curve
                        // keeps being updated each step.
                        if (!mpSim.mEngineSimulationControlData.UpShiftWobbleEnabled || mWobblePitch.IsFinished())
                        {
                            mpSim.mSimulationOutputData.DisableSmoothness = false;
                            meShiftingState = eShiftingState.eShiftingStateNone;
                            mpSim.ChangeState(mpSim.mStates.mDrivingState);
                            return;
                        }
                    }
                    break;
                case eShiftingState.eDownShiftRiseRev:
                    mpSim.mSimulationOutputData.Rpm        = mShiftingRPM.Update(deltaTime);
                    mpSim.mSimulationOutputData.Load       = mShiftingLoad.Update(deltaTime);
                    // The volume curve set in Init is not restarted between the downshift phases,
                    // so it simply continues toward 1.
                    mpSim.mSimulationOutputData.VolumeScale = mShiftingVolume.Update(deltaTime);

                    if (mShiftingRPM.IsFinished())
                    {
                        meShiftingState = eShiftingState.eDownShiftRiseRelease;

                        float Rpm = updateParams.Rpm;
                        // The release starts from whatever RPM and load the rev phase reached and
                        // moves them to the input RPM and throttle captured at this moment.
                        mShiftingRPM.Init(mpSim.mSimulationOutputData.Rpm, Rpm, mpSim.mEngineSimulationControlData.DownShiftDuration / 2.0f, Curve.eCurveType.CURVE_TYPE_LINEAR);
                        mShiftingLoad.Init(mpSim.mSimulationOutputData.Load, updateParams.Throttle, mpSim.mEngineSimulationControlData.DownShiftDuration / 2.0f, Curve.eCurveType.CURVE_TYPE_LINEAR);
                    }
                    break;
                case eShiftingState.eDownShiftRiseRelease:
                    mpSim.mSimulationOutputData.Rpm        = mShiftingRPM.Update(deltaTime);
                    mpSim.mSimulationOutputData.Load       = mShiftingLoad.Update(deltaTime);
                    mpSim.mSimulationOutputData.VolumeScale = mShiftingVolume.Update(deltaTime);

                    if (mShiftingRPM.IsFinished())
                    {
                        meShiftingState = eShiftingState.eShiftingStateNone;
                        mpSim.ChangeState(mpSim.mStates.mDrivingState);
                        return;
                    }
                    break;
            }

        }
    }
}
