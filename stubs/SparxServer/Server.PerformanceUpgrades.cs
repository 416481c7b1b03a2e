// Stand-in for the game's server: the player's car upgrade states and mechanics' tasks (none for a new player).
using System.Text.Json.Nodes;

namespace SparxServer
{
    public sealed partial class Player
    {
        public JsonArray CarUpgrades = new JsonArray();
        public JsonArray Mechanics = new JsonArray();
    }

    public sealed partial class Server
    {
        [LoginData("carUpgrades")]
        JsonNode CarUpgradesLoginData(Player player)
        {
            return player.CarUpgrades.DeepClone();
        }

        [LoginData("mechanicsData")]
        JsonNode MechanicsLoginData(Player player)
        {
            return player.Mechanics.DeepClone();
        }
    }
}
