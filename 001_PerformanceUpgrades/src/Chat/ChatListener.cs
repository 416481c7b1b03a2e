/*
 * Fans the ChatManager's callbacks out to every registered chat panel through one static instance.
 * Each Register, when the Hub and its ChatManager exist, sets that instance as the manager's
 * listener, and each event method forwards to the panels in registration order. Every loop runs
 * over a ToArray copy, so a panel can register or unregister from inside a callback without
 * breaking the iteration.
 */
using System.Collections.Generic;
using EB.Sparx;

namespace Chat
{
    /// <summary>
    /// Hands the chat manager's news to every chat panel that registered: the game's one listener
    /// of the ChatManager, which it becomes when a panel registers.
    /// </summary>
    public class ChatListener : EB.Sparx.ChatListener
    {
        static readonly ChatListener _instance = new ChatListener();

        readonly List<EB.Sparx.ChatListener> _listeners = new List<EB.Sparx.ChatListener>();

        public static ChatListener Instance
        {
            get { return _instance; }
        }

        public void Register(EB.Sparx.ChatListener listener)
        {
            // Repeated on each registration, so a panel registering after the ChatManager appears
            // still hooks it up.
            if (Hub.Instance != null && Hub.Instance.ChatManager != null)
            {
                Hub.Instance.ChatManager.Listener = this;
            }
            // A duplicate registration is ignored, so a panel gets each event once.
            if (!_listeners.Contains(listener))
            {
                _listeners.Add(listener);
            }
        }

        public void Unregister(EB.Sparx.ChatListener listener)
        {
            // Removing a panel that never registered does nothing.
            _listeners.Remove(listener);
        }

        public void OnChatEnabled(bool enabled)
        {
            foreach (EB.Sparx.ChatListener listener in _listeners.ToArray())
            {
                listener.OnChatEnabled(enabled);
            }
        }

        public void OnConnected()
        {
            foreach (EB.Sparx.ChatListener listener in _listeners.ToArray())
            {
                listener.OnConnected();
            }
        }

        public void OnDisconnected(string error)
        {
            foreach (EB.Sparx.ChatListener listener in _listeners.ToArray())
            {
                listener.OnDisconnected(error);
            }
        }

        public void OnUpdated(string channel)
        {
            foreach (EB.Sparx.ChatListener listener in _listeners.ToArray())
            {
                listener.OnUpdated(channel);
            }
        }

        public void OnJoin(string channel)
        {
            foreach (EB.Sparx.ChatListener listener in _listeners.ToArray())
            {
                listener.OnJoin(channel);
            }
        }

        public void OnLeave(string channel)
        {
            foreach (EB.Sparx.ChatListener listener in _listeners.ToArray())
            {
                listener.OnLeave(channel);
            }
        }
    }
}
