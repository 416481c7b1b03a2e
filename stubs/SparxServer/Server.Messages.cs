// Stand-in for the game's server: the player's inbox. A message is {id, title, subject, shortSubject, body, prefab
// (the popup it opens, e.g. "BasicMessage"), image, cta, ctaLabel, ctaButton, ts, exp (0 for never), read, gift};
// a gift is a box of redeemer items {id, from, items, claimed} the player gets on claiming it. A new
// player finds the seed's "messages". Push: MessageManager "added" {message}.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace SparxServer
{
    public sealed partial class Player
    {
        public readonly List<JsonObject> Messages = new List<JsonObject>();
        public bool SeedMessagesGiven;
    }

    public sealed partial class Server
    {
        long _lastMessageId;

        [LoginData("messages")]
        JsonNode MessagesLoginData(Player player)
        {
            if (!player.SeedMessagesGiven)
            {
                player.SeedMessagesGiven = true;
                foreach (JsonNode message in Seed["messages"].AsArray())
                {
                    JsonObject copy = message.DeepClone().AsObject();
                    JsonArray gift = copy["gift"] as JsonArray;
                    copy.Remove("gift");
                    AddMessage(player, copy, gift);
                }
            }
            return new JsonArray(player.Messages.Select(m => m.DeepClone()).ToArray());
        }

        // {id} → {message}
        [Route("POST", "/messages/read")]
        JsonNode ReadMessage(Call call)
        {
            JsonObject message = FindMessage(call.Player, call.Required("id"));
            message["read"] = true;
            return new JsonObject { ["message"] = message.DeepClone() };
        }

        // {id: the gift's} → {message}: the gift's resources added.
        [Route("POST", "/messages/claimGift")]
        JsonNode ClaimGift(Call call)
        {
            string id = call.Required("id");
            JsonObject message = call.Player.Messages.FirstOrDefault(m => m["gift"] != null && (string)m["gift"]["id"] == id);
            if (message == null) throw new Refusal("no_gift");
            JsonObject gift = message["gift"].AsObject();
            if ((bool)gift["claimed"]) throw new Refusal("claimed");
            return Transact(call.Player, granted =>
            {
                foreach (JsonNode item in gift["items"].AsArray()) Grant(call.Player, item.AsObject(), 1, granted);
                gift["claimed"] = true;
                return new JsonObject { ["message"] = message.DeepClone() };
            });
        }

        void SendMessage(Player player, JsonObject message, JsonArray giftItems)
        {
            AddMessage(player, message, giftItems);
            player.Push("MessageManager", "added", new JsonObject { ["message"] = message.DeepClone() });
        }

        void AddMessage(Player player, JsonObject message, JsonArray giftItems)
        {
            string id = "msg" + ++_lastMessageId;
            message["id"] = id;
            message["ts"] = Now;
            if (message["exp"] == null) message["exp"] = 0;
            message["read"] = false;
            if (giftItems != null && giftItems.Count > 0)
            {
                message["gift"] = new JsonObject { ["id"] = id + "_gift", ["from"] = "message", ["items"] = giftItems.DeepClone(), ["claimed"] = false };
            }
            player.Messages.Add(message);
        }

        static JsonObject FindMessage(Player player, string id)
        {
            JsonObject message = player.Messages.FirstOrDefault(m => (string)m["id"] == id);
            if (message == null) throw new Refusal("no_message");
            return message;
        }
    }
}
