// Stand-in for the game's server: timed events, the seed's "events" with their times given in seconds from the server's
// start. An event's state follows the clock (Pending before its start, Ongoing until its end,
// Complete after). Points are kept per player and event (the unit-test route adds them); a crew event ranks crews by
// their members' points, an individual one ranks players. A milestone reached and not yet claimed has the claim path;
// claiming it grants its prizes. Each event is read by the client as the class its "type" names.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace SparxServer
{
    public sealed partial class Player
    {
        public readonly Dictionary<string, long> EventPoints = new Dictionary<string, long>();
        public readonly HashSet<string> ClaimedMilestones = new HashSet<string>();
    }

    public sealed partial class Server
    {
        const string ClaimMilestonePath = "/events/claimMilestone";
        readonly long _eventsEpoch = Now;

        [LoginData("events")]
        JsonNode EventsLoginData(Player player)
        {
            return Events(player);
        }

        [Route("GET", "/events/refresh")]
        JsonNode RefreshEvents(Call call)
        {
            return new JsonObject { ["events"] = Events(call.Player) };
        }

        // {event, points} → {events}
        [Route("POST", ClaimMilestonePath)]
        JsonNode ClaimMilestone(Call call)
        {
            string id = call.Required("event");
            long points = (long)call.Number("points", 0);
            JsonNode ev = FindEvent(id);
            JsonNode milestone = ev == null || ev["milestones"] == null ? null : ev["milestones"]["milestones"].AsArray().FirstOrDefault(m => (long)m["points"] == points);
            if (milestone == null) throw new Refusal("no_milestone");
            string key = id + ":" + points;
            if (call.Player.ClaimedMilestones.Contains(key)) throw new Refusal("claimed");
            if (Points(call.Player, id) < points) throw new Refusal("not_reached");
            return Transact(call.Player, granted =>
            {
                foreach (JsonNode prize in milestone["prizes"].AsArray()) Grant(call.Player, prize.AsObject(), 1, granted);
                call.Player.ClaimedMilestones.Add(key);
                return new JsonObject { ["events"] = Events(call.Player) };
            });
        }

        // {event, score} → {events}: points for the player in that event (or city).
        [Route("POST", "/events/unittest-add-score")]
        JsonNode UnitTestAddEventScore(Call call)
        {
            string id = call.Required("event");
            if (FindEvent(id) == null) throw new Refusal("no_event");
            call.Player.EventPoints[id] = Points(call.Player, id) + (long)call.Number("score", 0);
            return new JsonObject { ["events"] = Events(call.Player) };
        }

        JsonArray Events(Player player)
        {
            return new JsonArray(Seed["events"].AsArray().Select(e => (JsonNode)EventData(e, player)).ToArray());
        }

        // The event (or a city of one) with this id in the seed.
        JsonNode FindEvent(string id)
        {
            foreach (JsonNode ev in Seed["events"].AsArray())
            {
                if ((string)ev["id"] == id) return ev;
                JsonNode sub = ev["subEvents"] == null ? null : ev["subEvents"].AsArray().FirstOrDefault(s => (string)s["id"] == id);
                if (sub != null) return sub;
            }
            return null;
        }

        static long Points(Player player, string eventId)
        {
            long points;
            return player.EventPoints.TryGetValue(eventId, out points) ? points : 0;
        }

        JsonObject EventData(JsonNode seeded, Player player)
        {
            JsonObject ev = seeded.DeepClone().AsObject();
            string id = (string)ev["id"];
            long start = _eventsEpoch + (long)ev["start"], end = _eventsEpoch + (long)ev["end"];
            ev["start"] = start;
            ev["end"] = end;
            ev["state"] = Now < start ? "Pending" : Now < end ? "Ongoing" : "Complete";
            bool crew = (string)ev["compType"] == "crew";
            List<JsonObject> board = crew ? CrewBoard(id) : PlayerBoard(id);
            ev["topContenders"] = new JsonArray(board.Take(20).Select(c => c.DeepClone()).ToArray());
            ev["totalContenders"] = board.Count;
            long ownId = crew ? (player.Crew == null ? 0 : player.Crew.Id) : player.Id;
            JsonObject report = board.FirstOrDefault(c => (long)c["_id"] == ownId);
            report = report == null ? new JsonObject() : report.DeepClone().AsObject();
            report["reported"] = report["s"] != null && (long)report["s"] > 0;
            if (crew && player.Crew != null)
            {
                report["contributions"] = new JsonArray(player.Crew.Members.Where(m => Points(m.Player, id) > 0)
                    .Select(m => (JsonNode)new JsonObject { ["id"] = m.Player.Id, ["score"] = Points(m.Player, id) }).ToArray());
            }
            ev["report"] = report;
            ev["localContenders"] = new JsonArray(board.Where(c => player.Friends.Any(f => (long)c["_id"] == f.Id)).Select(c => c.DeepClone()).ToArray());
            if (crew) ev["allianceJoinedBy"] = start;
            if (ev["milestones"] != null)
            {
                long points = Points(player, id);
                foreach (JsonNode milestone in ev["milestones"]["milestones"].AsArray())
                {
                    bool claimed = player.ClaimedMilestones.Contains(id + ":" + (long)milestone["points"]);
                    milestone["status"] = claimed ? "CLAIMED" : "UNCLAIMED";
                    milestone["claimUrl"] = !claimed && points >= (long)milestone["points"] ? ClaimMilestonePath : string.Empty;
                }
            }
            if (ev["races"] != null)
            {
                foreach (JsonNode day in ev["races"].AsArray())
                {
                    day["start"] = _eventsEpoch + (long)day["start"];
                    day["end"] = _eventsEpoch + (long)day["end"];
                }
                ev["firstDayStart"] = ev["races"].AsArray().Min(d => (long)d["start"]);
                ev["lastDayFinish"] = ev["races"].AsArray().Max(d => (long)d["end"]);
            }
            if (ev["subEvents"] != null)
            {
                ev["subEvents"] = new JsonArray(seeded["subEvents"].AsArray().Select(s => (JsonNode)EventData(s, player)).ToArray());
            }
            return ev;
        }

        // Crews by their members' points in the event, the most first: {r, s, _id, n, tag}.
        List<JsonObject> CrewBoard(string eventId)
        {
            var scored = Crews.Select(c => new { Crew = c, Points = c.Members.Sum(m => Points(m.Player, eventId)) }).OrderByDescending(c => c.Points).ToList();
            return scored.Select((c, i) => new JsonObject { ["r"] = i + 1, ["s"] = c.Points, ["_id"] = c.Crew.Id, ["n"] = c.Crew.Name, ["tag"] = c.Crew.Tag }).ToList();
        }

        // Players with points in the event, the most first.
        List<JsonObject> PlayerBoard(string eventId)
        {
            var scored = _players.Where(p => Points(p, eventId) > 0).OrderByDescending(p => Points(p, eventId)).ToList();
            return scored.Select((p, i) => new JsonObject { ["r"] = i + 1, ["s"] = Points(p, eventId), ["_id"] = p.Id, ["n"] = p.Name, ["tag"] = p.Crew == null ? string.Empty : p.Crew.Tag }).ToList();
        }
    }
}
