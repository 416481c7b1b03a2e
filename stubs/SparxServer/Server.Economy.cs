// Stand-in for the game's server: the player's economy. Resources and the inventory (gacha tokens and stickers are
// inventory items too); the in-game-currency store of the seed's "storeItems" (buying takes a pricing's cost from
// the resources and the inventory, refused when short, and grants the item's redeemers and the pricing's bonus;
// one-time items keep a receipt; using an inventory item takes one and grants its redeemers; selling takes the
// items and gives the pricing's sell, opening a box's token in it at once); the gacha sets of the seed's
// "gachaSets" (a pick spends tokens and grants prizes drawn from the box's possible prizes by their weight "w";
// a box with a free period gives one token a period); prize boxes waiting to be claimed; the debug admin redeem.
// Every change is all or nothing, and what changed is pushed to ResourcesManager, InventoryManager and
// OwnedCarsManager with the reply (new cars, cars that gained a visual upgrade, and cars taken).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace SparxServer
{
    public sealed partial class Player
    {
        public bool EconomyStarted;
        // item name → count: upgrade parts, gacha tokens, stickers ("stc_<car>"), store items …
        public readonly Dictionary<string, long> Inventory = new Dictionary<string, long>();
        // one-time item → {pricing, ts}
        public readonly Dictionary<string, JsonObject> Receipts = new Dictionary<string, JsonObject>();
        // gacha box → posix time its next free token may be claimed
        public readonly Dictionary<string, long> FreeBoxAt = new Dictionary<string, long>();
        public readonly List<JsonObject> PrizeBoxes = new List<JsonObject>();
        public int LastPrizeBoxId;
        public long UserLevel = 1;
        // race id → the highest step redeemed
        public readonly Dictionary<string, long> RaceSteps = new Dictionary<string, long>();
    }

    public sealed partial class Server
    {
        readonly Random _random = new Random();

        static long Now { get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); } }

        // A new player's start inventory and prize boxes.
        void StartEconomy(Player player)
        {
            if (player.EconomyStarted) return;
            player.EconomyStarted = true;
            foreach (KeyValuePair<string, JsonNode> item in Seed["startInventory"].AsObject())
            {
                player.Inventory[item.Key] = item.Value.GetValue<long>();
            }
            foreach (JsonNode box in Seed["startPrizeBoxes"].AsArray())
            {
                NewPrizeBox(player, box.DeepClone().AsObject());
            }
        }

        // Gives the player a prize box ({from, items, exp}); it is pushed to the client.
        public void AddPrizeBox(long playerId, JsonObject box)
        {
            lock (_lock)
            {
                Player player = _players.Find(p => p.Id == playerId);
                if (player == null) throw new ArgumentException("no player " + playerId);
                JsonObject kept = NewPrizeBox(player, JsonNode.Parse(box.ToJsonString()).AsObject());
                player.Push("PrizesManager", "added", new JsonObject { ["box"] = kept.DeepClone() });
            }
        }

        static JsonObject NewPrizeBox(Player player, JsonObject box)
        {
            box["id"] = "box" + ++player.LastPrizeBoxId;
            player.PrizeBoxes.Add(box);
            return box;
        }

        [LoginData("resources")]
        JsonNode ResourcesLoginData(Player player)
        {
            return ResourceAmounts(player, player.Resources.Keys.Union(Seed["resourceMax"].AsObject().Select(m => m.Key)));
        }

        [LoginData("buffs")]
        JsonNode BuffsLoginData(Player player)
        {
            return FromSeed("buffs");
        }

        [LoginData("inventory")]
        JsonNode InventoryLoginData(Player player)
        {
            StartEconomy(player);
            return ItemCounts(player, player.Inventory.Keys);
        }

        [LoginData("gameStore")]
        JsonNode GameStoreLoginData(Player player)
        {
            JsonObject receipts = new JsonObject();
            foreach (KeyValuePair<string, JsonObject> receipt in player.Receipts) receipts[receipt.Key] = receipt.Value.DeepClone();
            return new JsonObject { ["items"] = FromSeed("storeItems"), ["receipts"] = receipts };
        }

        [LoginData("gacha")]
        JsonNode GachaLoginData(Player player)
        {
            JsonObject sets = FromSeed("gachaSets").AsObject();
            foreach (KeyValuePair<string, JsonNode> set in sets)
            {
                foreach (JsonNode box in set.Value.AsArray())
                {
                    long freeAt;
                    box["freeAt"] = player.FreeBoxAt.TryGetValue((string)box["name"], out freeAt) ? freeAt : 0;
                }
            }
            return new JsonObject { ["sets"] = sets };
        }

        [LoginData("prizes")]
        JsonNode PrizesLoginData(Player player)
        {
            StartEconomy(player);
            return new JsonArray(player.PrizeBoxes.ConvertAll(box => box.DeepClone()).ToArray());
        }

        // {orders: [{item, pricing, quantity, context}]} → {redeemers: granted, receipts: of the one-time items bought}
        [Route("POST", "/store/buy")]
        JsonNode StoreBuy(Call call)
        {
            Player player = call.Player;
            return Transact(player, granted =>
            {
                JsonObject receipts = new JsonObject();
                foreach (JsonObject order in Orders(call))
                {
                    JsonObject item = StoreItem((string)order["item"]);
                    JsonObject pricing = Pricing(item, (string)order["pricing"]);
                    long quantity = Quantity(order);
                    long expiry = pricing["exp"] == null ? 0 : (long)pricing["exp"];
                    if (expiry != 0 && expiry <= Now) throw new Refusal("pricing expired");
                    string name = (string)item["name"];
                    bool oneTime = item["oneTime"] != null && (bool)item["oneTime"];
                    if (oneTime && (quantity > 1 || player.Receipts.ContainsKey(name))) throw new Refusal("already bought: " + name);
                    foreach (JsonObject cost in Redeemers(pricing["buy"])) Take(player, cost, quantity, pricing, order["context"]);
                    foreach (JsonObject redeemer in Redeemers(item["redeemers"]).Concat(Redeemers(pricing["bonus"]))) Grant(player, redeemer, quantity, granted, order["context"]);
                    if (oneTime)
                    {
                        JsonObject receipt = new JsonObject { ["pricing"] = (string)pricing["id"], ["ts"] = Now };
                        player.Receipts[name] = receipt;
                        receipts[name] = receipt.DeepClone();
                    }
                }
                return new JsonObject { ["receipts"] = receipts };
            });
        }

        // {items: [names], context} → {redeemers}: one of each item is taken from the inventory.
        [Route("POST", "/store/use")]
        JsonNode StoreUse(Call call)
        {
            JsonArray items = call.Data["items"] as JsonArray;
            if (items == null || items.Count == 0) throw new Refusal("missing items");
            return Transact(call.Player, granted =>
            {
                foreach (JsonNode name in items)
                {
                    JsonObject item = StoreItem((string)name);
                    Take(call.Player, new JsonObject { ["t"] = "inv", ["n"] = (string)name }, 1);
                    foreach (JsonObject redeemer in Redeemers(item["redeemers"])) Grant(call.Player, redeemer, 1, granted, call.Data["context"]);
                }
                return new JsonObject();
            });
        }

        // {orders: [{item, pricing, quantity}]} → {redeemers}: the items are taken from the inventory, the pricing's
        // sell given for each (a box's token in it opened at once).
        [Route("POST", "/store/sell")]
        JsonNode StoreSell(Call call)
        {
            return Transact(call.Player, granted =>
            {
                foreach (JsonObject order in Orders(call))
                {
                    JsonObject pricing = Pricing(StoreItem((string)order["item"]), (string)order["pricing"]);
                    List<JsonObject> sell = Redeemers(pricing["sell"]).ToList();
                    if (sell.Count == 0) throw new Refusal("not for sale: " + (string)order["item"]);
                    long quantity = Quantity(order);
                    Take(call.Player, new JsonObject { ["t"] = "inv", ["n"] = (string)order["item"] }, quantity);
                    foreach (JsonObject redeemer in sell)
                    {
                        // A box's token in the sell (a salvage crate) is opened at once.
                        JsonNode box = (string)redeemer["t"] != "inv" ? null : GachaBoxes().FirstOrDefault(b => (string)b["token"] == (string)redeemer["n"]);
                        if (box == null) Grant(call.Player, redeemer, quantity, granted);
                        else Open(call.Player, box.AsObject(), Amount(redeemer) * quantity, granted);
                    }
                }
                return new JsonObject();
            });
        }

        // {changes: {item: count to add (negative: to take)}} → {items: all counts}
        [Route("POST", "/inventory/sync")]
        JsonNode InventorySync(Call call)
        {
            JsonObject changes = call.Data["changes"] as JsonObject ?? new JsonObject();
            Transact(call.Player, granted =>
            {
                foreach (KeyValuePair<string, JsonNode> change in changes)
                {
                    long count = call.Player.Count(change.Key) + change.Value.GetValue<long>();
                    if (count < 0) throw new Refusal("not enough " + change.Key);
                    call.Player.Inventory[change.Key] = count;
                }
                return new JsonObject();
            });
            return new JsonObject { ["items"] = ItemCounts(call.Player, call.Player.Inventory.Keys) };
        }

        // {box, currency: "token", count} → {items: the prizes}: count tokens spent, each opening drawing min to max
        // prizes.
        [Route("POST", "/gacha/pick")]
        JsonNode GachaPick(Call call)
        {
            JsonObject box = GachaBox(call.Required("box"));
            if (call.String("currency") != "token") throw new Refusal("cannot pay with " + call.String("currency"));
            long count = (long)call.Number("count", 1);
            if (count < 1) throw new Refusal("bad count");
            long end = box["end"] == null ? 0 : (long)box["end"];
            if (end != 0 && end <= Now) throw new Refusal("box closed");
            JsonObject reply = Transact(call.Player, granted =>
            {
                Take(call.Player, new JsonObject { ["t"] = "inv", ["n"] = (string)box["token"] }, count);
                Open(call.Player, box, count, granted);
                return new JsonObject();
            }).AsObject();
            reply["items"] = reply["redeemers"].DeepClone();
            return reply;
        }

        // Opens the box count times, each opening drawing min to max prizes.
        void Open(Player player, JsonObject box, long count, JsonArray granted)
        {
            List<JsonObject> prizes = Redeemers(box["prizes"]).ToList();
            if (prizes.Count == 0) throw new Refusal("box is empty");
            int min = box["min"] == null ? 1 : (int)box["min"];
            int max = box["max"] == null ? min : (int)box["max"];
            for (long i = 0; i < count; i++)
            {
                int draws = _random.Next(min, max + 1);
                for (int j = 0; j < draws; j++) Grant(player, Draw(prizes), 1, granted);
            }
        }

        // {box} → {token, freeAt: when the next free one may be claimed}
        [Route("POST", "/gacha/claimFree")]
        JsonNode GachaClaimFree(Call call)
        {
            JsonObject box = GachaBox(call.Required("box"));
            long period = box["freePeriod"] == null ? 0 : (long)box["freePeriod"];
            if (period <= 0) throw new Refusal("not a free box");
            string name = (string)box["name"];
            long freeAt;
            if (call.Player.FreeBoxAt.TryGetValue(name, out freeAt) && freeAt > Now) throw new Refusal("free box not ready");
            Transact(call.Player, granted =>
            {
                Grant(call.Player, new JsonObject { ["t"] = "inv", ["n"] = (string)box["token"], ["q"] = 1L }, 1, granted);
                return new JsonObject();
            });
            call.Player.FreeBoxAt[name] = Now + period;
            return new JsonObject { ["token"] = (string)box["token"], ["freeAt"] = Now + period };
        }

        // {ids} → {claimed: [{id, items}]}: the boxes' items granted.
        [Route("POST", "/prizes/claim")]
        JsonNode PrizesClaim(Call call)
        {
            JsonArray ids = call.Data["ids"] as JsonArray ?? new JsonArray();
            JsonArray claimed = new JsonArray();
            Transact(call.Player, granted =>
            {
                foreach (JsonNode id in ids)
                {
                    JsonObject box = call.Player.PrizeBoxes.Find(b => (string)b["id"] == (string)id);
                    if (box == null) throw new Refusal("no prize box " + id);
                    long expiry = box["exp"] == null ? 0 : (long)box["exp"];
                    if (expiry != 0 && expiry <= Now) throw new Refusal("prize box expired");
                    JsonArray items = new JsonArray();
                    foreach (JsonObject item in Redeemers(box["items"])) Grant(call.Player, item, 1, items);
                    claimed.Add(new JsonObject { ["id"] = (string)id, ["items"] = items });
                }
                return new JsonObject();
            });
            foreach (JsonNode id in ids) call.Player.PrizeBoxes.RemoveAll(b => (string)b["id"] == (string)id);
            return new JsonObject { ["claimed"] = claimed };
        }

        // Debug grants: {type: "progression", userLevel} raises the player's level; {type: "race", raceId} counts the
        // race as won; {type: "step", raceId, step} records the race's step. → {redeemed: true}
        [Route("POST", "/resources/admin-redeem")]
        JsonNode AdminRedeem(Call call)
        {
            string type = call.Required("type");
            if (type == "progression")
            {
                long level = (long)call.Number("userLevel", 0);
                if (level < 1) throw new Refusal("bad userLevel");
                call.Player.UserLevel = Math.Max(call.Player.UserLevel, level);
            }
            else if (type == "race" || type == "step")
            {
                string raceId = call.Required("raceId");
                if (!Races().Exists(r => (string)r["ri"] == raceId)) throw new Refusal("no race " + raceId);
                if (type == "race")
                {
                    call.Player.CompletedRaces[raceId] = true;
                }
                else
                {
                    long step;
                    call.Player.RaceSteps.TryGetValue(raceId, out step);
                    call.Player.RaceSteps[raceId] = Math.Max(step, (long)call.Number("step", 0));
                }
            }
            else
            {
                throw new Refusal("cannot redeem " + type);
            }
            return new JsonObject { ["redeemed"] = true };
        }

        // Runs change on the player, keeping all of it or, when it refuses, none; the result gets the redeemers granted,
        // and the changed resources, inventory counts and new cars are pushed to the client.
        JsonNode Transact(Player player, Func<JsonArray, JsonObject> change)
        {
            Dictionary<string, long> resources = new Dictionary<string, long>(player.Resources);
            Dictionary<string, long> inventory = new Dictionary<string, long>(player.Inventory);
            Dictionary<string, JsonObject> receipts = new Dictionary<string, JsonObject>(player.Receipts);
            List<JsonObject> cars = new List<JsonObject>(player.Cars);
            List<JsonNode> carVisualUpgrades = cars.ConvertAll(car => car["vuInv"].DeepClone());
            JsonArray granted = new JsonArray();
            JsonObject result;
            try
            {
                result = change(granted);
            }
            catch (Exception)
            {
                Restore(player.Resources, resources);
                Restore(player.Inventory, inventory);
                Restore(player.Receipts, receipts);
                player.Cars.Clear();
                player.Cars.AddRange(cars);
                for (int i = 0; i < cars.Count; i++) cars[i]["vuInv"] = carVisualUpgrades[i];
                throw;
            }
            IEnumerable<string> changedResources = player.Resources.Keys.Where(name => !resources.ContainsKey(name) || resources[name] != player.Resources[name]).ToList();
            IEnumerable<string> changedItems = player.Inventory.Keys.Where(name => !inventory.ContainsKey(name) || inventory[name] != player.Inventory[name]).ToList();
            if (changedResources.Any()) player.Push("ResourcesManager", "update", new JsonObject { ["resources"] = ResourceAmounts(player, changedResources) });
            if (changedItems.Any()) player.Push("InventoryManager", "update", new JsonObject { ["items"] = ItemCounts(player, changedItems) });
            foreach (JsonObject car in player.Cars)
            {
                int i = cars.IndexOf(car);
                if (i < 0 || !JsonNode.DeepEquals(carVisualUpgrades[i], car["vuInv"])) player.Push("OwnedCarsManager", "car-updated", new JsonObject { ["car"] = car.DeepClone() });
            }
            foreach (JsonObject car in cars.Except(player.Cars)) player.Push("OwnedCarsManager", "car-removed", new JsonObject { ["carId"] = car["carId"].DeepClone() });
            result["redeemers"] = granted;
            return result;
        }

        static void Restore<T>(Dictionary<string, T> target, Dictionary<string, T> saved)
        {
            target.Clear();
            foreach (KeyValuePair<string, T> entry in saved) target[entry.Key] = entry.Value;
        }

        // Takes quantity times the redeemer's amount from the player: resources ("nsf" when short), inventory items,
        // the cars handed in to a collection (kept as "<pricing>_<car>" items) or the car the order names ({carId}).
        static void Take(Player player, JsonObject cost, long quantity, JsonObject pricing = null, JsonNode context = null)
        {
            long amount = Amount(cost) * quantity;
            string type = (string)cost["t"];
            if (type == "res")
            {
                string name = (string)cost["n"];
                if (player.Resource(name) < amount) throw new Refusal("nsf");
                player.Resources[name] = player.Resource(name) - amount;
            }
            else if (type == "inv" || type == "gs" || type == "stc")
            {
                string name = ItemName(cost);
                if (player.Count(name) < amount) throw new Refusal("not enough " + name);
                player.Inventory[name] = player.Count(name) - amount;
            }
            else if (type == "collected_car")
            {
                Take(player, new JsonObject { ["t"] = "inv", ["n"] = (string)pricing["id"] + "_" + (string)cost["n"] }, amount);
            }
            else if (type == "car")
            {
                JsonObject car = FindCar(player, context == null ? null : (string)context["carId"]);
                if ("car_attribute_" + (string)car["r"]["n"] != (string)cost["n"]) throw new Refusal("not a " + (string)cost["n"]);
                player.Cars.Remove(car);
            }
            else
            {
                throw new Refusal("cannot pay with " + type);
            }
        }

        // Gives the player quantity times the redeemer and lists what was given (cars with their data {ids, name}).
        // context: the order's (e.g. {carId}), for what is granted to one car.
        void Grant(Player player, JsonObject redeemer, long quantity, JsonArray granted, JsonNode context = null)
        {
            long amount = Amount(redeemer) * quantity;
            string type = (string)redeemer["t"];
            string name = (string)redeemer["n"];
            JsonObject data = null;
            if (type == "res")
            {
                JsonNode maxNode = Seed["resourceMax"][name];
                long max = maxNode == null ? 0 : maxNode.GetValue<long>();
                long total = player.Resource(name) + amount;
                player.Resources[name] = max > 0 ? Math.Min(total, max) : total;
            }
            else if (type == "inv" || type == "gs" || type == "stc")
            {
                player.Inventory[ItemName(redeemer)] = player.Count(ItemName(redeemer)) + amount;
            }
            else if (type == "car")
            {
                data = new JsonObject { ["ids"] = new JsonArray(), ["name"] = name.Replace("car_attribute_", string.Empty) };
                for (long i = 0; i < amount; i++) data["ids"].AsArray().Add(AddCar(player, new JsonObject { ["n"] = (string)data["name"] })["carId"].DeepClone());
            }
            else if (type == "vu")
            {
                GrantVisualUpgrade(player, name, context);
            }
            else if (type == "hurrymechanic")
            {
                HurryByItem(player, name, amount, context);
            }
            else
            {
                throw new Refusal("cannot grant " + type);
            }
            JsonObject given = redeemer.DeepClone().AsObject();
            given["q"] = amount;
            if (data != null) given["data"] = data;
            granted.Add(given);
        }

        // A sticker ("stc" of a car) is kept in the inventory as "stc_<car>".
        static string ItemName(JsonObject redeemer)
        {
            string name = (string)redeemer["n"];
            return (string)redeemer["t"] == "stc" ? name.Replace("car_attribute_", "stc_") : name;
        }

        static long Amount(JsonObject redeemer)
        {
            return redeemer["q"] == null ? 1 : redeemer["q"].GetValue<long>();
        }

        JsonObject Draw(List<JsonObject> prizes)
        {
            double total = prizes.Sum(Weight);
            double pick = _random.NextDouble() * total;
            foreach (JsonObject prize in prizes)
            {
                pick -= Weight(prize);
                if (pick < 0) return prize;
            }
            return prizes[prizes.Count - 1];
        }

        static double Weight(JsonObject prize)
        {
            return prize["w"] == null ? 1 : prize["w"].GetValue<double>();
        }

        static IEnumerable<JsonObject> Redeemers(JsonNode list)
        {
            return list == null ? Enumerable.Empty<JsonObject>() : list.AsArray().Select(r => r.AsObject());
        }

        static IEnumerable<JsonObject> Orders(Call call)
        {
            JsonArray orders = call.Data["orders"] as JsonArray;
            if (orders == null || orders.Count == 0) throw new Refusal("missing orders");
            return orders.Select(o => o.AsObject()).ToList();
        }

        static long Quantity(JsonObject order)
        {
            long quantity = order["quantity"] == null ? 1 : order["quantity"].GetValue<long>();
            if (quantity < 1) throw new Refusal("bad quantity");
            return quantity;
        }

        JsonObject StoreItem(string name)
        {
            JsonNode item = Seed["storeItems"].AsArray().FirstOrDefault(i => (string)i["name"] == name);
            if (item == null) throw new Refusal("no store item " + name);
            return item.AsObject();
        }

        static JsonObject Pricing(JsonObject item, string id)
        {
            JsonNode pricing = item["pricings"].AsArray().FirstOrDefault(p => (string)p["id"] == id);
            if (pricing == null) throw new Refusal("no pricing " + id + " for " + (string)item["name"]);
            return pricing.AsObject();
        }

        // The boxes of all the gacha sets.
        IEnumerable<JsonNode> GachaBoxes()
        {
            return Seed["gachaSets"].AsObject().SelectMany(set => set.Value.AsArray());
        }

        JsonObject GachaBox(string name)
        {
            JsonNode box = GachaBoxes().FirstOrDefault(b => (string)b["name"] == name);
            if (box == null) throw new Refusal("no gacha box " + name);
            return box.AsObject();
        }

        JsonObject ResourceAmounts(Player player, IEnumerable<string> names)
        {
            JsonObject amounts = new JsonObject();
            foreach (string name in names)
            {
                JsonNode max = Seed["resourceMax"][name];
                amounts[name] = new JsonObject { ["amount"] = player.Resource(name), ["max"] = max == null ? 0 : max.GetValue<long>() };
            }
            return amounts;
        }

        static JsonObject ItemCounts(Player player, IEnumerable<string> names)
        {
            JsonObject counts = new JsonObject();
            foreach (string name in names.ToList()) counts[name] = player.Count(name);
            return counts;
        }
    }
}
