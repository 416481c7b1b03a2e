using System.Collections;
using System.Collections.Generic;

namespace EB.Sparx
{
    /// <summary>
    /// A mission-points event, for players or for crews, with its call to action ("cta"), its how-to
    /// lines ("how") and, for crews, whether the player joined their crew in time to take part
    /// ("eligible", as the server judges it against AllianceMembershipJoinedByTime).
    /// </summary>
    public class TagMultiplierEvent : EventsEvent
    {
        readonly bool _eligible;

        public string CallToActionScheme { get; private set; }
        public List<string> HowDesc { get; private set; }

        public TagMultiplierEvent(Hashtable data) : base(data)
        {
            CallToActionScheme = Dot.String("cta", data, string.Empty);
            HowDesc = new List<string>();
            foreach (object line in Dot.Array("how", data, new ArrayList()))
            {
                HowDesc.Add(line as string);
            }
            _eligible = Dot.Bool("eligible", data, true);
        }

        /// <summary>The crew (crew true) or players' event running now; null when there is none.</summary>
        public static TagMultiplierEvent GetActiveEvent(bool crew)
        {
            foreach (TagMultiplierEvent ev in Hub.Instance.EventsManager.GetAllEvents<TagMultiplierEvent>())
            {
                if ((ev.CompType == CompetitionType.CREW) == crew && ev.State != EventState.Unavailable && ev.Start <= EB.Time.Now && EB.Time.Now < ev.End)
                {
                    return ev;
                }
            }
            return null;
        }

        public bool IsPlayerEligible()
        {
            return _eligible;
        }
    }
}
