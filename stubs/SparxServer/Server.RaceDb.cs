// Stand-in for the game's server: the race database. Story races are raced in the seed's order (only the first
// one not yet won is open); the other races are always open. Chapters are counted from the player's wins.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace SparxServer
{
    public sealed partial class Player
    {
        // race id → won (a race once won stays won)
        public readonly Dictionary<string, bool> CompletedRaces = new Dictionary<string, bool>();
    }

    public sealed partial class Server
    {
        [LoginData("nextRaces")]
        JsonNode NextRacesLoginData(Player player)
        {
            return new JsonObject
            {
                ["raceData"] = OpenRaces(player),
                ["chapterData"] = Chapters(player),
                ["simMultipliers"] = FromSeed("simMultipliers"),
            };
        }

        [Route("GET", "/racedb/nextRaces")]
        JsonNode NextRaces(Call call)
        {
            return new JsonObject { ["raceData"] = OpenRaces(call.Player, call.String("category")) };
        }

        [Route("GET", "/racedb/allRaces")]
        JsonNode AllRaces(Call call)
        {
            return new JsonObject { ["raceData"] = FromSeed("races") };
        }

        // {raceIds: JSON list} → {result: [won or lost once, for each id]}
        [Route("GET", "/racedb/IsRaceCompleted")]
        JsonNode IsRaceCompleted(Call call)
        {
            JsonArray ids = JsonNode.Parse(call.Required("raceIds")) as JsonArray;
            if (ids == null) throw new Refusal("raceIds is not a list");
            JsonArray result = new JsonArray();
            foreach (JsonNode id in ids)
            {
                result.Add(call.Player.CompletedRaces.ContainsKey((string)id));
            }
            return new JsonObject { ["result"] = result };
        }

        [Route("GET", "/racedb/completedRaces")]
        JsonNode CompletedRaces(Call call)
        {
            JsonArray completed = new JsonArray();
            foreach (KeyValuePair<string, bool> race in call.Player.CompletedRaces)
            {
                completed.Add(new JsonObject { ["ri"] = race.Key, ["won"] = race.Value });
            }
            return new JsonObject { ["completedRaces"] = completed };
        }

        // {id, won, raceTimes, raceBonusMultiplier, carId} → the race's win or loss rewards (times the multiplier),
        // added to the player's resources (and pushed to the client), and the races and chapters now open (the client is
        // told to fetch them).
        [Route("POST", "/racedb/raceCompleted")]
        JsonNode RaceCompleted(Call call)
        {
            string raceId = call.Required("id");
            call.Required("carId");
            JsonObject race = Races().Find(r => (string)r["ri"] == raceId);
            if (race == null || !IsOpen(call.Player, race)) throw new Refusal("race not open: " + raceId);
            bool won = call.Bool("won", false);
            double multiplier = call.Number("raceBonusMultiplier", 1);
            if (multiplier <= 0) throw new Refusal("bad raceBonusMultiplier");

            bool wonBefore;
            call.Player.CompletedRaces.TryGetValue(raceId, out wonBefore);
            call.Player.CompletedRaces[raceId] = won || wonBefore;
            string result = won ? "twn" : "tls";
            call.Player.Stats[result] = call.Player.Stats.GetValueOrDefault(result) + 1;

            JsonObject rewards = new JsonObject
            {
                ["xp"] = Reward(call.Player, "xp", race, won ? "xw" : "xl", multiplier),
                ["up"] = Reward(call.Player, "up", race, won ? "upw" : "upl", multiplier),
                ["sc"] = Reward(call.Player, "sc", race, won ? "scw" : "scl", multiplier),
                ["hc"] = won ? Reward(call.Player, "hc", race, "hc", 1) : 0,
            };
            ResourcesChanged(call.Player, "xp", "up", "sc", "hc");
            call.Player.Push("RaceDBManager", "fetch", new JsonObject());
            return new JsonObject
            {
                ["raceRewards"] = rewards,
                ["chapterData"] = Chapters(call.Player),
                ["raceData"] = OpenRaces(call.Player),
            };
        }

        static long Reward(Player player, string resource, JsonObject race, string field, double multiplier)
        {
            JsonNode value = race[field];
            long amount = value == null ? 0 : (long)(value.GetValue<double>() * multiplier);
            player.Resources[resource] = player.Resource(resource) + amount;
            return amount;
        }

        List<JsonObject> Races()
        {
            return Seed["races"].AsArray().ToList().ConvertAll(r => r.AsObject());
        }

        static string Category(JsonObject race)
        {
            return ((string)race["rc"]).ToLowerInvariant();
        }

        JsonObject NextStoryRace(Player player)
        {
            bool won;
            return Races().Find(r => Category(r) == "story" && !(player.CompletedRaces.TryGetValue((string)r["ri"], out won) && won));
        }

        bool IsOpen(Player player, JsonObject race)
        {
            return Category(race) != "story" || race == NextStoryRace(player);
        }

        // The open races (of the category, if one is given).
        JsonArray OpenRaces(Player player, string category = null)
        {
            return new JsonArray(Races().FindAll(r => IsOpen(player, r) && (category == null || Category(r) == category)).ConvertAll(r => r.DeepClone()).ToArray());
        }

        // The seed's chapters with count (races), num (races won) and status: completed when all are won,
        // started when it holds the next story race, otherwise locked.
        JsonArray Chapters(Player player)
        {
            JsonObject next = NextStoryRace(player);
            JsonArray chapters = FromSeed("chapters").AsArray();
            foreach (JsonNode chapter in chapters)
            {
                int count = 0, won = 0;
                bool holdsNext = false;
                foreach (JsonNode info in chapter["raceInfos"].AsArray())
                {
                    string raceId = (string)info["name"];
                    bool raceWon;
                    count++;
                    if (player.CompletedRaces.TryGetValue(raceId, out raceWon) && raceWon) won++;
                    if (next != null && (string)next["ri"] == raceId) holdsNext = true;
                }
                chapter["count"] = count;
                chapter["num"] = won;
                chapter["status"] = won == count ? "completed" : holdsNext ? "started" : "locked";
            }
            return chapters;
        }
    }
}
