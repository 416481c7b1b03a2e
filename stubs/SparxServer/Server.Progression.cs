// Stand-in for the game's server: the player's counters, the server's tuning, the messages of the day, device
// performance profiles and bug reports (kept in memory with the player).
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace SparxServer
{
    public sealed partial class Player
    {
        public readonly Dictionary<string, long> Stats = new Dictionary<string, long>();
        public readonly List<JsonObject> BugReports = new List<JsonObject>();
    }

    public sealed partial class Server
    {
        [LoginData("stats")]
        JsonNode StatsLoginData(Player player)
        {
            JsonObject stats = new JsonObject();
            foreach (KeyValuePair<string, long> stat in player.Stats)
            {
                stats[stat.Key] = stat.Value;
            }
            return stats;
        }

        [LoginData("tuningData")]
        JsonNode TuningLoginData(Player player)
        {
            return FromSeed("tuningData");
        }

        [Route("GET", "/motd/list")]
        JsonNode MotdList(Call call)
        {
            return new JsonObject { ["messages"] = FromSeed("motd") };
        }

        // {device, cpu, gpu, forceHighMem} → the seed's profile for the device (or its GPU), else the default one.
        [Route("GET", "/performance/profile")]
        JsonNode PerformanceProfile(Call call)
        {
            JsonObject profiles = Seed["performanceProfiles"].AsObject();
            string name = "default";
            foreach (string key in new[] { call.String("gpu"), call.String("device") })
            {
                if (!string.IsNullOrEmpty(key) && profiles.ContainsKey(key)) name = key;
            }
            JsonObject profile = profiles[name].DeepClone().AsObject();
            profile["name"] = name;
            if (call.Bool("forceHighMem", false)) profile["lowMemory"] = false;
            return profile;
        }

        // {reason, log} → {count: the player's reports so far}
        [Route("POST", "/bugreport/log")]
        JsonNode BugReportLog(Call call)
        {
            call.Player.BugReports.Add(new JsonObject { ["reason"] = call.String("reason") ?? string.Empty, ["log"] = call.String("log") ?? string.Empty });
            return new JsonObject { ["count"] = call.Player.BugReports.Count };
        }
    }
}
