using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace EB.Sparx
{
    /// <summary>
    /// The events running for the player, from the login data ("events": [..]), a refresh (GET
    /// /events/refresh) or the server's "updated" push ({events}); each is read as the class its
    /// type names. Claiming a milestone posts to its ClaimUrl.
    /// </summary>
    public class EventsManager : SubSystem
    {
        List<EventsEvent> _events = new List<EventsEvent>();

        public override void Connect()
        {
            Read(Dot.Array("events", Hub.LoginManager.LoginData, new ArrayList()));
            State = SubSystemState.Connected;
        }

        public override void Disconnect(bool isLogout)
        {
            if (isLogout)
            {
                _events = new List<EventsEvent>();
            }
            State = SubSystemState.Disconnected;
        }

        public override void Async(string message, object payload)
        {
            if (message == "updated")
            {
                Read(Dot.Array("events", payload, new ArrayList()));
            }
        }

        public List<T> GetAllEvents<T>() where T : EventsEvent
        {
            return _events.OfType<T>().ToList();
        }

        /// <summary>Reads the events anew; the callback gets whether that worked.</summary>
        public void Refresh(EB.Action<bool> callback)
        {
            Hub.ApiEndPoint.Service(Hub.ApiEndPoint.Get("/events/refresh"), response => Done(response, callback));
        }

        /// <summary>Claims the milestone's prizes (the events come back with it claimed); the callback gets whether that worked.</summary>
        public void ClaimMilestone(EventsEvent.MilestoneInfo.Milestone milestone, EB.Action<bool> callback)
        {
            Request request = Hub.ApiEndPoint.Post(milestone.ClaimUrl);
            request.AddData("event", milestone.EventId);
            request.AddData("points", milestone.Points);
            Hub.ApiEndPoint.Service(request, response =>
            {
                if (response.sucessful)
                {
                    milestone.Status = EventsEvent.MilestoneInfo.Milestone.MilestoneStatus.CLAIMED;
                }
                Done(response, callback);
            });
        }

        void Done(Response response, EB.Action<bool> callback)
        {
            if (response.sucessful)
            {
                Read(Dot.Array("events", response.result, new ArrayList()));
            }
            if (callback != null)
            {
                callback(response.sucessful);
            }
        }

        void Read(ArrayList events)
        {
            List<EventsEvent> read = new List<EventsEvent>();
            foreach (object data in events)
            {
                EventsEvent ev = EventsEvent.Create(data as Hashtable);
                if (ev != null)
                {
                    read.Add(ev);
                }
            }
            _events = read;
        }
    }
}
