// Stand-in for the game's server: tutorial progress, levels and level rewards, the player's counters, the server's tuning, the
// messages of the day, device performance profiles and bug reports (kept in memory with the player).
// A levelled resource's level is the number of the seed's thresholds ("levels") its amount has reached; a level's
// rewards are the seed's milestones of that category and level, granted when the level is first reported.
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace SparxServer
{
    public sealed partial class Player
    {
        public readonly Dictionary<string, long> Stats = new Dictionary<string, long>();
        public readonly List<JsonObject> BugReports = new List<JsonObject>();
        public readonly Dictionary<string, int> LevelsReported = new Dictionary<string, int>();
        // Tutorial id → state (0 not started, 1 running, 2 completed); a branch is "id/branch".
        public readonly Dictionary<string, int> Tutorials = new Dictionary<string, int>();
    }

    public sealed partial class Server
    {
        const int TutorialRunning = 1;
        const int TutorialCompleted = 2;

        [LoginData("tutorials")]
        JsonNode TutorialsLoginData(Player player)
        {
            JsonObject tutorials = new JsonObject();
            foreach (KeyValuePair<string, int> tutorial in player.Tutorials)
            {
                if (!tutorial.Key.Contains('/')) tutorials[tutorial.Key] = new JsonObject { ["state"] = tutorial.Value };
            }
            return tutorials;
        }

        // {id} → {id, state}: running, unless it was completed before.
        [Route("POST", "/tutorial/start")]
        JsonNode StartTutorial(Call call)
        {
            string id = call.Required("id");
            return Tutorial(id, StartTutorial(call.Player, id));
        }

        // {id, branch} → {id: branch, state}; the tutorial must have been started.
        [Route("POST", "/tutorial/branch")]
        JsonNode StartTutorialBranch(Call call)
        {
            string id = call.Required("id");
            string branch = call.Required("branch");
            if (!call.Player.Tutorials.ContainsKey(id)) throw new Refusal("tutorial " + id + " not started");
            return Tutorial(branch, StartTutorial(call.Player, id + "/" + branch));
        }

        // {id} → {id, state: completed}; its branches are completed with it.
        [Route("POST", "/tutorial/complete")]
        JsonNode CompleteTutorial(Call call)
        {
            string id = call.Required("id");
            foreach (string key in new List<string>(call.Player.Tutorials.Keys))
            {
                if (key.StartsWith(id + "/")) call.Player.Tutorials[key] = TutorialCompleted;
            }
            call.Player.Tutorials[id] = TutorialCompleted;
            return Tutorial(id, TutorialCompleted);
        }

        static int StartTutorial(Player player, string key)
        {
            int state;
            if (!player.Tutorials.TryGetValue(key, out state) || state != TutorialCompleted) state = TutorialRunning;
            player.Tutorials[key] = state;
            return state;
        }

        static JsonObject Tutorial(string id, int state)
        {
            return new JsonObject { ["id"] = id, ["state"] = state };
        }

        [LoginData("levelrewards")]
        JsonNode LevelRewardsStatusLoginData(Player player)
        {
            return LevelRewardsStatus(player);
        }

        // → {types: [{name, level, prev, next}], milestones: [{category, level, redeemer}], levelups: [{category,
        // level, rewards}] (the levels reached since the last answer, their resource rewards granted)}
        [Route("GET", "/levelrewards/status")]
        JsonNode LevelRewardsStatusRoute(Call call)
        {
            return LevelRewardsStatus(call.Player);
        }

        JsonObject LevelRewardsStatus(Player player)
        {
            JsonArray types = new JsonArray();
            JsonArray levelUps = new JsonArray();
            JsonArray milestones = Seed["levelMilestones"].AsArray();
            List<string> granted = new List<string>();
            foreach (KeyValuePair<string, JsonNode> category in Seed["levels"].AsObject())
            {
                JsonArray thresholds = category.Value.AsArray();
                int level = 0;
                while (level < thresholds.Count && player.Resource(category.Key) >= thresholds[level].GetValue<long>()) level++;
                types.Add(new JsonObject
                {
                    ["name"] = category.Key,
                    ["level"] = level,
                    ["prev"] = level > 0 ? thresholds[level - 1].GetValue<long>() : 0,
                    ["next"] = thresholds[level < thresholds.Count ? level : thresholds.Count - 1].GetValue<long>(),
                });

                int reported;
                if (!player.LevelsReported.TryGetValue(category.Key, out reported)) reported = level;
                for (int reached = reported + 1; reached <= level; reached++)
                {
                    JsonArray rewards = new JsonArray();
                    foreach (JsonNode milestone in milestones)
                    {
                        if ((string)milestone["category"] != category.Key || (int)milestone["level"] != reached) continue;
                        JsonObject redeemer = milestone["redeemer"].AsObject();
                        rewards.Add(redeemer.DeepClone());
                        if ((string)redeemer["t"] == "res")
                        {
                            string resource = (string)redeemer["n"];
                            player.Resources[resource] = player.Resource(resource) + (long)redeemer["q"];
                            granted.Add(resource);
                        }
                    }
                    levelUps.Add(new JsonObject { ["category"] = category.Key, ["level"] = reached, ["rewards"] = rewards });
                }
                player.LevelsReported[category.Key] = level;
            }
            if (granted.Count > 0) ResourcesChanged(player, granted.ToArray());
            return new JsonObject { ["types"] = types, ["milestones"] = milestones.DeepClone(), ["levelups"] = levelUps };
        }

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
