using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace EB.Sparx
{
    /// <summary>
    /// A timed event as the server describes it: {id, type (the class it is read as), serverName,
    /// state, start, end (posix seconds), description {name, short, long, banner, cdn}, compType, unlocked,
    /// report (the player's own standing), topContenders, localContenders, totalContenders,
    /// rankedRanges (prizes by final rank), milestones (prizes by points), allianceJoinedBy (the
    /// latest a crew member may have joined to take part), subEvents}. The classes it is read as
    /// (e.g. TagMultiplierEvent, EliteEvent, FF7.CrewBattleEvent) derive from this one and are
    /// made from the same table.
    /// </summary>
    public class EventsEvent
    {
        /// <summary>Log what is read for each event.</summary>
        public static bool DebugLogging;

        /// <summary>Lifecycle, in order: the server's states and the banner's (Active).</summary>
        public enum EventState
        {
            Unavailable,
            Pending,
            READY,
            Ongoing,
            Active,
            COLLECTING_REWARDS,
            COMPLETE_PENDING,
            Complete,
            Closed,
            Finalized,
            Error,
        }

        public enum CompetitionType
        {
            Individual,
            CREW,
        }

        /// <summary>
        /// The event's texts, in the player's language, and its banner picture {banner, cdn}: a
        /// texture path, which is a full address when cdn names where it is served from.
        /// </summary>
        public class DescriptionInfo
        {
            public string Name { get; private set; }
            public string ShortDescription { get; private set; }
            public string LongDescription { get; private set; }
            public string Banner { get; private set; }
            public string CDN { get; private set; }

            public DescriptionInfo(Hashtable data)
            {
                Name = Dot.Loc("name", data, string.Empty);
                ShortDescription = Dot.Loc("short", data, string.Empty);
                LongDescription = Dot.Loc("long", data, string.Empty);
                Banner = Dot.String("banner", data, string.Empty);
                CDN = Dot.String("cdn", data, string.Empty);
            }
        }

        /// <summary>What the server updates of an event as it runs: its state and times.</summary>
        public class StateData
        {
            public EventState State { get; private set; }
            public int Start { get; private set; }
            public int End { get; private set; }

            public StateData(Hashtable data)
            {
                State = Dot.Enum("state", data, EventState.Unavailable);
                Start = Dot.Integer("start", data, 0);
                End = Dot.Integer("end", data, 0);
            }
        }

        /// <summary>A place on a leaderboard: {r: rank (0 for none yet), s: score}.</summary>
        public class LeaderboardRank
        {
            public int Rank { get; private set; }
            public int Score { get; private set; }

            public LeaderboardRank(Hashtable data)
            {
                Rank = Dot.Integer("r", data, 0);
                Score = Dot.Integer("s", data, 0);
            }
        }

        /// <summary>
        /// A contender on a leaderboard, a player or a crew: {r, s, _id, n: name, tag}. Source is
        /// the table it was read from.
        /// </summary>
        public class CompetitorRank : LeaderboardRank
        {
            public Id UserID { get; private set; }
            public string Name { get; private set; }
            public string Tag { get; private set; }
            public Hashtable Source { get; private set; }

            public CompetitorRank(Hashtable data) : base(data)
            {
                object id = Dot.Find("_id", data);
                UserID = id as Id ?? new Id(id);
                Name = Dot.String("n", data, string.Empty);
                Tag = Dot.String("tag", data, string.Empty);
                Source = data;
            }

            /// <summary>The local player, or for a crew leaderboard the player's crew.</summary>
            public bool IsLocalPlayer
            {
                get
                {
                    Hub hub = Hub.Instance;
                    if (hub == null || !UserID.IsValid)
                    {
                        return false;
                    }
                    Alliance crew = hub.AlliancesManager != null ? hub.AlliancesManager.DB.currentAlliance : null;
                    return UserID == hub.LoginManager.LocalUserId || (crew != null && UserID == crew.aid);
                }
            }
        }

        /// <summary>A crew member's points towards a crew event: {id, score}.</summary>
        public class CompetitorContribution
        {
            public Id id { get; private set; }
            public int score { get; private set; }

            public CompetitorContribution(Hashtable data)
            {
                id = new Id(Dot.Find("id", data));
                score = Dot.Integer("score", data, 0);
            }
        }

        /// <summary>The player's (or crew's) own standing: Reported once it has scored, with the members' contributions.</summary>
        public class ScoreReport : CompetitorRank
        {
            public bool Reported { get; private set; }
            public List<CompetitorContribution> Contributions { get; private set; }

            public ScoreReport(Hashtable data) : base(data)
            {
                Reported = Dot.Bool("reported", data, false);
                Contributions = Dot.List<CompetitorContribution>("contributions", data, new List<CompetitorContribution>());
            }
        }

        /// <summary>The prizes for final ranks: {group, ranges: [{min, max, prizes}]}.</summary>
        public class RankedRangesInfo
        {
            public class RankedRange
            {
                public int Min { get; private set; }
                public int Max { get; private set; }
                public List<RedeemerItem> Prizes { get; private set; }

                public RankedRange(Hashtable data)
                {
                    Min = Dot.Integer("min", data, 0);
                    Max = Dot.Integer("max", data, Min);
                    Prizes = Dot.List<RedeemerItem>("prizes", data, new List<RedeemerItem>());
                }
            }

            public string Group { get; private set; }
            public List<RankedRange> RankedRanges { get; private set; }

            public RankedRangesInfo(Hashtable data)
            {
                Group = Dot.String("group", data, string.Empty);
                RankedRanges = Dot.List<RankedRange>("ranges", data, new List<RankedRange>());
            }
        }

        /// <summary>The prizes for points reached: {group, milestones: [{points, prizes, status, claimUrl}]}.</summary>
        public class MilestoneInfo
        {
            /// <summary>One step: reached at Points; claimed through the server path ClaimUrl (empty until it can be).</summary>
            public class Milestone : IComparable
            {
                public enum MilestoneStatus
                {
                    UNCLAIMED,
                    CLAIMED,
                }

                public int Points { get; private set; }
                public List<RedeemerItem> Prizes { get; private set; }
                public MilestoneStatus Status { get; internal set; }
                public string ClaimUrl { get; private set; }
                internal string EventId { get; set; }

                public Milestone(Hashtable data)
                {
                    Points = Dot.Integer("points", data, 0);
                    Prizes = Dot.List<RedeemerItem>("prizes", data, new List<RedeemerItem>());
                    Status = Dot.Enum("status", data, MilestoneStatus.UNCLAIMED);
                    ClaimUrl = Dot.String("claimUrl", data, string.Empty);
                }

                /// <summary>By points, the lowest first.</summary>
                public int CompareTo(object obj)
                {
                    Milestone other = obj as Milestone;
                    return other == null ? 1 : Points.CompareTo(other.Points);
                }

                public override string ToString()
                {
                    return "Milestone " + Points + " " + Status + " (" + Prizes.Count + " prizes)";
                }
            }

            public string Group { get; private set; }
            public List<Milestone> Milestones { get; private set; }

            public MilestoneInfo(Hashtable data, string eventId)
            {
                Group = Dot.String("group", data, string.Empty);
                Milestones = Dot.List<Milestone>("milestones", data, new List<Milestone>());
                foreach (Milestone milestone in Milestones)
                {
                    milestone.EventId = eventId;
                }
            }
        }

        readonly StateData _state;
        readonly List<EventsEvent> _subEvents = new List<EventsEvent>();

        public string Id { get; private set; }
        public string Type { get; private set; }
        public string ServerName { get; private set; }
        public DescriptionInfo Description { get; private set; }
        public CompetitionType CompType { get; private set; }
        public bool Unlocked { get; private set; }
        public ScoreReport Report { get; private set; }
        public List<CompetitorRank> TopContenders { get; private set; }
        public List<CompetitorRank> LocalContenders { get; private set; }
        public int TotalContenders { get; private set; }
        public RankedRangesInfo RankedRanges { get; private set; }
        public MilestoneInfo Milestones { get; private set; }
        public int AllianceMembershipJoinedByTime { get; private set; }

        public EventsEvent(Hashtable data)
        {
            Id = Dot.String("id", data, string.Empty);
            Type = Dot.String("type", data, GetType().Name);
            ServerName = Dot.String("serverName", data, Id);
            _state = new StateData(data);
            Description = new DescriptionInfo(Dot.Object("description", data, new Hashtable()));
            CompType = Dot.Enum("compType", data, CompetitionType.Individual);
            Unlocked = Dot.Bool("unlocked", data, true);
            Report = new ScoreReport(Dot.Object("report", data, new Hashtable()));
            TopContenders = Dot.List<CompetitorRank>("topContenders", data, new List<CompetitorRank>());
            LocalContenders = Dot.List<CompetitorRank>("localContenders", data, new List<CompetitorRank>());
            TotalContenders = Dot.Integer("totalContenders", data, TopContenders.Count);
            RankedRanges = new RankedRangesInfo(Dot.Object("rankedRanges", data, new Hashtable()));
            Milestones = new MilestoneInfo(Dot.Object("milestones", data, new Hashtable()), Id);
            AllianceMembershipJoinedByTime = Dot.Integer("allianceJoinedBy", data, 0);
            foreach (object sub in Dot.Array("subEvents", data, new ArrayList()))
            {
                EventsEvent subEvent = Create(sub as Hashtable);
                if (subEvent != null)
                {
                    _subEvents.Add(subEvent);
                }
            }
            if (DebugLogging)
            {
                Debug.Log("EventsEvent {0} ({1}): {2} {3}..{4}", Id, Type, State, Start, End);
            }
        }

        public EventState State
        {
            get { return _state.State; }
        }

        public int Start
        {
            get { return _state.Start; }
        }

        public int End
        {
            get { return _state.End; }
        }

        public List<T> GetSubEvents<T>() where T : EventsEvent
        {
            return _subEvents.OfType<T>().ToList();
        }

        /// <summary>The event as the class its type names (an EventsEvent subclass made from the table); null for a type the game has no class for.</summary>
        internal static EventsEvent Create(Hashtable data)
        {
            string typeName = Dot.String("type", data, string.Empty);
            foreach (Type type in typeof(EventsEvent).Assembly.GetTypes())
            {
                if (type.Name == typeName && typeof(EventsEvent).IsAssignableFrom(type) && type.GetConstructor(new[] { typeof(Hashtable) }) != null)
                {
                    return (EventsEvent)Activator.CreateInstance(type, data);
                }
            }
            return null;
        }
    }
}
