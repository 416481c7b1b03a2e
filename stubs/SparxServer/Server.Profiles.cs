// Stand-in for the game's server: players' public profiles {uid, name, aid, tag, alliance, gameData: {title}, stats,
// resources: {maxcars}}, the stats counted from what the server keeps: car (cars owned), twn / tls (race results won / lost, counted as reported),
// stc (street cred, a resource).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace SparxServer
{
    public sealed partial class Server
    {
        // {uid} → {profile}
        [Route("GET", "/profiles/get")]
        JsonNode GetProfile(Call call)
        {
            long uid = (long)call.Number("uid", 0);
            Player player = _players.Find(p => p.Id == uid);
            if (player == null) throw new Refusal("no_user");
            return new JsonObject { ["profile"] = ProfileData(player) };
        }

        // {uids: [..]} → {profiles}: those that exist.
        [Route("GET", "/profiles/bulk")]
        JsonNode GetProfiles(Call call)
        {
            JsonArray uids = call.Data["uids"] as JsonArray ?? new JsonArray();
            JsonArray profiles = new JsonArray();
            foreach (JsonNode uid in uids)
            {
                Player player = _players.Find(p => p.Id == (long)uid);
                if (player != null) profiles.Add(ProfileData(player));
            }
            return new JsonObject { ["profiles"] = profiles };
        }

        // {name, max} → {profiles} of named players whose name contains the text (any case).
        [Route("GET", "/profiles/find")]
        JsonNode FindProfiles(Call call)
        {
            string name = (call.String("name") ?? string.Empty).Trim();
            if (name.Length < (int)Seed["profileSearchMinLength"]) throw new Refusal("name_min_search_len");
            int max = (int)call.Number("max", 10);
            var found = _players.Where(p => p.Name.Length > 0 && p.Name.Contains(name, StringComparison.OrdinalIgnoreCase)).Take(max);
            return new JsonObject { ["profiles"] = new JsonArray(found.Select(p => (JsonNode)ProfileData(p)).ToArray()) };
        }

        JsonObject ProfileData(Player player)
        {
            return new JsonObject
            {
                ["uid"] = player.Id, ["name"] = player.Name,
                ["aid"] = player.Crew == null ? 0 : player.Crew.Id, ["tag"] = player.Crew == null ? string.Empty : player.Crew.Tag,
                ["alliance"] = CrewData(player.Crew),
                ["gameData"] = new JsonObject { ["title"] = player.Title },
                ["stats"] = new JsonObject
                {
                    ["car"] = player.Cars.Count, ["stc"] = player.Resource("stc"),
                    ["twn"] = player.Stats.GetValueOrDefault("twn"), ["tls"] = player.Stats.GetValueOrDefault("tls"),
                },
                ["resources"] = new JsonObject { ["maxcars"] = player.Resource("maxcars") },
            };
        }
    }
}
