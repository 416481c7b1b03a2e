/*
 * Wraps an EB.Sparx EndPoint, given at construction and shared by every call, to make the server's
 * performance upgrade requests. Each public method builds a GET or POST on its path, adds its
 * fields and hands the request to Service. Service stamps the API version and turns the endpoint's
 * response into the callback pair. Purchases, part combining and repair or salvage calls are POSTs
 * that also carry a fresh nonce; the reads are GETs without one.
 */
using System.Collections;
using EB.Sparx;

namespace PerformanceUpgrades
{
    /// <summary>
    /// The server's performance upgrade calls. Each answers (null, the reply) or (the error, null).
    /// </summary>
    public class PerformanceUpgradesAPI
    {
        /// <summary>
        /// Sent as the "api" field on every request, added in Service.
        /// </summary>
        private const int API_VERSION = 1;

        private readonly EndPoint _endPoint;

        public PerformanceUpgradesAPI(EndPoint endPoint)
        {
            _endPoint = endPoint;
        }

        /// <summary>The category of a server tag ("topspeed" …); BALANCE for a tag that is none.</summary>
        public static PerformanceUpgradeManager.UPGRADE_CATEGORY GetCategoryFromName(string name)
        {
            // Walks the tag table and returns the key of the first tag equal to name, so
            // "topspeed" gives the category whose tag is "topspeed".
            foreach (var tag in PerformanceUpgradeManager.UPGRADE_CATEGORY_TAGS)
            {
                if (tag.Value == name)
                {
                    return tag.Key;
                }
            }
            // An unknown name is only logged; the BALANCE fallback looks the same to the caller as
            // a real BALANCE tag.
            EB.Debug.LogWarning("PerformanceUpgradesAPI: no upgrade category '{0}'", name);
            return PerformanceUpgradeManager.UPGRADE_CATEGORY.BALANCE;
        }

        /// <summary>
        /// The stage and level purchases share PurchaseUpgrade and differ only in the upgradeType
        /// string they send.
        /// </summary>
        public void PurchaseStageUpgrade(string carId, PerformanceUpgradeManager.UPGRADE_CATEGORY category, string purchaseType, bool authoriseCompleteUpgradeInProgress, bool isDryRun, EB.Action<string, Hashtable> callback)
        {
            PurchaseUpgrade("stage", carId, category, purchaseType, authoriseCompleteUpgradeInProgress, isDryRun, callback);
        }

        public void PurchasePartUpgrade(string carId, PerformanceUpgradeManager.UPGRADE_CATEGORY category, string purchaseType, bool authoriseCompleteUpgradeInProgress, bool isDryRun, EB.Action<string, Hashtable> callback)
        {
            PurchaseUpgrade("level", carId, category, purchaseType, authoriseCompleteUpgradeInProgress, isDryRun, callback);
        }

        /// <summary>Makes one part of partId's rank out of parts of the rank below.</summary>
        public void CombineInventoryPart(string partId, EB.Action<string, Hashtable> callback)
        {
            Request request = _endPoint.Post("/performance_upgrades/purchasePart");
            request.AddData("partId", partId);
            request.AddData("nonce", Nonce.Generate());
            Service(request, callback);
        }

        public void GetUpgradesForCars(string[] carIds, EB.Action<string, Hashtable> callback)
        {
            Request request = _endPoint.Get("/performance_upgrades/getUpgradesForCars");
            // Ids go as one comma-joined field, e.g. {"a","b"} becomes "a,b"; an empty array sends
            // an empty string.
            request.AddData("carIds", string.Join(",", carIds));
            Service(request, callback);
        }

        public void GetUpgradesForSingleCar(string carId, EB.Action<string, Hashtable> callback)
        {
            Request request = _endPoint.Get("/performance_upgrades/getUpgradesForSingleCar");
            request.AddData("carId", carId);
            Service(request, callback);
        }

        public void GetMechanicStatus(EB.Action<string, Hashtable> callback)
        {
            Service(_endPoint.Get("/performance_upgrades/getMechanicStatus"), callback);
        }

        public void PurchaseCarRepair(string carId, EB.Action<string, Hashtable> callback)
        {
            CarTransaction("/performance_upgrades/purchaseCarRepair", "carId", carId, callback);
        }

        public void HurryCarRepair(string carId, EB.Action<string, Hashtable> callback)
        {
            CarTransaction("/performance_upgrades/hurryCarRepair", "carId", carId, callback);
        }

        public void SalvageCar(string carId, EB.Action<string, Hashtable> callback)
        {
            CarTransaction("/performance_upgrades/salvageCar", "carId", carId, callback);
        }

        public void SalvageCars(string[] carIds, EB.Action<string, Hashtable> callback)
        {
            // Same comma-joined "carIds" field as GetUpgradesForCars, but sent as a POST with a
            // nonce.
            CarTransaction("/performance_upgrades/salvageCars", "carIds", string.Join(",", carIds), callback);
        }

        /// <summary>upgradeType "level" buys the category's next level, "stage" its next stage.</summary>
        private void PurchaseUpgrade(string upgradeType, string carId, PerformanceUpgradeManager.UPGRADE_CATEGORY category, string purchaseType, bool authoriseCompleteUpgradeInProgress, bool isDryRun, EB.Action<string, Hashtable> callback)
        {
            Request request = _endPoint.Post("/performance_upgrades/purchaseUpgrade");
            request.AddData("carId", carId);
            // The category goes out as its server tag, the reverse of the lookup in
            // GetCategoryFromName.
            request.AddData("upgradeCategory", PerformanceUpgradeManager.UPGRADE_CATEGORY_TAGS[category]);
            request.AddData("upgradeType", upgradeType);
            request.AddData("purchaseType", purchaseType);
            request.AddData("authoriseCompleteUpgradeInProgress", authoriseCompleteUpgradeInProgress);
            // The dry-run flag is sent as given; what a dry run answers is up to the server.
            request.AddData("dryRun", isDryRun);
            request.AddData("nonce", Nonce.Generate());
            Service(request, callback);
        }

        private void CarTransaction(string path, string key, string value, EB.Action<string, Hashtable> callback)
        {
            // Shared shape of the car transactions: a POST carrying one key/value pair and a
            // nonce.
            Request request = _endPoint.Post(path);
            request.AddData(key, value);
            request.AddData("nonce", Nonce.Generate());
            Service(request, callback);
        }

        private void Service(Request request, EB.Action<string, Hashtable> callback)
        {
            // The version is added here so that every path carries it, whichever method built the
            // request.
            request.AddData("api", API_VERSION);
            _endPoint.Service(request, response =>
            {
                // With a null callback the request is still sent and its response is dropped.
                if (callback != null)
                {
                    if (response.sucessful)
                    {
                        callback(null, response.hashtable);
                    }
                    else
                    {
                        // The error goes out as a string with a null table, so callers should test
                        // the first argument before reading the second.
                        callback(response.error.ToString(), null);
                    }
                }
            });
        }
    }
}
