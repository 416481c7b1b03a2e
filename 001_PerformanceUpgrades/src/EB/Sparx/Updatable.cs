namespace EB.Sparx
{
    /// <summary>
    /// A subsystem the Hub ticks once a frame: while connected, and also while offline when
    /// UpdateOffline is true.
    /// </summary>
    public interface Updatable
    {
        bool UpdateOffline { get; }

        void Update();
    }
}
