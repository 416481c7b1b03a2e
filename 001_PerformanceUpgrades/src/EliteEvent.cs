using System.Collections;

/// <summary>The elite ranked event: the best ranked racers race on for rank prizes.</summary>
public class EliteEvent : EB.Sparx.EventsEvent
{
    public EliteEvent(Hashtable data) : base(data)
    {
    }
}
