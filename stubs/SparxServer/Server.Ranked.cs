// Stand-in for the game's server: ranked races. Opponents are the seed's, in turn; the player's rank is their
// place by "rp" among all players; the elite event starts when asked (unit-test route) and is pushed.
using System;
using System.Text.Json.Nodes;

namespace SparxServer
{
    public sealed partial class Player
    {
        public long RankedStarted;
        public long EliteStarted;
        public int OpponentsFound;
        public JsonObject LastOpponent = new JsonObject();
    }

    public sealed partial class Server
    {
        [LoginData("ranked_events")]
        JsonNode RankedEvents(Player player)
        {
            JsonObject events = new JsonObject
            {
                ["ranked"] = new JsonObject { ["started"] = player.RankedStarted, ["last_opponent"] = player.LastOpponent.DeepClone() },
            };
            if (player.EliteStarted != 0)
            {
                events["elite"] = new JsonObject { ["started"] = player.EliteStarted, ["last_opponent"] = player.LastOpponent.DeepClone() };
            }
            return events;
        }

        // {carId, raceId} → the next opponent, with the player's rank and elite flag.
        [Route("GET", "/rankedraces/findRankedOpponent")]
        JsonNode FindRankedOpponent(Call call)
        {
            call.Required("carId");
            string raceId = call.Required("raceId");
            if (!Races().Exists(r => (string)r["ri"] == raceId)) throw new Refusal("no race " + raceId);
            JsonArray opponents = Seed["rankedOpponents"].AsArray();
            JsonObject opponent = opponents[call.Player.OpponentsFound++ % opponents.Count].DeepClone().AsObject();
            opponent["rnk"] = 1 + _players.FindAll(p => p.Resource("rp") > call.Player.Resource("rp")).Count;
            opponent["elite"] = call.Player.EliteStarted != 0;
            call.Player.LastOpponent = opponent.DeepClone().AsObject();
            return opponent;
        }

        [Route("POST", "/rankedraces/unittest-elite-user")]
        JsonNode UnitTestEliteUser(Call call)
        {
            call.Player.EliteStarted = Math.Max(DateTimeOffset.UtcNow.ToUnixTimeSeconds(), call.Player.RankedStarted + 1);
            JsonObject events = new JsonObject { ["ranked_events"] = RankedEvents(call.Player) };
            call.Player.Push("RankedRacesManager", "ranked-events-updated", events.DeepClone());
            return events;
        }
    }
}
