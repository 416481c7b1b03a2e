// Stand-in for the game's server: the player's cars. A new player starts with the seed's "startCars"; a car record
// is {carId, r: the recipe (n: the car's name, vu, vuso, tid), pi, cond: {cur, tot}, vuInv, parts, busyUntil}, its
// power index and condition taken from the car's tuning row when the car is added; a car added without visual
// upgrades (no list, or one with none set) gets the start cars' (stock tires). A visual upgrade bought for a car
// (store redeemer "vu") joins its vuInv.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace SparxServer
{
    public sealed partial class Player
    {
        public readonly List<JsonObject> Cars = new List<JsonObject>();
        public int LastCarId;
    }

    public sealed partial class Server
    {
        // A new player's cars.
        void GiveStartCars(Player player)
        {
            foreach (JsonNode recipe in Seed["startCars"].AsArray())
            {
                AddCar(player, recipe.DeepClone().AsObject());
            }
        }

        [LoginData("cars")]
        JsonNode CarsLoginData(Player player)
        {
            return new JsonArray(player.Cars.ConvertAll(car => car.DeepClone()).ToArray());
        }

        // {car: {carId, r}} → {car: the record kept}. A car without an id is added in a free slot (maxcars); a known
        // car takes the new recipe, keeping its car.
        [Route("POST", "/cars/save")]
        JsonNode SaveCar(Call call)
        {
            JsonObject car = call.Data["car"] as JsonObject;
            JsonObject recipe = car == null ? null : car["r"] as JsonObject;
            if (recipe == null) throw new Refusal("missing car");
            string carId = car["carId"] == null ? null : (string)car["carId"];
            JsonObject kept;
            if (string.IsNullOrEmpty(carId))
            {
                if (call.Player.Cars.Count >= call.Player.Resource("maxcars")) throw new Refusal("garage full");
                kept = AddCar(call.Player, recipe.DeepClone().AsObject());
            }
            else
            {
                kept = FindCar(call.Player, carId);
                JsonObject newRecipe = recipe.DeepClone().AsObject();
                newRecipe["n"] = kept["r"]["n"].DeepClone();
                kept["r"] = newRecipe;
            }
            return new JsonObject { ["car"] = kept.DeepClone() };
        }

        // {carId} → {car}: a quarter of the car's total condition off (not below 0), also pushed to the client.
        [Route("POST", "/performance_upgrades/unittest-damagecar")]
        JsonNode UnitTestDamageCar(Call call)
        {
            JsonObject car = FindCar(call.Player, call.Required("carId"));
            long total = (long)car["cond"]["tot"];
            long current = (long)car["cond"]["cur"];
            car["cond"]["cur"] = System.Math.Max(0, current - total / 4);
            call.Player.Push("OwnedCarsManager", "car-updated", new JsonObject { ["car"] = car.DeepClone() });
            return new JsonObject { ["car"] = car.DeepClone() };
        }

        JsonObject AddCar(Player player, JsonObject recipe)
        {
            string name = (string)recipe["n"];
            JsonObject tuning = Seed["carTuning"].AsArray().ToList().Find(row => (string)row["id"] == "car_attribute_" + name) as JsonObject;
            if (tuning == null) throw new Refusal("no car " + name);
            long condition = (long)tuning["tcc"];
            JsonArray vu = recipe["vu"] as JsonArray;
            if (vu == null || vu.All(hash => (int)hash == 0)) recipe["vu"] = Seed["startCars"][0]["vu"].DeepClone();
            JsonObject car = new JsonObject
            {
                ["carId"] = "car" + ++player.LastCarId,
                ["r"] = recipe,
                ["pi"] = tuning["pi"].DeepClone(),
                ["cond"] = new JsonObject { ["cur"] = condition, ["tot"] = condition },
                ["vuInv"] = new JsonArray(),
                ["parts"] = new JsonObject(),
                ["busyUntil"] = 0,
            };
            player.Cars.Add(car);
            return car;
        }

        // A visual upgrade bought for the car the context names ({carId}): the car keeps it in vuInv, by the hash the
        // client knows it by (the store's transaction pushes the car).
        void GrantVisualUpgrade(Player player, string name, JsonNode context)
        {
            if (context == null || context["carId"] == null) throw new Refusal("no car for " + name);
            JsonObject car = FindCar(player, (string)context["carId"]);
            JsonArray owned = car["vuInv"].AsArray();
            int hash = NameHash(name);
            if (!owned.Any(h => (int)h == hash)) owned.Add(hash);
        }

        // The client's hash of a name (32-bit FNV-1a over each character's two bytes).
        static int NameHash(string name)
        {
            uint hash = 2166136261;
            foreach (char c in name)
            {
                hash = (hash ^ (c & 0xffu)) * 16777619;
                hash = (hash ^ (uint)(c >> 8)) * 16777619;
            }
            return (int)hash;
        }

        static JsonObject FindCar(Player player, string carId)
        {
            JsonObject car = player.Cars.Find(c => (string)c["carId"] == carId);
            if (car == null) throw new Refusal("no car " + carId);
            return car;
        }
    }
}
