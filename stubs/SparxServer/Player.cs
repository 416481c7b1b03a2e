// Stand-in for the game's server: what it keeps about one player (in memory only). Areas that need more add it in
// a partial file of their own.
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace SparxServer
{
    public sealed partial class Player
    {
        public long Id;
        public string DeviceId;
        public string Token;
        public string Name = string.Empty;
        public readonly HashSet<string> Nonces = new HashSet<string>();
        public readonly List<JsonObject> Pushes = new List<JsonObject>();
        public readonly Dictionary<string, long> Resources = new Dictionary<string, long>();

        public void Push(string to, string message, JsonNode payload)
        {
            Pushes.Add(new JsonObject { ["to"] = to, ["message"] = message, ["payload"] = payload });
        }

        public long Resource(string type)
        {
            long amount;
            return Resources.TryGetValue(type, out amount) ? amount : 0;
        }
    }
}
