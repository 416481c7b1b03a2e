// Stand-in for the game's server: the player's resources (hc, sc, up, xp, rp, …), and the unit-test routes that
// change them.
using System.Text.Json.Nodes;

namespace SparxServer
{
    public sealed partial class Server
    {
        // {type, amount} → {type, amount: the new total}, the new total also pushed to the client
        [Route("POST", "/resources/unittest-add-resource")]
        JsonNode UnitTestAddResource(Call call)
        {
            return ChangeResource(call, 1);
        }

        [Route("POST", "/resources/unittest-remove-resource")]
        JsonNode UnitTestRemoveResource(Call call)
        {
            return ChangeResource(call, -1);
        }

        JsonNode ChangeResource(Call call, int sign)
        {
            string type = call.Required("type");
            long amount = (long)call.Number("amount", 0);
            if (amount <= 0) throw new Refusal("bad amount");
            long total = call.Player.Resource(type) + sign * amount;
            if (total < 0) throw new Refusal("not enough " + type);
            return Transact(call.Player, granted =>
            {
                call.Player.Resources[type] = total;
                return new JsonObject { ["type"] = type, ["amount"] = total };
            });
        }
    }
}
