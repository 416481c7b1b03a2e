namespace SolvoTra
{
    /// <summary>
    /// A state of the <see cref="EngineSimulator"/>; it writes the simulator's output data and may
    /// hand over to another state.
    /// </summary>
    public interface IState
    {
        void Update(EngineSimulationUpdateParams updateParams, float deltaTime);
    }
}
