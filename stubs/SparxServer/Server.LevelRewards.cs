// Stand-in for the game's server: level rewards; the style bonus levels per car class come from the seed.
using System.Text.Json.Nodes;

namespace SparxServer
{
    public sealed partial class Server
    {
        [LoginData("levelrewards_levels")]
        JsonNode LevelRewardsLoginData(Player player)
        {
            return FromSeed("styleLevels");
        }
    }
}
