// Stand-in for the game's server: guest login on a device id, the player's name, the support page link.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json.Nodes;

namespace SparxServer
{
    public sealed partial class Server
    {
        long _lastPlayerId;

        // {deviceId} → the login data: the user, a new session token, the server's settings and one key per
        // [LoginData] method. A device seen for the first time gets a new player.
        [Route("POST", "/user/login", Anonymous = true)]
        JsonNode Login(Call call)
        {
            string deviceId = call.Required("deviceId");
            Player player = _players.Find(p => p.DeviceId == deviceId);
            if (player == null)
            {
                player = new Player { Id = ++_lastPlayerId, DeviceId = deviceId };
                foreach (KeyValuePair<string, JsonNode> entry in Seed["startResources"].AsObject())
                {
                    player.Resources[entry.Key] = entry.Value.GetValue<long>();
                }
                player.RankedStarted = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                GiveStartCars(player);
                _players.Add(player);
            }
            player.Token = Guid.NewGuid().ToString("N");
            call.Player = player;

            JsonObject reply = new JsonObject
            {
                ["user"] = UserData(player),
                ["stoken"] = player.Token,
                ["serverTag"] = FromSeed("serverTag"),
                ["assignUnique"] = FromSeed("assignUnique"),
            };
            foreach (KeyValuePair<string, MethodInfo> key in _loginData)
            {
                reply[key.Key] = Invoke(key.Value, player);
            }
            return reply;
        }

        // {name, unique} → {user}. With unique the name gets the first free "#NNNN" postfix; without it a taken
        // name is refused.
        [Route("POST", "/user/setName")]
        JsonNode SetName(Call call)
        {
            string name = (call.String("name") ?? string.Empty).Trim();
            if (name.Length == 0 || name.Contains('#')) throw new Refusal("invalid name");
            if (call.Bool("unique", false))
            {
                string baseName = name;
                long n = call.Player.Id % 10000;
                do
                {
                    name = baseName + "#" + n.ToString("D4");
                    n = (n + 1) % 10000;
                }
                while (NameTaken(name, call.Player));
            }
            else if (NameTaken(name, call.Player))
            {
                throw new Refusal("name taken");
            }
            call.Player.Name = name;
            return new JsonObject { ["user"] = UserData(call.Player) };
        }

        [Route("GET", "/user/supportUrl")]
        JsonNode SupportUrl(Call call)
        {
            return new JsonObject { ["url"] = Url + "support?user=" + call.Player.Id };
        }

        bool NameTaken(string name, Player asking)
        {
            return _players.Exists(p => p != asking && string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        static JsonObject UserData(Player player)
        {
            return new JsonObject { ["id"] = player.Id, ["name"] = player.Name };
        }
    }
}
