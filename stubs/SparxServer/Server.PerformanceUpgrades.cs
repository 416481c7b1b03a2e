// Stand-in for the game's server: performance upgrades. Each car has six categories (balance, control, nos,
// shifting, topspeed, weight); a category has a stage (0 = stock) and the levels bought so far, levelsPerStage of
// them a stage. Levels are bought at the current stage; once its levels are full, a stage upgrade (one part item of
// the next rank from the inventory, a user level, room in the car's stage budget "supgd") opens the next one. Paid
// in soft currency and upgrade points a mechanic works on it for a while ("mixed" tops up what is missing with hard
// currency); paid in hard currency it is done at once; a hurry item from the store (redeemer "hurrymechanic") brings
// the task's end nearer. The tuning is the seed's "performanceUpgrades", the user level the seed's "levels" of xp.
// Pushes: PerformanceUpgradeManager "upgradesUpdated" (a car's upgrade state) and "refresh_mechanics" (the work
// queue), OwnedCarsManager "car-updated" (the car's record with its new pi, pu and condition), ResourcesManager and
// InventoryManager "update" (the amounts spent, the parts used or gained). The inventory (Player.Inventory) is the
// player's one inventory of items by name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;

namespace SparxServer
{
    public sealed partial class Player
    {
        public readonly Dictionary<string, CarUpgrades> Upgrades = new Dictionary<string, CarUpgrades>();
        public readonly List<MechanicTask> MechanicTasks = new List<MechanicTask>();
        public int LastTaskId;

        public long Count(string item)
        {
            long count;
            return Inventory.TryGetValue(item, out count) ? count : 0;
        }
    }

    // One car's upgrades: per category tag, its stage and the levels bought.
    public sealed class CarUpgrades
    {
        public readonly Dictionary<string, int> Stage = new Dictionary<string, int>();
        public readonly Dictionary<string, int> Levels = new Dictionary<string, int>();
    }

    // A mechanic's work: type "level", "stage" (on Category) or "repair", done at End (posix seconds).
    public sealed class MechanicTask
    {
        public string Id;
        public string CarId;
        public string Type;
        public string Category;
        public long End;
        public Timer Timer;
    }

    public sealed partial class Server
    {
        // CarUpgradeTransaction.TransactionFailureReason
        const int InsufficientSoftCurrency = 1;
        const int InsufficientHardCurrency = 2;
        const int InsufficientUpgradePoints = 3;
        const int InsufficientUserLevel = 4;
        const int UpgradeNotFound = 5;
        const int NeedsMechanic = 6;
        const int OverMaxUpgradeStages = 7;

        // CombineInventoryPartTransaction.FailureReason
        const int InsufficientParts = 1;
        const int PartNotFound = 2;

        static readonly string[] Categories = { "balance", "control", "nos", "shifting", "topspeed", "weight" };

        JsonObject UpgradeTuning(string key) { return Seed["performanceUpgrades"][key].AsObject(); }
        int Setting(string key) { return (int)Seed["performanceUpgrades"][key]; }
        JsonArray Stages { get { return Seed["performanceUpgrades"]["stages"].AsArray(); } }
        int MaxStage { get { return Stages.Count - 1; } }
        int LevelsPerStage { get { return Setting("levelsPerStage"); } }

        [LoginData("carUpgrades")]
        JsonNode CarUpgradesLoginData(Player player)
        {
            return new JsonArray(player.Cars.Select(car => (JsonNode)UpgradeState(player, car)).ToArray());
        }

        [LoginData("mechanicsData")]
        JsonNode MechanicsLoginData(Player player)
        {
            return MechanicsData(player);
        }

        // {carId} → the car's upgrade state
        [Route("GET", "/performance_upgrades/getUpgradesForSingleCar")]
        JsonNode GetUpgradesForSingleCar(Call call)
        {
            return UpgradeState(call.Player, FindCar(call.Player, call.Required("carId")));
        }

        // {carIds: comma-joined} → {carUpgrades: [state]}
        [Route("GET", "/performance_upgrades/getUpgradesForCars")]
        JsonNode GetUpgradesForCars(Call call)
        {
            string[] carIds = (call.String("carIds") ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            return new JsonObject { ["carUpgrades"] = new JsonArray(carIds.Select(id => (JsonNode)UpgradeState(call.Player, FindCar(call.Player, id))).ToArray()) };
        }

        [Route("GET", "/performance_upgrades/getMechanicStatus")]
        JsonNode GetMechanicStatus(Call call)
        {
            return new JsonObject { ["mechanicsData"] = MechanicsData(call.Player) };
        }

        // {carId, upgradeCategory, upgradeType: "level"/"stage", purchaseType: "hc"/"sc"/"mixed",
        //  authoriseCompleteUpgradeInProgress, dryRun} → {carId, upgradeCategory, transactionComplete,
        //  transactionFailureReason, hcReplacement}. A dry run answers the same without buying anything.
        [Route("POST", "/performance_upgrades/purchaseUpgrade")]
        JsonNode PurchaseUpgrade(Call call)
        {
            Player player = call.Player;
            JsonObject car = FindCar(player, call.Required("carId"));
            string carId = (string)car["carId"];
            string category = Category(call.Required("upgradeCategory"));
            bool stage = call.String("upgradeType") == "stage";
            string purchaseType = call.Required("purchaseType");
            if (purchaseType != "hc" && purchaseType != "sc" && purchaseType != "mixed") throw new Refusal("bad purchaseType " + purchaseType);
            bool dryRun = call.Bool("dryRun", false);
            JsonObject answer = new JsonObject { ["carId"] = carId, ["upgradeCategory"] = category, ["transactionComplete"] = false };

            MechanicTask working = player.MechanicTasks.Find(t => t.CarId == carId && t.Category == category);
            if (working != null)
            {
                // The part's work in progress may be finished first, paid as a hurry.
                if (!call.Bool("authoriseCompleteUpgradeInProgress", false)) return Failed(answer, NeedsMechanic);
                if (player.Resource("hc") < HurryCost(working)) return Failed(answer, InsufficientHardCurrency);
                if (!dryRun) Hurry(player, working);
            }

            CarUpgrades upgrades = UpgradesOf(player, carId);
            int currentStage = upgrades.Stage[category];
            bool atNextStage = upgrades.Levels[category] >= (currentStage + 1) * LevelsPerStage;
            if (stage != atNextStage || (stage && currentStage >= MaxStage)) return Failed(answer, UpgradeNotFound);
            JsonObject cost = NextCost(car, upgrades, category);
            string part = null;
            if (stage)
            {
                JsonObject next = Stages[currentStage + 1].AsObject();
                if (UserLevel(player) < (int)next["userLevel"]) return Failed(answer, InsufficientUserLevel);
                int stagesAfter = UsedStages(upgrades) + (int)next["pc"] - (int)Stages[currentStage]["pc"];
                if (stagesAfter > (int)CarTuning(car)["supgd"]) return Failed(answer, OverMaxUpgradeStages);
                part = PartName(car, category, currentStage + 1);
                if (player.Count(part) < 1) return Failed(answer, UpgradeNotFound);
            }

            long sc = (long)cost["sc"], up = (long)cost["up"], hc = (long)cost["hc"];
            bool byMechanic = purchaseType != "hc" && (long)cost["time"] > 0;
            if (byMechanic && player.MechanicTasks.Count >= player.Resource("maxmechanics")) return Failed(answer, NeedsMechanic);
            if (purchaseType == "hc")
            {
                if (player.Resource("hc") < hc) return Failed(answer, InsufficientHardCurrency);
                sc = 0;
                up = 0;
            }
            else
            {
                long scShort = Math.Max(0, sc - player.Resource("sc"));
                long upShort = Math.Max(0, up - player.Resource("up"));
                hc = HardCurrencyFor(scShort, upShort);
                if (purchaseType == "sc" && hc > 0)
                {
                    answer["hcReplacement"] = hc;
                    return Failed(answer, scShort > 0 ? InsufficientSoftCurrency : InsufficientUpgradePoints);
                }
                if (player.Resource("hc") < hc) return Failed(answer, InsufficientHardCurrency);
                sc -= scShort;
                up -= upShort;
            }

            answer["transactionComplete"] = true;
            if (dryRun) return answer;
            player.Resources["sc"] = player.Resource("sc") - sc;
            player.Resources["up"] = player.Resource("up") - up;
            player.Resources["hc"] = player.Resource("hc") - hc;
            ResourcesChanged(player, "sc", "up", "hc");
            if (part != null)
            {
                player.Inventory[part] = player.Count(part) - 1;
                InventoryChanged(player, part);
            }
            string type = stage ? "stage" : "level";
            if (byMechanic)
            {
                StartTask(player, new MechanicTask { CarId = carId, Type = type, Category = category, End = Now + (long)cost["time"] });
            }
            else
            {
                Apply(upgrades, type, category);
                CarChanged(player, car);
            }
            return answer;
        }

        // {carId, taskId} → {mechanicsData}: the task is done now, for hard currency by the time left.
        [Route("POST", "/performance_upgrades/hurryMechanicWork")]
        JsonNode HurryMechanicWork(Call call)
        {
            string carId = call.Required("carId");
            string taskId = call.Required("taskId");
            MechanicTask task = call.Player.MechanicTasks.Find(t => t.Id == taskId && t.CarId == carId);
            if (task == null) throw new Refusal("no task " + taskId);
            if (call.Player.Resource("hc") < HurryCost(task)) throw new Refusal("not enough hc");
            Hurry(call.Player, task);
            return new JsonObject { ["mechanicsData"] = MechanicsData(call.Player) };
        }

        // {carId} → {transactionComplete, transactionFailureReason, car}: soft currency and a mechanic's time for
        // the condition the car has lost.
        [Route("POST", "/performance_upgrades/purchaseCarRepair")]
        JsonNode PurchaseCarRepair(Call call)
        {
            Player player = call.Player;
            JsonObject car = FindCar(player, call.Required("carId"));
            JsonObject answer = new JsonObject { ["transactionComplete"] = false, ["car"] = car.DeepClone() };
            JsonObject tuning = CarTuning(car);
            double total = (long)car["cond"]["tot"];
            double lost = total - (long)car["cond"]["cur"];
            if (lost <= 0 || player.MechanicTasks.Exists(t => t.CarId == (string)car["carId"] && t.Type == "repair")) return Failed(answer, UpgradeNotFound);
            if (player.MechanicTasks.Count >= player.Resource("maxmechanics")) return Failed(answer, NeedsMechanic);
            long cost = (long)Math.Ceiling((double)tuning["trc"] * lost / total);
            if (player.Resource("sc") < cost) return Failed(answer, InsufficientSoftCurrency);
            player.Resources["sc"] = player.Resource("sc") - cost;
            ResourcesChanged(player, "sc");
            long end = Now + (long)Math.Ceiling((double)tuning["rts"] * lost / total);
            car["busyUntil"] = end;
            StartTask(player, new MechanicTask { CarId = (string)car["carId"], Type = "repair", End = end });
            answer["transactionComplete"] = true;
            answer["car"] = car.DeepClone();
            return answer;
        }

        // {carId} → {transactionComplete, transactionFailureReason, car}: the car's repair is done now, for its
        // repair speed-up cost in hard currency.
        [Route("POST", "/performance_upgrades/hurryCarRepair")]
        JsonNode HurryCarRepair(Call call)
        {
            Player player = call.Player;
            JsonObject car = FindCar(player, call.Required("carId"));
            JsonObject answer = new JsonObject { ["transactionComplete"] = false, ["car"] = car.DeepClone() };
            MechanicTask task = player.MechanicTasks.Find(t => t.CarId == (string)car["carId"] && t.Type == "repair");
            if (task == null) return Failed(answer, UpgradeNotFound);
            long cost = (long)CarTuning(car)["rsuc"];
            if (player.Resource("hc") < cost) return Failed(answer, InsufficientHardCurrency);
            player.Resources["hc"] = player.Resource("hc") - cost;
            ResourcesChanged(player, "hc");
            Finish(player, task);
            answer["transactionComplete"] = true;
            answer["car"] = car.DeepClone();
            return answer;
        }

        // {partId} → {transactionComplete, transactionFailureReason, partId, count}: partsPerCombine parts of the
        // rank below make one of partId's rank.
        [Route("POST", "/performance_upgrades/purchasePart")]
        JsonNode CombinePart(Call call)
        {
            Player player = call.Player;
            string partId = call.Required("partId");
            JsonObject answer = new JsonObject { ["transactionComplete"] = false, ["partId"] = partId };
            string[] tokens = partId.Split('_');
            int rank;
            if (tokens.Length != 3 || !int.TryParse(tokens[2], out rank) || rank < 1 || rank > MaxStage || !UpgradeTuning("partNames").Any(p => (string)p.Value == tokens[1]))
            {
                return Failed(answer, PartNotFound);
            }
            string source = tokens[0] + "_" + tokens[1] + "_" + (rank - 1);
            long needed = Setting("partsPerCombine");
            if (player.Count(source) < needed) return Failed(answer, InsufficientParts);
            player.Inventory[source] = player.Count(source) - needed;
            player.Inventory[partId] = player.Count(partId) + 1;
            InventoryChanged(player, source, partId);
            PushUpgradeStates(player);
            answer["transactionComplete"] = true;
            answer["count"] = player.Count(partId);
            return answer;
        }

        // {carId} → {transactionComplete, storeResult: {redeemers}}
        [Route("POST", "/performance_upgrades/salvageCar")]
        JsonNode SalvageCar(Call call)
        {
            return Salvage(call.Player, new[] { call.Required("carId") });
        }

        // {carIds: comma-joined} → {transactionComplete, storeResult: {redeemers}}
        [Route("POST", "/performance_upgrades/salvageCars")]
        JsonNode SalvageCars(Call call)
        {
            return Salvage(call.Player, call.Required("carIds").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
        }

        // {upgradePart, quantity (1)} → {item, count}
        [Route("POST", "/performance_upgrades/unittest-addpart")]
        JsonNode UnitTestAddPart(Call call)
        {
            string item = call.Required("upgradePart");
            long quantity = (long)call.Number("quantity", 1);
            if (quantity <= 0) throw new Refusal("bad quantity");
            call.Player.Inventory[item] = call.Player.Count(item) + quantity;
            InventoryChanged(call.Player, item);
            PushUpgradeStates(call.Player);
            return new JsonObject { ["item"] = item, ["count"] = call.Player.Count(item) };
        }

        // {carId, category, quantity} → the car's upgrade state, with the category's levels set to quantity and its
        // stage the one those levels belong to.
        [Route("POST", "/performance_upgrades/unittest-upgradecar")]
        JsonNode UnitTestUpgradeCar(Call call)
        {
            JsonObject car = FindCar(call.Player, call.Required("carId"));
            string category = Category(call.Required("category"));
            CarUpgrades upgrades = UpgradesOf(call.Player, (string)car["carId"]);
            int levels = Math.Max(0, Math.Min((int)call.Number("quantity", 0), (MaxStage + 1) * LevelsPerStage));
            upgrades.Levels[category] = levels;
            upgrades.Stage[category] = Math.Max(0, (levels + LevelsPerStage - 1) / LevelsPerStage - 1);
            CarChanged(call.Player, car);
            return UpgradeState(call.Player, car);
        }

        static JsonObject Failed(JsonObject answer, int reason)
        {
            answer["transactionComplete"] = false;
            answer["transactionFailureReason"] = reason;
            return answer;
        }

        static string Category(string tag)
        {
            if (Array.IndexOf(Categories, tag) < 0) throw new Refusal("no category " + tag);
            return tag;
        }

        CarUpgrades UpgradesOf(Player player, string carId)
        {
            CarUpgrades upgrades;
            if (!player.Upgrades.TryGetValue(carId, out upgrades))
            {
                upgrades = new CarUpgrades();
                foreach (string category in Categories)
                {
                    upgrades.Stage[category] = 0;
                    upgrades.Levels[category] = 0;
                }
                player.Upgrades[carId] = upgrades;
            }
            return upgrades;
        }

        JsonObject CarTuning(JsonObject car)
        {
            string id = "car_attribute_" + (string)car["r"]["n"];
            return Seed["carTuning"].AsArray().First(row => (string)row["id"] == id).AsObject();
        }

        // The inventory name of a category's part of a rank for the car's class, e.g. "1_engine_2".
        string PartName(JsonObject car, string category, int rank)
        {
            return (int)CarTuning(car)["class"] + "_" + (string)UpgradeTuning("partNames")[category] + "_" + rank;
        }

        // The user level the player's xp has reached (1 from the start), on the levels table the client's level comes from.
        int UserLevel(Player player)
        {
            long xp = player.Resource("xp");
            return Seed["levels"]["xp"].AsArray().Count(threshold => (long)threshold <= xp);
        }

        long HardCurrencyFor(long softCurrency, long upgradePoints)
        {
            return (softCurrency + Setting("scPerHc") - 1) / Setting("scPerHc") + (upgradePoints + Setting("upPerHc") - 1) / Setting("upPerHc");
        }

        int UsedStages(CarUpgrades upgrades)
        {
            return Categories.Sum(category => (int)Stages[upgrades.Stage[category]]["pc"]);
        }

        // What the category's next purchase costs and brings: a level at its stage, or the next stage once the
        // stage's levels are full; nothing (all 0) at the last stage's end.
        JsonObject NextCost(JsonObject car, CarUpgrades upgrades, string category)
        {
            int stage = upgrades.Stage[category];
            JsonObject cost = new JsonObject { ["sc"] = 0L, ["up"] = 0L, ["hc"] = 0L, ["time"] = 0L, ["pi"] = 0L };
            JsonNode row = null;
            if (upgrades.Levels[category] < (stage + 1) * LevelsPerStage) row = Stages[stage]["level"];
            else if (stage < MaxStage) row = Stages[stage + 1]["stage"];
            if (row != null)
            {
                JsonObject tuning = CarTuning(car);
                cost["sc"] = (long)Math.Round((double)row["sc"] * (double)tuning["sccm"]);
                cost["up"] = (long)Math.Round((double)row["up"] * (double)tuning["upcm"]);
                cost["hc"] = (long)row["hc"];
                cost["time"] = (long)row["time"];
                cost["pi"] = (long)row["pi"];
            }
            return cost;
        }

        // A category's attribute gains: each level adds its increments once, each stage stageAttributeFactor times.
        Dictionary<string, double> Attributes(CarUpgrades upgrades)
        {
            Dictionary<string, double> totals = new Dictionary<string, double>();
            foreach (string category in Categories)
            {
                double steps = upgrades.Levels[category] + Setting("stageAttributeFactor") * upgrades.Stage[category];
                foreach (KeyValuePair<string, JsonNode> increment in UpgradeTuning("attributes")[category].AsObject())
                {
                    double total;
                    totals.TryGetValue(increment.Key, out total);
                    totals[increment.Key] = total + steps * (double)increment.Value;
                }
            }
            return totals;
        }

        long PiIncrease(CarUpgrades upgrades)
        {
            long pi = 0;
            foreach (string category in Categories)
            {
                for (int level = 0; level < upgrades.Levels[category]; level++) pi += (long)Stages[level / LevelsPerStage]["level"]["pi"];
                for (int stage = 1; stage <= upgrades.Stage[category]; stage++) pi += (long)Stages[stage]["stage"]["pi"];
            }
            return pi;
        }

        static JsonObject ToJson(Dictionary<string, double> values)
        {
            JsonObject json = new JsonObject();
            foreach (KeyValuePair<string, double> value in values) json[value.Key] = value.Value;
            return json;
        }

        // The car's state as CarUpgradeState reads it.
        JsonObject UpgradeState(Player player, JsonObject car)
        {
            string carId = (string)car["carId"];
            CarUpgrades upgrades = UpgradesOf(player, carId);
            int budget = (int)CarTuning(car)["supgd"];
            JsonObject info = new JsonObject();
            foreach (string category in Categories)
            {
                int stage = upgrades.Stage[category];
                JsonObject cost = NextCost(car, upgrades, category);
                // What the next purchase adds, as the stats the screens show.
                double steps = upgrades.Levels[category] < (stage + 1) * LevelsPerStage ? 1 : (stage < MaxStage ? Setting("stageAttributeFactor") : 0);
                JsonArray stats = new JsonArray();
                if (steps > 0)
                {
                    foreach (KeyValuePair<string, JsonNode> increment in UpgradeTuning("attributes")[category].AsObject())
                    {
                        stats.Add(new JsonObject { ["n"] = increment.Key, ["v"] = steps * (double)increment.Value });
                    }
                }
                info[category] = new JsonObject
                {
                    ["stage"] = stage,
                    ["maxStage"] = MaxStage,
                    ["progress"] = upgrades.Levels[category],
                    ["minProgress"] = stage * LevelsPerStage,
                    ["maxProgress"] = (stage + 1) * LevelsPerStage,
                    ["maxLevels"] = (MaxStage + 1) * LevelsPerStage,
                    ["sc"] = cost["sc"].DeepClone(),
                    ["up"] = cost["up"].DeepClone(),
                    ["hc"] = cost["hc"].DeepClone(),
                    ["time"] = cost["time"].DeepClone(),
                    ["pi"] = cost["pi"].DeepClone(),
                    ["pc"] = Stages[stage]["pc"].DeepClone(),
                    ["npc"] = Stages[Math.Min(stage + 1, MaxStage)]["pc"].DeepClone(),
                    ["levelNeeded"] = stage < MaxStage ? Stages[stage + 1]["userLevel"].DeepClone() : 0,
                    ["hasItem"] = stage < MaxStage && player.Count(PartName(car, category, stage + 1)) > 0,
                    ["stats"] = stats,
                };
            }
            return new JsonObject
            {
                ["carId"] = carId,
                ["maxUpgradeStages"] = budget,
                ["currentUpgradeStages"] = UsedStages(upgrades),
                ["maxUpgradeLevels"] = (Categories.Length + budget) * LevelsPerStage,
                ["currentUpgradeLevels"] = Categories.Sum(category => upgrades.Levels[category]),
                ["currUpgrades"] = ToJson(Attributes(upgrades)),
                ["upgradeInfo"] = info,
            };
        }

        static void Apply(CarUpgrades upgrades, string type, string category)
        {
            if (type == "stage") upgrades.Stage[category]++;
            else upgrades.Levels[category]++;
        }

        // The car's record follows its upgrades (pi, pu); both the record and the upgrade state are pushed.
        void CarChanged(Player player, JsonObject car)
        {
            CarUpgrades upgrades = UpgradesOf(player, (string)car["carId"]);
            car["pi"] = (long)CarTuning(car)["pi"] + PiIncrease(upgrades);
            car["pu"] = ToJson(Attributes(upgrades));
            player.Push("OwnedCarsManager", "car-updated", new JsonObject { ["car"] = car.DeepClone() });
            player.Push("PerformanceUpgradeManager", "upgradesUpdated", UpgradeState(player, car));
        }

        // Which parts are in stock changed: every car's state again.
        void PushUpgradeStates(Player player)
        {
            player.Push("PerformanceUpgradeManager", "upgradesUpdated", CarUpgradesLoginData(player));
        }

        // The client's ResourcesManager and InventoryManager take the new amounts from these pushes.
        static void ResourcesChanged(Player player, params string[] types)
        {
            JsonObject resources = new JsonObject();
            foreach (string type in types) resources[type] = new JsonObject { ["amount"] = player.Resource(type) };
            player.Push("ResourcesManager", "update", new JsonObject { ["resources"] = resources });
        }

        static void InventoryChanged(Player player, params string[] items)
        {
            JsonObject counts = new JsonObject();
            foreach (string item in items) counts[item] = player.Count(item);
            player.Push("InventoryManager", "update", new JsonObject { ["items"] = counts });
        }

        static JsonArray MechanicsData(Player player)
        {
            return new JsonArray(player.MechanicTasks.Select(task =>
            {
                JsonObject json = new JsonObject { ["carId"] = task.CarId, ["ts"] = task.End, ["ut"] = task.Type, ["tid"] = task.Id };
                if (task.Category != null) json["uc"] = task.Category;
                return (JsonNode)json;
            }).ToArray());
        }

        void StartTask(Player player, MechanicTask task)
        {
            task.Id = "task" + ++player.LastTaskId;
            player.MechanicTasks.Add(task);
            long delay = Math.Max(0, task.End * 1000 - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            task.Timer = new Timer(_ =>
            {
                lock (_lock)
                {
                    if (player.MechanicTasks.Contains(task)) Finish(player, task);
                }
            }, null, delay, Timeout.Infinite);
            player.Push("PerformanceUpgradeManager", "refresh_mechanics", MechanicsData(player));
        }

        long HurryCost(MechanicTask task)
        {
            long left = Math.Max(0, task.End - Now);
            return (left + Setting("hurrySecondsPerHc") - 1) / Setting("hurrySecondsPerHc");
        }

        void Hurry(Player player, MechanicTask task)
        {
            player.Resources["hc"] = player.Resource("hc") - HurryCost(task);
            ResourcesChanged(player, "hc");
            Finish(player, task);
        }

        // A hurry item's redeemer (n: seconds, negative) moves the end of the task the context names ({timerId, carId})
        // by amount times n; a task at its end is done at once.
        void HurryByItem(Player player, string seconds, long amount, JsonNode context)
        {
            MechanicTask task = player.MechanicTasks.Find(t => context != null && t.Id == (string)context["timerId"] && t.CarId == (string)context["carId"]);
            if (task == null) throw new Refusal("no task for " + context);
            task.End += amount * long.Parse(seconds);
            if (task.End <= Now)
            {
                Finish(player, task);
                return;
            }
            task.Timer.Change(task.End * 1000 - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), Timeout.Infinite);
            player.Push("PerformanceUpgradeManager", "refresh_mechanics", MechanicsData(player));
        }

        // The mechanic is done: the level, stage or repair takes effect and the mechanic is free again.
        void Finish(Player player, MechanicTask task)
        {
            player.MechanicTasks.Remove(task);
            task.Timer.Dispose();
            JsonObject car = player.Cars.Find(c => (string)c["carId"] == task.CarId);
            if (car != null)
            {
                if (task.Type == "repair")
                {
                    car["cond"]["cur"] = car["cond"]["tot"].DeepClone();
                    car["busyUntil"] = 0;
                    player.Push("OwnedCarsManager", "car-updated", new JsonObject { ["car"] = car.DeepClone() });
                }
                else
                {
                    Apply(UpgradesOf(player, task.CarId), task.Type, task.Category);
                    CarChanged(player, car);
                }
            }
            player.Push("PerformanceUpgradeManager", "refresh_mechanics", MechanicsData(player));
        }

        // The cars go; each leaves salvageParts (min to max) first-rank parts of its class (what the first stage takes), in random categories.
        JsonObject Salvage(Player player, string[] carIds)
        {
            List<JsonObject> cars = carIds.Select(id => FindCar(player, id)).ToList();
            Dictionary<string, long> parts = new Dictionary<string, long>();
            JsonArray range = Seed["performanceUpgrades"]["salvageParts"].AsArray();
            foreach (JsonObject car in cars)
            {
                int count = Random.Shared.Next((int)range[0], (int)range[1] + 1);
                for (int i = 0; i < count; i++)
                {
                    string part = PartName(car, Categories[Random.Shared.Next(Categories.Length)], 1);
                    long had;
                    parts.TryGetValue(part, out had);
                    parts[part] = had + 1;
                }
                string carId = (string)car["carId"];
                player.Cars.Remove(car);
                player.Upgrades.Remove(carId);
                foreach (MechanicTask task in player.MechanicTasks.FindAll(t => t.CarId == carId))
                {
                    task.Timer.Dispose();
                    player.MechanicTasks.Remove(task);
                }
            }
            JsonArray redeemers = new JsonArray();
            foreach (KeyValuePair<string, long> part in parts)
            {
                player.Inventory[part.Key] = player.Count(part.Key) + part.Value;
                redeemers.Add(new JsonObject { ["t"] = "inv", ["n"] = part.Key, ["q"] = part.Value });
            }
            InventoryChanged(player, parts.Keys.ToArray());
            return new JsonObject { ["transactionComplete"] = true, ["storeResult"] = new JsonObject { ["redeemers"] = redeemers } };
        }
    }
}
