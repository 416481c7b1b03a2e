using System.Collections;
using System.Collections.Generic;

namespace EB.Sparx
{
    /// <summary>
    /// The messages of the day: RefreshNow asks the server for them (GET /motd/list) and raises
    /// DataChanged once they are in. A message is a table {id, title, body, image, cta, car}.
    /// </summary>
    public class MOTDManager : SubSystem
    {
        public event EB.Action DataChanged;

        public List<Hashtable> Messages { get; private set; }

        public MOTDManager()
        {
            Messages = new List<Hashtable>();
        }

        public override void Connect()
        {
            State = SubSystemState.Connected;
        }

        public override void Disconnect(bool isLogout)
        {
            State = SubSystemState.Disconnected;
        }

        public override void Async(string message, object payload)
        {
        }

        public void RefreshNow()
        {
            Hub.ApiEndPoint.Service(Hub.ApiEndPoint.Get("/motd/list"), response =>
            {
                if (!response.sucessful)
                {
                    EB.Debug.LogWarning("MOTD refresh failed: " + response.error);
                    return;
                }
                Messages = new List<Hashtable>();
                foreach (object message in Dot.Array("messages", response.hashtable, new ArrayList()))
                {
                    Hashtable table = message as Hashtable;
                    if (table != null)
                    {
                        Messages.Add(table);
                    }
                }
                if (DataChanged != null)
                {
                    DataChanged();
                }
            });
        }
    }
}
