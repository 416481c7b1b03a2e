/*
 * Runs the engine simulator's per-frame driving logic. On a gear change it hands control to the
 * shifting state; otherwise it moves Load towards the throttle, passes the rpm through at full
 * volume scale, and decides whether the throttle-off pop should play. It also tracks idling, so
 * pressing the throttle after idling switches to the first-gear clutch state.
 */
using UnityEngine;

namespace SolvoTra
{
    public class DrivingState : IState
    {
        /// <summary>
        /// Passed to Clamp.Restrict as the plus and minus bound on Load for each Update call.
        /// </summary>
        private const float MAX_THROTTLE_PER_FRAME = 0.25f;

        private EngineSimulator mpSim;

        private float mThrottleOffElapsed;
        private float mIdleElapsed;

        private bool mbIdling;

        public DrivingState(EngineSimulator sim)
        {
            mpSim = sim;
            // Starting as idle with one unit of throttle-off time means a first frame with high
            // throttle moves straight to the clutch state.
            mbIdling = true;
            mThrottleOffElapsed = 1f;
        }

        public void Update(EngineSimulationUpdateParams updateParams, float deltaTime)
        {
            bool bUpShift = false;
            // A gear change takes priority, and the rest of the frame is skipped.
            if (GetShiftState(ref bUpShift))
            {
                mpSim.mStates.mShiftingState.Init(bUpShift);
                mpSim.ChangeState(mpSim.mStates.mShiftingState);
                return;
            }

            Clamp.Restrict(ref mpSim.mSimulationOutputData.Load, updateParams.Throttle, MAX_THROTTLE_PER_FRAME, -MAX_THROTTLE_PER_FRAME);
            mpSim.mSimulationOutputData.VolumeScale = 1f;
            mpSim.mSimulationOutputData.Rpm = updateParams.Rpm;

            mpSim.PopShouldBePlaying = false;
            // A throttle of exactly 0.3 counts as on here and resets the timer, yet it does not
            // trigger the clutch below.
            if (updateParams.Throttle < 0.3f)
            {
                mThrottleOffElapsed = mThrottleOffElapsed + deltaTime;
                // The pop is signalled for the first PopDuration of throttle-off time, which is
                // 0.7 by default, in the same units as deltaTime.
                if (mThrottleOffElapsed < mpSim.mEngineSimulationControlData.PopDuration)
                {
                    mpSim.PopShouldBePlaying = true;
                }
                else
                {
                    mpSim.PopShouldBePlaying = false;
                }
            }
            else
            {
                mThrottleOffElapsed = 0f;
            }

            // Idling needs an rpm below 0.05 and at least one unit of throttle-off time.
            if (mpSim.mUpdateParams.Rpm < 0.05f && mThrottleOffElapsed >= 1f)
            {
                mIdleElapsed = mIdleElapsed + deltaTime;
                mbIdling = true;
            }
            else
            {
                // Leaving idle with a throttle above 0.3 switches to the clutch state; the flags
                // below are still reset in the same call.
                if (mbIdling && updateParams.Throttle > 0.3f)
                {
                    mpSim.mStates.mGearClutchState.Init();
                    mpSim.ChangeState(mpSim.mStates.mGearClutchState);
                }
                mbIdling = false;
                mIdleElapsed = 0f;
            }
        }

        /// <summary>
        /// Compares this frame's gear with the previous one; upShift is written only when the
        /// method returns true.
        /// </summary>
        private bool GetShiftState(ref bool upShift)
        {            
            if (mpSim.mUpdateParams.Gear > mpSim.mPreviousUpdateParams.Gear)
            {
                upShift = true;
                return true;
            }

            if (mpSim.mUpdateParams.Gear < mpSim.mPreviousUpdateParams.Gear)
            {
                upShift = false;
                return true;
            }

            return false;
        }
    }
}
