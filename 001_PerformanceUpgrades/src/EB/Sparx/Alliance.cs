using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace EB.Sparx
{
    /// <summary>
    /// A crew as the server describes it: {aid, name, tag, msg, pubType, language, locale, country,
    /// data (the emblem), stats, members}. One object per crew id lives in the AlliancesDB and is
    /// updated in place whenever the server sends that crew again.
    /// </summary>
    public class Alliance
    {
        readonly AlliancesDB _db;
        string _pubType;
        string _country;

        public Id aid { get; private set; }
        public string name { get; private set; }
        public string tag { get; private set; }
        public string msg { get; private set; }
        public string language { get; private set; }
        public string locale { get; private set; }
        public Hashtable data { get; private set; }
        public Dictionary<string, AllianceStat> stats { get; private set; }
        public List<AllianceMember> members { get; private set; }

        public Alliance(AlliancesDB db, Hashtable source)
        {
            _db = db;
            Update(source);
        }

        public void Update(Hashtable source)
        {
            aid = new Id(Dot.Find("aid", source));
            name = Dot.String("name", source, string.Empty);
            tag = Dot.String("tag", source, string.Empty);
            msg = Dot.String("msg", source, string.Empty);
            _pubType = Dot.String("pubType", source, string.Empty);
            language = Dot.String("language", source, string.Empty);
            locale = Dot.String("locale", source, string.Empty);
            _country = Dot.String("country", source, string.Empty);
            data = Dot.Object("data", source, new Hashtable());
            stats = ReadStats(source);
            members = new List<AllianceMember>();
            foreach (object member in Dot.Array("members", source, new ArrayList()))
            {
                members.Add(new AllianceMember(member as Hashtable, _db));
            }
        }

        public int numMembers
        {
            get { return members.Count; }
        }

        /// <summary>The crew's country by name, in the player's language where the system knows it.</summary>
        public string localizedCountry
        {
            get
            {
                try
                {
                    return _country.Length > 0 ? new RegionInfo(_country).DisplayName : string.Empty;
                }
                catch (System.ArgumentException)
                {
                    return _country;
                }
            }
        }

        public bool IsPublic()
        {
            AlliancePubType pubType;
            return _db.config != null && _db.config.pubTypes.TryGetValue(_pubType, out pubType) && pubType.isPublic;
        }

        public AllianceMember GetLocalMember()
        {
            return members.Find(member => member.IsLocal());
        }

        /// <summary>The friendly name of the crew's chat room (see ChatManager.GetRoomByFriendlyName).</summary>
        public string GetChatRoomName()
        {
            return aid.ToString();
        }

        /// <summary>The friendly name of the crew's activity feed room.</summary>
        public string GetActivityRoomName()
        {
            return aid + "_activity";
        }

        /// <summary>A stat the server totals over the members, e.g. "stc" (street cred); defaultValue when it has none.</summary>
        public int GetAggregateStatInt(string stat, int defaultValue)
        {
            AllianceStat value;
            return stats.TryGetValue(stat, out value) ? value.intValue : defaultValue;
        }

        internal static Dictionary<string, AllianceStat> ReadStats(Hashtable source)
        {
            Dictionary<string, AllianceStat> result = new Dictionary<string, AllianceStat>();
            foreach (DictionaryEntry entry in Dot.Object("stats", source, new Hashtable()))
            {
                result[(string)entry.Key] = new AllianceStat(entry.Value);
            }
            return result;
        }
    }
}
