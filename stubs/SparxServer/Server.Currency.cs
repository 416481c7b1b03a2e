// Stand-in for the game's server: soft currency, upgrade points and time bought with hard currency, at the rates
// of the upgrade tuning (scPerHc, upPerHc, hurrySecondsPerHc), which the login data gives the client as well.
using System.Text.Json.Nodes;

namespace SparxServer
{
    public sealed partial class Server
    {
        // {sc, up, ts}: how many of each one hard currency buys.
        [LoginData("currencyConversion")]
        JsonNode CurrencyConversionLoginData(Player player)
        {
            return new JsonObject { ["sc"] = Setting("scPerHc"), ["up"] = Setting("upPerHc"), ["ts"] = Setting("hurrySecondsPerHc") };
        }

        // {sc, up, ts} → {hc: the price}: the price is rounded up per currency, as the upgrades' top-ups are; the sc and
        // up are added, the time is only paid for.
        [Route("POST", "/resources/currency-purchase")]
        JsonNode CurrencyPurchase(Call call)
        {
            long sc = (long)call.Number("sc", 0), up = (long)call.Number("up", 0), ts = (long)call.Number("ts", 0);
            if (sc < 0 || up < 0 || ts < 0 || sc + up + ts == 0) throw new Refusal("bad amount");
            long hc = HardCurrencyFor(sc, up) + (ts + Setting("hurrySecondsPerHc") - 1) / Setting("hurrySecondsPerHc");
            Player player = call.Player;
            if (player.Resource("hc") < hc) throw new Refusal("nsf");
            player.Resources["hc"] = player.Resource("hc") - hc;
            player.Resources["sc"] = player.Resource("sc") + sc;
            player.Resources["up"] = player.Resource("up") + up;
            ResourcesChanged(player, "hc", "sc", "up");
            return new JsonObject { ["hc"] = hc };
        }
    }
}
