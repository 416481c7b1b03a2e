namespace EB.Sparx
{
    /// <summary>What ChatManager tells its Listener: chat switched on or off, connected or not, a room's list changed, a room joined or left (by room name).</summary>
    public interface ChatListener
    {
        void OnChatEnabled(bool enabled);
        void OnConnected();
        void OnDisconnected(string error);
        void OnUpdated(string channel);
        void OnJoin(string channel);
        void OnLeave(string channel);
    }
}
