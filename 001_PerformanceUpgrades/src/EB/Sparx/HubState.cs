/*
 * States of Hub.State: Disconnected at start, Connecting during login, Connected after.
 */
namespace EB.Sparx
{
    public enum HubState
    {
        Disconnected,
        Connecting,
        Connected
    }
}
