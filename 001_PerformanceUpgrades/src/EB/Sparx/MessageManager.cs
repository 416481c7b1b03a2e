using System;
using System.Collections;
using System.Collections.Generic;

namespace EB.Sparx
{
    /// <summary>
    /// The player's inbox, from the login data ("messages": [..]) and the server's "added" pushes
    /// ({message}); DataChanged fires whenever it changes. Reading a message and claiming its gift
    /// go through the server (/messages/read, /messages/claimGift).
    /// </summary>
    public class MessageManager : SubSystem
    {
        public List<MessengerMessage> Messages { get; private set; }

        public event EB.Action DataChanged;

        public MessageManager()
        {
            Messages = new List<MessengerMessage>();
        }

        public int NumUnread
        {
            get { return Messages.FindAll(message => !message.Read && message.IsValid).Count; }
        }

        public override void Connect()
        {
            Messages = new List<MessengerMessage>();
            foreach (object message in Dot.Array("messages", Hub.LoginManager.LoginData, new ArrayList()))
            {
                Messages.Add(Create(message as Hashtable));
            }
            State = SubSystemState.Connected;
            Changed();
        }

        public override void Disconnect(bool isLogout)
        {
            if (isLogout)
            {
                Messages = new List<MessengerMessage>();
            }
            State = SubSystemState.Disconnected;
        }

        public override void Async(string message, object payload)
        {
            if (message == "added")
            {
                Messages.Add(Create(Dot.Object("message", payload, new Hashtable())));
                Changed();
            }
        }

        /// <summary>Marks the message read; the callback gets null or the server's error.</summary>
        public void Read(MessengerMessage message, EB.Action<string> callback)
        {
            Request request = Hub.ApiEndPoint.Post("/messages/read");
            request.AddData("id", message.Id);
            Hub.ApiEndPoint.Service(request, response =>
            {
                if (response.sucessful)
                {
                    message.Read = true;
                    Changed();
                }
                if (callback != null)
                {
                    callback(response.sucessful ? null : response.error != null ? response.error.ToString() : "ID_UI_ERROR_UNKNOWN");
                }
            });
        }

        /// <summary>Claims a message's gift (its items are the player's then); the callback gets whether it was claimed.</summary>
        public void ClaimGift(PrizeBox gift, EB.Action<bool> callback)
        {
            Request request = Hub.ApiEndPoint.Post("/messages/claimGift");
            request.AddData("id", gift.Id);
            Hub.ApiEndPoint.Service(request, response =>
            {
                if (response.sucessful)
                {
                    gift.Claimed = true;
                    Changed();
                }
                if (callback != null)
                {
                    callback(response.sucessful);
                }
            });
        }

        /// <summary>The message as the game's class for its prefab (Prefab or Prefab + "Message", made from the data), else a plain one.</summary>
        static MessengerMessage Create(Hashtable data)
        {
            string prefab = Dot.String("prefab", data, string.Empty);
            foreach (string name in new[] { prefab, prefab + "Message" })
            {
                Type type = name.Length > 0 ? Type.GetType(name) : null;
                if (type != null && typeof(MessengerMessage).IsAssignableFrom(type) && type.GetConstructor(new[] { typeof(Hashtable) }) != null)
                {
                    return (MessengerMessage)Activator.CreateInstance(type, data);
                }
            }
            return new MessengerMessage(data);
        }

        void Changed()
        {
            if (DataChanged != null)
            {
                DataChanged();
            }
        }
    }
}
