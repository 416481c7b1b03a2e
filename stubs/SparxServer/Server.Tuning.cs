// Stand-in for the game's server: car, visual-upgrade and part tuning, and the static car data. A tuning table's
// dbHash is the hash of its rows; a client that sends the current hash gets no rows.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace SparxServer
{
    public sealed partial class Server
    {
        [LoginData("carTuningData")]
        JsonNode CarTuningLoginData(Player player)
        {
            return Tuning("carTuning", null);
        }

        [LoginData("vuTuning")]
        JsonNode VuTuningLoginData(Player player)
        {
            return Tuning("vuTuning", null);
        }

        [LoginData("parts")]
        JsonNode PartsLoginData(Player player)
        {
            return new JsonObject { ["tuningData"] = FromSeed("partTuning") };
        }

        [LoginData("gachaCarInfo")]
        JsonNode GachaCarInfoLoginData(Player player)
        {
            return FromSeed("gachaCarInfo");
        }

        [Route("GET", "/performance_upgrades/carTuningData")]
        JsonNode CarTuningData(Call call)
        {
            return new JsonObject { ["result"] = Tuning("carTuning", call.String("dbHash")) };
        }

        [Route("GET", "/performance_upgrades/vuTuningData")]
        JsonNode VuTuningData(Call call)
        {
            return new JsonObject { ["result"] = Tuning("vuTuning", call.String("dbHash")) };
        }

        JsonObject Tuning(string key, string clientHash)
        {
            JsonNode rows = FromSeed(key);
            string hash = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(rows.ToJsonString()))).ToLowerInvariant();
            return new JsonObject { ["dbHash"] = hash, ["tuningData"] = hash == clientHash ? new JsonArray() : rows };
        }
    }
}
