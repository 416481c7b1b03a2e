namespace SolvoTra
{
    /// <summary>
    /// Transmission and Gear-Clutch state are states of the simulation and form central control of the hsm. 
    /// </summary>
    public class States
    {
        /// <summary>
        /// The m driving state.
        /// </summary>
        public DrivingState mDrivingState;

        /// <summary>
        /// The m shifting state.
        /// </summary>
        public ShiftingState mShiftingState;

        /// <summary>
        /// The m gear clutch state.
        /// </summary>
        public FirstGearClutch mGearClutchState;

        /// <summary>
        /// Initializes a new instance of the <see cref="SolvoTra.States"/> class.
        /// </summary>
        /// <param name="sim">Sim.</param>
        public States(EngineSimulator sim)
        {
            // Each simulator owns one instance of every state. The states keep a back reference to
            // it, so their tweens persist between uses.
            mDrivingState = new DrivingState(sim);
            mShiftingState = new ShiftingState(sim);
            mGearClutchState = new FirstGearClutch(sim);
        }
    }

    /// <summary>
    /// Engine simulation. 
    /// </summary>
    public class EngineSimulator
    {
        /// <summary>
        /// The m next update parameters.
        /// </summary>
        public EngineSimulationUpdateParams mNextUpdateParams;
        
        /// <summary>
        /// The m update parameters.
        /// </summary>
        public EngineSimulationUpdateParams mUpdateParams;
        
        /// <summary>
        /// The m previous update parameters.
        /// </summary>
        public EngineSimulationUpdateParams mPreviousUpdateParams;

        /// <summary>
        /// The m states.
        /// </summary>
        public States mStates;
        
        /// <summary>
        /// meta info on if the pop should be playing.
        /// </summary>
        public bool PopShouldBePlaying;

        /// <summary>
        /// The m simulation output data.
        /// </summary>
        public SimulationOutputData mSimulationOutputData = SimulationOutputData.Default;

        /// <summary>
        /// The m engine simulation control data.
        /// </summary>
        public readonly EngineSimulationControlData mEngineSimulationControlData;
        
        float mElapsedTime;

        public readonly SolvoTra.IO.AccelDecelModelFileHeader File;

        IState pCurrentState;

        public EngineSimulator(SolvoTra.IO.AccelDecelModelFileHeader file)
        {
            this.File = file;
            this.mEngineSimulationControlData = file.mEngineSimulationControlData;
            this.mNextUpdateParams = new EngineSimulationUpdateParams();
            this.mUpdateParams = new EngineSimulationUpdateParams();
            this.mPreviousUpdateParams = new EngineSimulationUpdateParams();

            // Reset builds fresh state objects, which drops any shift or clutch in progress, and
            // starts in driving.
            Reset();
        }

        /// <summary>
        /// Changes the state.
        /// </summary>
        /// <param name="state">State.</param>
        public void ChangeState(IState state)
        {
            pCurrentState = state;
        }

        /// <summary>
        /// Reset this instance.
        /// </summary>
        void Reset()
        {
            mStates = new States(this);
            PopShouldBePlaying = false;
            mElapsedTime = 0.0f;
            this.ChangeState(this.mStates.mDrivingState);
        }

        /// <summary>
        /// Updates the parameters.
        /// </summary>
        /// <returns>The parameters.</returns>
        /// <param name="updateParams">Update parameters.</param>
        /// <param name="deltaTime">Delta time.</param>
        public AccelDecelModelUpdateParams Update(EngineSimulationUpdateParams updateParams, float deltaTime)
        {
            mNextUpdateParams = updateParams;
            mElapsedTime += deltaTime;

            // The previous params take last frame's value before the current ones are replaced, so
            // states can compare frames.
            mPreviousUpdateParams = mUpdateParams;
            mUpdateParams = mNextUpdateParams;

            // VisualRPM defaults to the RPM from the end of the last update. It is set before the
            // state runs so that a state writing its own value wins.
            mSimulationOutputData.VisualRPM = mSimulationOutputData.Rpm;

            // With no current state, the outputs keep their previous values and only the audio
            // params are rebuilt.
            if (pCurrentState != null)
            {
                pCurrentState.Update(mUpdateParams, deltaTime);
            }

            AccelDecelModelUpdateParams UpdateParams = AccelDecelModelUpdateParams.Default;
            // Volume is the default volume × the state's VolumeScale × the caller's volume.
            UpdateParams.Volume *= mSimulationOutputData.VolumeScale;
            UpdateParams.Volume *= mUpdateParams.Volume;
            UpdateParams.Load = mSimulationOutputData.Load;
            UpdateParams.DisableSmoothness = mSimulationOutputData.DisableSmoothness;

            float Min = File.AccelRamp.MinFrequency;
            float Max = File.AccelRamp.MaxFrequency;
            // Normalised RPM maps linearly onto the ramp's frequency range. For example, Min 30,
            // Max 130 and Rpm 0.5 give 80. RPM outside 0–1 extrapolates past the range.
            UpdateParams.Frequency = (Max - Min) * mSimulationOutputData.Rpm + Min;

            return UpdateParams;
        }
    }
}
