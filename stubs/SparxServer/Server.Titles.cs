// Stand-in for the game's server: the titles a player can wear (the seed's, each with the race wins it takes to
// unlock) and the one the player wears.
using System.Linq;
using System.Text.Json.Nodes;

namespace SparxServer
{
    public sealed partial class Player
    {
        public string Title = string.Empty;
    }

    public sealed partial class Server
    {
        [LoginData("titles")]
        JsonNode TitlesLoginData(Player player)
        {
            return Titles(player);
        }

        // {id} → {titles, current}: an unlocked title is worn; an empty id takes the title off.
        [Route("POST", "/titles/set")]
        JsonNode SetTitle(Call call)
        {
            string id = call.String("id") ?? string.Empty;
            if (id.Length > 0)
            {
                JsonNode title = Titles(call.Player)["titles"].AsArray().FirstOrDefault(t => (string)t["id"] == id);
                if (title == null) throw new Refusal("no title " + id);
                if ((bool)title["locked"]) throw new Refusal("title locked");
            }
            call.Player.Title = id;
            return Titles(call.Player);
        }

        JsonObject Titles(Player player)
        {
            int wins = player.CompletedRaces.Values.Count(won => won);
            JsonArray titles = new JsonArray();
            foreach (JsonNode title in Seed["titles"].AsArray())
            {
                titles.Add(new JsonObject { ["id"] = (string)title["id"], ["locked"] = wins < (int)title["wins"] });
            }
            return new JsonObject { ["titles"] = titles, ["current"] = player.Title };
        }
    }
}
