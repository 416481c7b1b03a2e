using System.Collections;

namespace EB.Sparx
{
    /// <summary>The elite ranked event: the best ranked racers race on for rank prizes.</summary>
    public class EliteEvent : EventsEvent
    {
        public EliteEvent(Hashtable data) : base(data)
        {
        }
    }
}
