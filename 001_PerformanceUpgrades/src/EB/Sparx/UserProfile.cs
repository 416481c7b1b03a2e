/*
 * The constructor parses one profile reply into read-only properties. The nested alliance table is
 * handed to the AlliancesDB, and stats, levels and resources are wrapped so callers read them
 * through getters with defaults. The fetch time is taken once at construction, so staleness counts
 * from parsing. IsLocal compares against the Hub's logged-in user.
 */
using System.Collections;
using System.Collections.Generic;

namespace EB.Sparx
{
    /// <summary>
    /// A player's public profile: {uid, name, aid, tag, alliance, gameData (e.g. "title"), stats
    /// (e.g. "car", "twn", "tls", "stc"), levelRewards ({type: level}), resources ({name:
    /// amount})}. It goes stale StaleSeconds after it was fetched.
    /// </summary>
    public class UserProfile
    {
        public const int StaleSeconds = 60;

        readonly Hashtable _stats;
        readonly int _fetched;

        public Id uid { get; private set; }
        public string name { get; private set; }
        public string tag { get; private set; }
        public Id aid { get; private set; }
        public Alliance alliance { get; private set; }
        public Hashtable gameData { get; private set; }
        public Levels levelRewards { get; private set; }
        public Resources resources { get; private set; }

        public UserProfile(Hashtable data, AlliancesDB alliances)
        {
            uid = new Id(Dot.Find("uid", data));
            name = Dot.String("name", data, string.Empty);
            tag = Dot.String("tag", data, string.Empty);
            aid = new Id(Dot.Find("aid", data));
            // The profile holds whatever alliances.Store returns for the table, or for null when
            // the reply has no "alliance".
            alliance = alliances.Store(Dot.Object("alliance", data, null));
            gameData = Dot.Object("gameData", data, new Hashtable());
            _stats = Dot.Object("stats", data, new Hashtable());
            Hashtable levels = Dot.Object("levelRewards", data, null);
            // levelRewards stays null when the reply lacks it, so callers must check it before
            // GetLevel. gameData, stats and resources instead default to empty tables.
            levelRewards = levels != null ? new Levels(levels) : null;
            resources = new Resources(Dot.Object("resources", data, new Hashtable()));
            // Example: a profile fetched at 1000 is fresh through 1059 and stale from 1060, since
            // IsStale uses >= StaleSeconds.
            _fetched = Time.Now;
        }

        public int GetIntStat(string key, int defaultValue)
        {
            return Dot.Integer(key, _stats, defaultValue);
        }

        public float GetFloatStat(string key, float defaultValue)
        {
            return Dot.Single(key, _stats, defaultValue);
        }

        public bool IsValid()
        {
            return uid.IsValid;
        }

        public bool IsLocal()
        {
            // With no Hub instance this returns false rather than throwing.
            return Hub.Instance != null && uid == Hub.Instance.LoginManager.LocalUserId;
        }

        public bool IsStale()
        {
            return Time.Now - _fetched >= StaleSeconds;
        }

        /// <summary>The player's level of each level-reward type (e.g. "rp").</summary>
        public class Levels
        {
            readonly Hashtable _levels;

            public Levels(Hashtable levels)
            {
                _levels = levels;
            }

            public int GetLevel(string type)
            {
                // A type missing from the table counts as level 1, not 0.
                return Dot.Integer(type, _levels, 1);
            }
        }

        /// <summary>The player's resources the profile shows (e.g. "maxcars").</summary>
        public class Resources
        {
            readonly Hashtable _amounts;

            public Resources(Hashtable amounts)
            {
                _amounts = amounts;
            }

            public long GetAmount(string resource)
            {
                // A resource missing from the table reads as 0.
                return Dot.Integer(resource, _amounts, 0);
            }
        }
    }
}
