// Stand-in for the game's server: what it keeps about one player (in memory, and saved in the data folder when the
// server has one). Areas that need more add it in a partial file of their own.
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using System.Threading;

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

        // How a player is saved: its public fields, read back into the same fields. Its links to other players and
        // crews and its timers are not its own data and are left out.
        public static readonly JsonSerializerOptions Saved = new JsonSerializerOptions
        {
            IncludeFields = true,
            PreferredObjectCreationHandling = JsonObjectCreationHandling.Populate,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { LeaveOutLinks } },
        };

        static void LeaveOutLinks(JsonTypeInfo type)
        {
            if (type.Kind != JsonTypeInfoKind.Object) return;
            for (int i = type.Properties.Count - 1; i >= 0; i--)
            {
                Type field = type.Properties[i].PropertyType;
                if (field == typeof(Player) || field == typeof(List<Player>) || field == typeof(Crew) || field == typeof(Timer)) type.Properties.RemoveAt(i);
            }
        }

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
