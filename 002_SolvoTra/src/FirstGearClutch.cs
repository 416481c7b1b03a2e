namespace SolvoTra
{
    using System;

    /// <summary>
    /// First gear clutch.
    /// </summary>
    public class FirstGearClutch : IState
    {
        /// <summary>
        /// The simulation.
        /// </summary>
        EngineSimulator mpSim;    

        /// <summary>
        /// Enum that contains meta information on the clutch state.
        /// </summary>
        private enum ClutchState
        {
            Rev,
            Merge
        }

        /// <summary>
        /// The clutch state.
        /// </summary>
        ClutchState meClutchState;

        /// <summary>
        /// The clutch RPM.
        /// </summary>
        Interpolation mClutchRPM = new Interpolation();

        /// <summary>
        /// The clutch load.
        /// </summary>
        Interpolation mClutchLoad = new Interpolation();

        /// <summary>
        /// Initializes a new instance of the <see cref="SolvoTra.FirstGearClutch"/> class.
        /// </summary>
        /// <param name="sim">Sim.</param>
        public FirstGearClutch(EngineSimulator sim)
        {
            mpSim = sim;

            // The constructor and every Init start in Rev.
            meClutchState = ClutchState.Rev;
        }

        /// <summary>
        /// Init this instance.
        /// </summary>
        public void Init()
        {
            // In Rev, RPM rises toward ClutchRPMSpike on an S curve, and load rises to full over
            // the same duration.
            mClutchRPM.Init(mpSim.mSimulationOutputData.Rpm, mpSim.mEngineSimulationControlData.ClutchRPMSpike, mpSim.mEngineSimulationControlData.ClutchRPMSpikeDuration, Curve.eCurveType.CURVE_TYPE_S_CURVE);
            mClutchLoad.Init(mpSim.mSimulationOutputData.Load, 1.0f, mpSim.mEngineSimulationControlData.ClutchRPMSpikeDuration, Curve.eCurveType.CURVE_TYPE_LINEAR);
            meClutchState = ClutchState.Rev;
        }

        /// <summary>
        /// Update the specified updateParams and deltaTime.
        /// </summary>
        /// <param name="updateParams">Update parameters.</param>
        /// <param name="deltaTime">Delta time.</param>
        public void Update(EngineSimulationUpdateParams updateParams, float deltaTime)
        {
            switch (meClutchState)
            {
                case ClutchState.Rev:
                    mpSim.mSimulationOutputData.Rpm = mClutchRPM.Update(deltaTime);
                    mpSim.mSimulationOutputData.Load = mClutchLoad.Update(deltaTime);
                    // Easing off below 0.2 throttle ends the rev early and merges straight away.
                    if (updateParams.Throttle < 0.2f)
                    {
                        meClutchState = ClutchState.Merge;

                        // The merge time shrinks as the physics RPM nears the spike. For example,
                        // spike 0.8, Rpm 0.2 and a 1.0 s duration give a Percentage of 0.75 and a
                        // Time of 0.75 s.
                        float Percentage = (mpSim.mEngineSimulationControlData.ClutchRPMSpike - updateParams.Rpm) / (mpSim.mEngineSimulationControlData.ClutchRPMSpike);
                        float Time = Utils.Lerp(0.0f, mpSim.mEngineSimulationControlData.ClutchRPMSpikeDuration, Percentage);
                        mClutchRPM.Init(mpSim.mSimulationOutputData.Rpm, updateParams.Rpm, Time, Curve.eCurveType.CURVE_TYPE_S_CURVE);
                    }
                    else if (mClutchRPM.IsFinished())
                    {
                        meClutchState = ClutchState.Merge;
                        mClutchRPM.Init(mpSim.mSimulationOutputData.Rpm, updateParams.Rpm, mpSim.mEngineSimulationControlData.ClutchRPMMergeTime, Curve.eCurveType.CURVE_TYPE_S_CURVE);
                    }
                    break;
                case ClutchState.Merge:
                    // During the merge, load tracks the throttle directly instead of being
                    // interpolated.
                    mpSim.mSimulationOutputData.Load = updateParams.Throttle;
                    mpSim.mSimulationOutputData.Rpm = mClutchRPM.Update(deltaTime, updateParams.Rpm);
                    if (mClutchRPM.IsFinished())
                    {
                        // meClutchState stays at Merge after the handover until Init resets it.
                        mpSim.ChangeState(mpSim.mStates.mDrivingState);
                    }
                    break;
            }
        }
    }
}
