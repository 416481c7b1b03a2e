/*
 * The states a SubSystem reports; SaveLoadManager stays Connecting while it loads.
 */
namespace EB.Sparx
{
    public enum SubSystemState
    {
        Disconnected,
        Connecting,
        Connected
    }
}
