// Stand-in for the game's server: named data sets (the seed's "dataSets"), fetched by the client's
// auto-refreshing managers.
using System.Text.Json.Nodes;

namespace SparxServer
{
    public sealed partial class Server
    {
        // {name, api} → the data set
        [Route("GET", "/datasets/fetch")]
        JsonNode FetchDataSet(Call call)
        {
            string name = call.Required("name");
            JsonNode set = Seed["dataSets"][name];
            if (set == null) throw new Refusal("no data set " + name);
            return set.DeepClone();
        }
    }
}
