// Stand-in for the game's server: billing (real-money purchases) and the offers shown to the player. The packs, the
// bonus items every pack comes with, the sale and the offers are the seed's "payments" and "offers"; a pack's "end" (sold
// until) is given in seconds from the server's start, as the events' times are. A purchase answers unpaid: nothing is
// charged and nothing is granted, unless a test's own call has set BillingPays.
using System.Linq;
using System.Text.Json.Nodes;

namespace SparxServer
{
    public sealed partial class Server
    {
        // Set only by a test, to have purchases paid; never set by the stand-in itself.
        public bool BillingPays { get; set; }

        [LoginData("payments")]
        JsonNode PaymentsLoginData(Player player)
        {
            JsonNode payments = FromSeed("payments");
            foreach (JsonNode pack in payments["payouts"].AsArray().Where(p => p["end"] != null)) pack["end"] = _eventsEpoch + (long)pack["end"];
            return payments;
        }

        [LoginData("offers")]
        JsonNode OffersLoginData(Player player)
        {
            return FromSeed("offers");
        }

        // {id} → refused "unpaid"; when paid, the pack's hard currency, its redeemers and the bonus items are granted.
        [Route("POST", "/payments/purchase")]
        JsonNode PaymentsPurchase(Call call)
        {
            string id = call.Required("id");
            JsonNode pack = Seed["payments"]["payouts"].AsArray().FirstOrDefault(p => (string)p["id"] == id);
            if (pack == null || (pack["valid"] != null && !(bool)pack["valid"])) throw new Refusal("no pack " + id);
            if (!BillingPays) throw new Refusal("unpaid");
            return Transact(call.Player, granted =>
            {
                Grant(call.Player, new JsonObject { ["t"] = "res", ["n"] = "hc", ["q"] = (long)pack["value"] }, 1, granted);
                foreach (JsonObject redeemer in Redeemers(pack["redeemers"]).Concat(Redeemers(Seed["payments"]["bonusItems"]))) Grant(call.Player, redeemer, 1, granted);
                return new JsonObject { ["paid"] = true };
            });
        }
    }
}
