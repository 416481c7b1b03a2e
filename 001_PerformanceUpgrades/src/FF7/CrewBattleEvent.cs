using System.Collections;
using System.Collections.Generic;
using EB;
using EB.Sparx;

namespace FF7
{
    /// <summary>
    /// A crew battle: crews race for points in a run of cities (its sub-events), each city open for
    /// some days with a set of races a day. Besides the event's own fields a city has {name,
    /// subEventName, eliteCar, firstDayStart, lastDayFinish, races: [{start, end, races: [{name,
    /// uid, classReq}]}]}. At the end the top ranks move a crew up a bracket and the bottom ones
    /// down ("ebk" in the crew's stats).
    /// </summary>
    public class CrewBattleEvent : EventsEvent
    {
        public const int CrewBattleLeaderboardNumContedersToDisplay = 10;
        public const int CrewBattleLeaderboardTotalContenders = 20;
        /// <summary>Ranks up to this one move up a bracket.</summary>
        public const int CrewBattleMinRankForIncreaseBracket = 3;
        /// <summary>Ranks below this one move down a bracket.</summary>
        public const int CrewBattleMinRankForDecreaseBracket = 17;

        public enum RaceStatus
        {
            Invalid,
            Pending,
            Active,
            Finished,
        }

        /// <summary>One race of a city: the race's id in the RaceDB, its id for this event, the car class it takes.</summary>
        public class RaceMetaData
        {
            public string Name { get; private set; }
            public string UniqueId { get; private set; }
            public int ClassReq { get; private set; }

            public RaceMetaData(Hashtable data)
            {
                Name = Dot.String("name", data, string.Empty);
                UniqueId = Dot.String("uid", data, Name);
                ClassReq = Dot.Integer("classReq", data, 0);
            }
        }

        /// <summary>The races a city runs from Start to End (one day).</summary>
        public class ActiveRaces
        {
            public int Start { get; private set; }
            public int End { get; private set; }
            public List<RaceMetaData> Races { get; private set; }

            public ActiveRaces(Hashtable data)
            {
                Start = Dot.Integer("start", data, 0);
                End = Dot.Integer("end", data, 0);
                Races = Dot.List<RaceMetaData>("races", data, new List<RaceMetaData>());
            }
        }

        /// <summary>A city of the battle (a sub-event). SelectedRaceIndex is the screen's choice, -1 for none.</summary>
        public class City : CrewBattleEvent
        {
            public string Name { get; private set; }
            public string SubEventName { get; private set; }
            public string EliteCar { get; private set; }
            public int FirstDayStartTime { get; private set; }
            public int LastDayFinishTime { get; private set; }
            public List<ActiveRaces> Races { get; private set; }
            public int SelectedRaceIndex { get; set; }

            public City(Hashtable data) : base(data)
            {
                Name = Dot.String("name", data, string.Empty);
                SubEventName = Dot.String("subEventName", data, Id);
                EliteCar = Dot.String("eliteCar", data, string.Empty);
                FirstDayStartTime = Dot.Integer("firstDayStart", data, Start);
                LastDayFinishTime = Dot.Integer("lastDayFinish", data, End);
                Races = Dot.List<ActiveRaces>("races", data, new List<ActiveRaces>());
                SelectedRaceIndex = -1;
            }

            /// <summary>The city's name ("ID_LOCATION_" + name, as the race screens label a race's city).</summary>
            public string LocalizedName
            {
                get { return Localizer.GetString("ID_LOCATION_" + Name.ToUpper()); }
            }

            /// <summary>The city's sub-event by its full name.</summary>
            public string LocalizedFullName
            {
                get { return Description.Name.Length > 0 ? Description.Name : LocalizedName; }
            }

            public RaceStatus CityStatus()
            {
                if (Races.Count == 0)
                {
                    return RaceStatus.Invalid;
                }
                int now = Time.Now;
                return now < FirstDayStartTime ? RaceStatus.Pending : now >= LastDayFinishTime ? RaceStatus.Finished : RaceStatus.Active;
            }
        }

        public List<City> Cities { get; private set; }

        public CrewBattleEvent(Hashtable data) : base(data)
        {
            Cities = GetSubEvents<City>();
        }

        /// <summary>An event the server runs (not unavailable or in error).</summary>
        public bool IsValid
        {
            get { return !string.IsNullOrEmpty(Id) && State != EventState.Unavailable && State != EventState.Error; }
        }

        /// <summary>Announced but not started yet.</summary>
        public bool IsPendingCrewBattleEvent
        {
            get { return State == EventState.Pending || Time.Now < Start; }
        }

        /// <summary>The crew battles; with activeOnly those valid and running now.</summary>
        public static IEnumerable<CrewBattleEvent> GetCrewBattleEvents(bool activeOnly)
        {
            List<CrewBattleEvent> events = Hub.Instance.EventsManager.GetAllEvents<CrewBattleEvent>();
            int now = Time.Now;
            return activeOnly ? events.FindAll(ev => ev.IsValid && ev.Start <= now && now < ev.End) : events;
        }

        /// <summary>The crew battles by start time; those over already only with includeFinished.</summary>
        public static List<CrewBattleEvent> GetMainEvents(bool includeFinished)
        {
            List<CrewBattleEvent> events = Hub.Instance.EventsManager.GetAllEvents<CrewBattleEvent>();
            int now = Time.Now;
            events = events.FindAll(ev => includeFinished || now < ev.End);
            events.Sort((a, b) => a.Start.CompareTo(b.Start));
            return events;
        }

        /// <summary>The player's crew's bracket ("ebk" in its stats); empty without a crew.</summary>
        public static string GetCrewBracket()
        {
            Alliance crew = Hub.Instance.AlliancesManager.DB.currentAlliance;
            AllianceStat bracket;
            return crew != null && crew.stats.TryGetValue("ebk", out bracket) ? bracket.stringValue : string.Empty;
        }

        /// <summary>How a day's races of the city stand now; raceIndex is that day's place in the city's races (-1 if not there).</summary>
        public static RaceStatus RaceCityActive(City city, string cityName, ActiveRaces activeRaces, out int raceIndex)
        {
            raceIndex = city != null ? city.Races.IndexOf(activeRaces) : -1;
            if (raceIndex < 0 || (!string.IsNullOrEmpty(cityName) && cityName != city.Name))
            {
                return RaceStatus.Invalid;
            }
            int now = Time.Now;
            return now < activeRaces.Start ? RaceStatus.Pending : now >= activeRaces.End ? RaceStatus.Finished : RaceStatus.Active;
        }
    }
}
