/*
 * Fetches other players' profiles from the server and caches each one by id, so later look-ups can
 * skip the request. Every profile the server returns passes through Keep, which replaces any older
 * cache entry for that id. Callbacks get ErrorOf's string, which is null on success. Logging out
 * drops the cache and the search results, but a plain disconnect keeps them.
 */
using System.Collections;
using System.Collections.Generic;

namespace EB.Sparx
{
    /// <summary>
    /// Other players' profiles, fetched from the server (/profiles/get, /profiles/bulk,
    /// /profiles/find) and kept by id. Callbacks get the server's error (null on success) and the
    /// profiles.
    /// </summary>
    public class UserProfileManager : SubSystem
    {
        /// <summary>The shortest name a player search takes.</summary>
        public static int name_min_search_len = 3;

        /// <summary>
        /// Holds the newest profile per player: Keep overwrites an entry, while Drop and logout
        /// remove entries.
        /// </summary>
        readonly Dictionary<Id, UserProfile> _cache = new Dictionary<Id, UserProfile>();

        public List<UserProfile> searchResults { get; private set; }

        public UserProfileManager()
        {
            searchResults = new List<UserProfile>();
        }

        public override void Connect()
        {
            State = SubSystemState.Connected;
        }

        public override void Disconnect(bool isLogout)
        {
            if (isLogout)
            {
                _cache.Clear();
                // Assigns a new list rather than calling Clear, so a list already handed to a
                // FindProfiles callback keeps its contents.
                searchResults = new List<UserProfile>();
            }
            State = SubSystemState.Disconnected;
        }

        public override void Async(string message, object payload)
        {
        }

        public UserProfile GetCachedProfile(Id uid)
        {
            UserProfile profile;
            // Does no staleness check, so callers decide whether an old entry will do.
            return _cache.TryGetValue(uid, out profile) ? profile : null;
        }

        /// <summary>Drops the player's cached profile (the local player's once renamed); the next GetProfile fetches it.</summary>
        public void Drop(Id uid)
        {
            _cache.Remove(uid);
        }

        /// <summary>The player's profile; with allowStale a cached one (however old) is good enough.</summary>
        public void GetProfile(Id uid, bool allowStale, EB.Action<string, UserProfile> callback)
        {
            UserProfile cached = GetCachedProfile(uid);
            // Answers from the cache only when the entry exists and is either fresh or allowStale
            // is set. A stale entry with allowStale false goes to the server.
            if (cached != null && (allowStale || !cached.IsStale()))
            {
                callback(null, cached);
                return;
            }
            Request request = Hub.ApiEndPoint.Get("/profiles/get");
            request.AddData("uid", uid.Value);
            Hub.ApiEndPoint.Service(request, response =>
            {
                // On failure the callback gets a null profile, and the cache keeps whatever it
                // already had.
                UserProfile profile = response.sucessful ? Keep(Dot.Object("profile", response.result, new Hashtable())) : null;
                callback(ErrorOf(response), profile);
            });
        }

        /// <summary>The profiles of these players by id value; with allowStale the cached ones are not fetched again.</summary>
        public void GetProfilesBulk(List<Id> uids, bool allowStale, EB.Action<string, Dictionary<long, UserProfile>> callback)
        {
            // Filled now with the cache hits and later with the server's profiles, so the callback
            // sees both.
            Dictionary<long, UserProfile> profiles = new Dictionary<long, UserProfile>();
            ArrayList wanted = new ArrayList();
            foreach (Id uid in uids)
            {
                UserProfile cached = GetCachedProfile(uid);
                if (cached != null && (allowStale || !cached.IsStale()))
                {
                    profiles[uid.Value] = cached;
                }
                else
                {
                    wanted.Add(uid.Value);
                }
            }
            // For example, take uids 1, 2 and 3, with 1 cached and fresh, 2 stale, 3 missing, and
            // allowStale false. Then profiles holds 1 and wanted is [2, 3]. Had all three been
            // hits, the callback would run at once with no request.
            if (wanted.Count == 0)
            {
                callback(null, profiles);
                return;
            }
            Request request = Hub.ApiEndPoint.Get("/profiles/bulk");
            request.AddData("uids", wanted);
            Hub.ApiEndPoint.Service(request, response =>
            {
                foreach (object data in Dot.Array("profiles", response.result, new ArrayList()))
                {
                    UserProfile profile = Keep(data as Hashtable);
                    // Keyed by the uid in the returned data, so a returned profile replaces a
                    // cached one with the same id.
                    profiles[profile.uid.Value] = profile;
                }
                callback(ErrorOf(response), profiles);
            });
        }

        /// <summary>Players whose name contains the text, at most max; they are searchResults then.</summary>
        public void FindProfiles(string name, int max, EB.Action<string, List<UserProfile>> callback)
        {
            Request request = Hub.ApiEndPoint.Get("/profiles/find");
            request.AddData("name", name);
            request.AddData("max", max);
            Hub.ApiEndPoint.Service(request, response =>
            {
                if (response.sucessful)
                {
                    List<UserProfile> found = new List<UserProfile>();
                    foreach (object data in Dot.Array("profiles", response.result, new ArrayList()))
                    {
                        found.Add(Keep(data as Hashtable));
                    }
                    // Replaced only on success, so a failed search leaves the previous results and
                    // the callback gets null.
                    searchResults = found;
                }
                callback(ErrorOf(response), response.sucessful ? searchResults : null);
            });
        }

        UserProfile Keep(Hashtable data)
        {
            UserProfile profile = new UserProfile(data, Hub.AlliancesManager.DB);
            _cache[profile.uid] = profile;
            return profile;
        }

        static string ErrorOf(Response response)
        {
            // Gives the server's error text when the response carries one, and otherwise the
            // fallback key.
            return response.sucessful ? null : response.error != null ? response.error.ToString() : "ID_UI_ERROR_UNKNOWN";
        }
    }
}
