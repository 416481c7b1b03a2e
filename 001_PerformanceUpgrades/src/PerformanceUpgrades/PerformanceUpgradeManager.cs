/*
 * Keeps the client's view of car performance upgrades, repairs, salvage and mechanics in step with
 * the server, and wraps each server call in a callback that updates local state first. Initialize
 * must run before Connect: it creates the MechanicsManager and API object that Connect and every
 * request use, and it starts a once-a-second poll. Connect seeds the per-car upgrade cache, the
 * static car table and the mechanics data from the login payload. Later changes come in through
 * server push messages in Async or through the request methods. Each cache change is announced
 * through OnUpgradeStateUpdate, and each successful upgrade purchase through
 * OnUpgradeTransactionComplete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EB.Sparx;
using UnityEngine;

namespace PerformanceUpgrades
{
    public class PerformanceUpgradeManager : SubSystem
    {
        public const int NumStageUpgrades = 4;

        /// <summary>
        /// How an upgrade is paid for; the request sends the matching string from
        /// PURCHASE_TYPE_TAGS, not the enum value.
        /// </summary>
        public enum PURCHASE_TYPE
        {
            HARD_CURRENCY,
            SOFT_CURRENCY,
            SOFT_WITH_HARD_TOP_UP
        }

        public static readonly Dictionary<PURCHASE_TYPE, string> PURCHASE_TYPE_TAGS = new Dictionary<PURCHASE_TYPE, string> { 
            { PURCHASE_TYPE.HARD_CURRENCY, "hc" },
            { PURCHASE_TYPE.SOFT_CURRENCY, "sc" },
            { PURCHASE_TYPE.SOFT_WITH_HARD_TOP_UP, "mixed" }
        };

        public enum UPGRADE_CATEGORY
        {
            BALANCE,
            CONTROL,
            NOS,
            SHIFTING,
            TOP_SPEED,
            WEIGHT
        }

        public static readonly Dictionary<UPGRADE_CATEGORY, string> UPGRADE_CATEGORY_TAGS = new Dictionary<UPGRADE_CATEGORY, string>
        {
            { UPGRADE_CATEGORY.BALANCE, "balance" },
            { UPGRADE_CATEGORY.CONTROL, "control" },
            { UPGRADE_CATEGORY.NOS, "nos" },
            { UPGRADE_CATEGORY.SHIFTING, "shifting" },
            { UPGRADE_CATEGORY.TOP_SPEED, "topspeed" },
            { UPGRADE_CATEGORY.WEIGHT, "weight" }
        };

        /// <summary>
        /// Names used for upgrade parts in inventory redeemer data; ProcessInventoryRedeemer
        /// searches these values to map a part name back to its category.
        /// </summary>
        public static readonly Dictionary<UPGRADE_CATEGORY, string> UPGRADE_INVENTORY_ITEM_TAGS = new Dictionary<UPGRADE_CATEGORY, string>
        {
            { UPGRADE_CATEGORY.BALANCE, "swaybar" },
            { UPGRADE_CATEGORY.CONTROL, "tires" },
            { UPGRADE_CATEGORY.NOS, "nitrous" },
            { UPGRADE_CATEGORY.SHIFTING, "gearbox" },
            { UPGRADE_CATEGORY.TOP_SPEED, "engine" },
            { UPGRADE_CATEGORY.WEIGHT, "body" }
        };

        /// <summary>
        /// Raised after a successful upgrade purchase, after the caller's own callback has run.
        /// </summary>
        public EB.Action<CarUpgradeTransaction> OnUpgradeTransactionComplete;
        /// <summary>
        /// Receives whichever batch of states was just loaded or fetched, which may be only part of
        /// the cache and, from GetUpgradesForCars, may be null.
        /// </summary>
        public EB.Action<List<CarUpgradeState>> OnUpgradeStateUpdate;

        public static PerformanceUpgradeManager Instance { get; private set; }
        /// <summary>
        /// Upgrade state per car, keyed by car id; entries are replaced whole and never merged.
        /// </summary>
        private Dictionary<string, CarUpgradeState> _carUpgradeStateCache = new Dictionary<string, CarUpgradeState>();
        /// <summary>
        /// Null until Connect parses the login data and again after Disconnect; GetStaticCarData
        /// returns null in that window.
        /// </summary>
        public Dictionary<string, StaticCarData> staticCarData { get; private set; }
        public MechanicsManager MechanicsManager;
        private PerformanceUpgradesAPI _api;

        /// <summary>
        /// Clears all state before reloading it, so a reconnect never keeps entries from an earlier
        /// session. Missing login keys fall back to empty collections, which leave the cache and
        /// the static table empty.
        /// </summary>
        public override void Connect()
        {
            ClearCaches();
            staticCarData = null;
            MechanicsManager.Reset();
            UpdateCarUpgradeStateCache(EB.Dot.Array("carUpgrades", Hub.LoginManager.LoginData, new ArrayList()));

            Hashtable serverData = EB.Dot.Object("gachaCarInfo", Hub.LoginManager.LoginData, new Hashtable());
            ParseStaticCarData(serverData);

            ArrayList mechanicsData = EB.Dot.Array("mechanicsData", Hub.LoginManager.LoginData, new ArrayList());
            MechanicsManager.Refresh(mechanicsData);
            // Listeners are set up only after the first Refresh, so they start with data already
            // in place.
            MechanicsManager.SetupListeners();

            State = SubSystemState.Connected;
        }

        /// <summary>
        /// The polling coroutine keeps running after disconnect; it checks State each tick and
        /// stops asking for mechanics data.
        /// </summary>
        public override void Disconnect(bool isLogout)
        {
            ClearCaches();
            staticCarData = null;
            MechanicsManager.Reset();
            State = SubSystemState.Disconnected;
        }

        public override void Initialize(Config config)
        {
            Instance = this;
            MechanicsManager = new MechanicsManager();
            _api = new PerformanceUpgradesAPI(EB.Sparx.Hub.Instance.ApiEndPoint);
            // The poll starts here rather than in Connect, so it is started only once however many
            // times the subsystem reconnects.
            StartCoroutine(Update());
        }

        private static Dictionary<string,int> adv;
        /// <summary>
        /// Handles server push messages by name; names not listed are ignored.
        /// </summary>
        public override void Async(string message, object payload)
        {
            switch (message)
            {
                case "refresh":
                {
                    // Drops every cached state and then fetches all owned cars again; with no
                    // OwnedCarsManager the cache is simply left empty.
                    ClearCaches();
                    if (OwnedCarsManager.Instance != null)
                    {
                        GetUpgradesForCars(OwnedCarsManager.Instance.OwnedCarIds, null);
                    }
                    break;
                }
                case "refresh_mechanics":
                    MechanicsManager.Refresh(payload);
                    break;
                case "upgradesUpdated":
                {
                    // The payload may be one car record rather than a list, so a lone record is
                    // wrapped in a one-item list. Each item is later read as a Hashtable.
                    ArrayList ar = payload as ArrayList;
                    if (ar == null)
                    {
                        ArrayList arr = new ArrayList();
                        arr.Add(payload);
                        ar = arr;
                    }
                    UpdateCarUpgradeStateCache(ar);
                }
                break;
            }
        }

        /// <summary>
        /// Empties the upgrade cache only; static car data and mechanics are reset separately by
        /// Connect and Disconnect.
        /// </summary>
        public void ClearCaches()
        {
            _carUpgradeStateCache.Clear();
        }

        /// <summary>
        /// Returns the live dictionary itself, so changes a caller makes go straight into the
        /// cache.
        /// </summary>
        public Dictionary<string, CarUpgradeState> GetUpgradesCache()
        {
            return _carUpgradeStateCache;
        }

        /// <summary>
        /// Sends a stage upgrade request, or only prices it when isDryRun is set. On success the
        /// reply becomes a CarUpgradeTransaction, handed first to onComplete and then to
        /// OnUpgradeTransactionComplete. Unlike PurchasePartUpgrade, the event here is raised for
        /// dry runs too. On error onComplete gets the error and null.
        /// </summary>
        public void PurchaseStageUpgrade(
            string carId,
            UPGRADE_CATEGORY upgradeCategory,
            PURCHASE_TYPE purchaseType,
            bool authoriseCompleteUpgradeInProgress,
            bool isDryRun,
            EB.Action<string, CarUpgradeTransaction> onComplete)
        {
            _api.PurchaseStageUpgrade(
                carId,
                upgradeCategory,
                PURCHASE_TYPE_TAGS[purchaseType],
                authoriseCompleteUpgradeInProgress,
                isDryRun,
                (err, data) => {
                    if (string.IsNullOrEmpty(err))
                    {
                        var upgradeTransaction = new CarUpgradeTransaction(data);
                        if (onComplete != null)
                        {
                            onComplete(err, upgradeTransaction);
                        }

                        if (OnUpgradeTransactionComplete != null)
                        {
                            OnUpgradeTransactionComplete(upgradeTransaction);
                        }
                    }
                    else
                    {
                        if (onComplete != null)
                        {
                            onComplete(err, null);
                        }
                    }
                });
        }

        /// <summary>
        /// Passes a CombineInventoryPartTransaction to onComplete even when err is set, so the
        /// callback must check err before using the result.
        /// </summary>
        public void CombineInventoryPart(string partId, EB.Action<string, CombineInventoryPartTransaction> onComplete)
        {
            _api.CombineInventoryPart(
                partId,
                (err, result) => {
                    if (onComplete != null)
                    {
                        onComplete(err, new CombineInventoryPartTransaction(result));
                    }
                });
        }


        /// <summary>
        /// Same flow as PurchaseStageUpgrade, but OnUpgradeTransactionComplete is raised only for
        /// real purchases, never for dry runs.
        /// </summary>
        public void PurchasePartUpgrade(string carId, UPGRADE_CATEGORY upgradeCategory, PURCHASE_TYPE purchaseType, bool authoriseCompleteUpgradeInProgress, bool isDryRun, EB.Action<string, CarUpgradeTransaction> onComplete)
        {
            _api.PurchasePartUpgrade(
                carId,
                upgradeCategory,
                PURCHASE_TYPE_TAGS[purchaseType],
                authoriseCompleteUpgradeInProgress,
                isDryRun,
                (err, data) =>
                {
                    if (string.IsNullOrEmpty(err))
                    {
                        var upgradeTransaction = new CarUpgradeTransaction(data);
                        if (onComplete != null)
                        {
                            onComplete(err, upgradeTransaction);
                        }

                        if (!isDryRun && OnUpgradeTransactionComplete != null)
                        {
                            OnUpgradeTransactionComplete(upgradeTransaction);
                        }
                    }
                    else
                    {
                        if (onComplete != null)
                        {
                            onComplete(err, null);
                        }
                    }
                });
        }

        /// <summary>
        /// Reads each entry as a Hashtable and stores it under its CarId. A later entry with the
        /// same id replaces an earlier one, so for two records of car "x" the cache keeps the
        /// second. Listeners get only this batch, not the whole cache, even when the batch is
        /// empty.
        /// </summary>
        private List<CarUpgradeState> UpdateCarUpgradeStateCache(ArrayList carUpgrades)
        {
            List<CarUpgradeState> updatedCarUpgradeStates = new List<CarUpgradeState>();

            foreach(Hashtable carUpgradeHash in carUpgrades)
            {
                CarUpgradeState carUpgradeState = new CarUpgradeState(carUpgradeHash);
                _carUpgradeStateCache[carUpgradeState.CarId] = carUpgradeState;
                updatedCarUpgradeStates.Add(carUpgradeState);
            }

            if (OnUpgradeStateUpdate != null)
            {
                OnUpgradeStateUpdate(updatedCarUpgradeStates);
            }

            return updatedCarUpgradeStates;
        }

        /// <summary>
        /// Refreshes mechanics only on success; onComplete runs either way and gets the error,
        /// which is null or empty on success.
        /// </summary>
        public void GetMechanicStatus(EB.Action<string> onComplete)
        {
            _api.GetMechanicStatus((error, payload) =>
            {
                if (string.IsNullOrEmpty(error))
                {
                    ArrayList mechanicsData = EB.Dot.Array("mechanicsData", payload, null);
                    MechanicsManager.Refresh(mechanicsData);
                }

                if (onComplete != null)
                {
                    onComplete(error);
                }
            });
        }

        /// <summary>
        /// Serves cached cars directly and asks the server only for the rest, unless
        /// forceRefreshCache makes every id go to the server. Empty ids are logged and skipped.
        /// Example: ids {"a","b"} with only "a" cached asks for ["b"] and returns [a-state,
        /// b-state].
        /// </summary>
        public void GetUpgradesForCars(string[] carIds, EB.Action<string, List<CarUpgradeState>> onComplete, bool forceRefreshCache = false)
        {
            List<string> requestCarIds = new List<string>();
            List<CarUpgradeState> results = new List<CarUpgradeState>();

            foreach (var carId in carIds)
            {
                if (string.IsNullOrEmpty(carId))
                {
                    EB.Debug.LogError("Client must specify a carId to get info on!");
                    continue;
                }
                else if (!forceRefreshCache && _carUpgradeStateCache.ContainsKey(carId))
                {
                    results.Add(_carUpgradeStateCache[carId]);
                }
                else
                {
                    requestCarIds.Add(carId);
                }
            }

            // An empty carIds array still makes a request, with no ids. Ids that are all empty
            // strings fall through to the else branch and return an empty list without a call.
            if (requestCarIds.Count > 0 || carIds.Length == 0)
            {
                _api.GetUpgradesForCars(
                    requestCarIds.ToArray(),
                    (err, data) => {
                        if (string.IsNullOrEmpty(err))
                        {
                            // This update raises OnUpgradeStateUpdate once with just the fetched
                            // states; another event with the combined list follows below.
                            List<CarUpgradeState> updatedStates = UpdateCarUpgradeStateCache(EB.Dot.Array("carUpgrades", data, new ArrayList()));
                            for (int i = 0; i < updatedStates.Count; i ++) 
                            {
                                results.Add(updatedStates[i]);
                            }
                        }
                        else
                        {
                            Debug.LogError("Error requesting car upgrade data: " + err);
                            // On failure the cached results gathered above are dropped too, and
                            // the callback still gets a null error, so callers can spot failure
                            // only by the null list.
                            results = null;
                        }

                        if(onComplete != null)
                        {
                            onComplete(null, results);
                        }

                        if (OnUpgradeStateUpdate != null)
                        {
                            // Second notification, carrying cached plus fetched states, or null
                            // after an error.
                            OnUpgradeStateUpdate(results);
                        }
                    });
            }
            else
            {
                if (onComplete != null)
                {
                    onComplete(null, results);
                }
            }
        }

        /// <summary>
        /// Empty ids fail at once with a localisation key as the error text. A cache hit answers
        /// without raising OnUpgradeStateUpdate. A fetched state is stored under the requested id
        /// rather than the id inside the reply, and listeners get it as a one-item list.
        /// </summary>
        public void GetUpgradesForSingleCar(string carId, EB.Action<string, CarUpgradeState> onComplete)
        {
            if (string.IsNullOrEmpty(carId))
            {
                EB.Debug.LogError("Client must specify a carId to get info on!");
                if(onComplete != null)
                {
                    onComplete("ID_UI_SERVER_DISCONNECTED_TITLE", null);
                }
                return;
            }
            
            if (_carUpgradeStateCache.ContainsKey(carId))
            {
                if (onComplete != null)
                {
                    onComplete(null, _carUpgradeStateCache[carId]);
                }
            }
            else
            {
                _api.GetUpgradesForSingleCar(
                    carId, 
                    (err, data) =>
                    {
                        if(string.IsNullOrEmpty(err))
                        {
                            var carState = new CarUpgradeState(data);
                            _carUpgradeStateCache[carId] = carState;

                            if (onComplete != null)
                            {
                                onComplete(null, carState);
                            }

                            if (OnUpgradeStateUpdate != null)
                            {
                                List<CarUpgradeState> carStates = new List<CarUpgradeState>();
                                carStates.Add(carState);
                                OnUpgradeStateUpdate(carStates);
                            }
                        }
                        else
                        {
                            if(onComplete != null)
                            {
                                onComplete(err, null);
                            }
                        }
                    });
            }
        }

        /// <summary>
        /// The transaction is built whenever the server sent data, even with an error. The owned
        /// car record is replaced only when the transaction says it is complete. The error and
        /// transaction are then passed on unchanged.
        /// </summary>
        public void PurchaseCarRepair(string carId, EB.Action<string, CarRepairTransaction> onComplete)
        {
            _api.PurchaseCarRepair(carId, 
                (err, data) => {
                    CarRepairTransaction carRepairPurchase = null;
                    if (data != null)
                    {
                        carRepairPurchase = new CarRepairTransaction(data);
                    }
                    if (carRepairPurchase != null && carRepairPurchase.TransactionComplete)
                    {
                        OwnedCarsManager.Instance.AddOrUpdateCar(carRepairPurchase.UpdatedCarRecord);
                    }
                    if(onComplete != null)
                    {
                        onComplete(err, carRepairPurchase);
                    }
                });
        }

        /// <summary>
        /// Same handling as PurchaseCarRepair, used to finish a repair early through a separate
        /// endpoint.
        /// </summary>
        public void HurryCarRepair(string carId, EB.Action<string, CarRepairTransaction> onComplete)
        {
            _api.HurryCarRepair(carId, 
                (err, data) => {
                    CarRepairTransaction carRepairHurry = null;
                    if (data != null)
                    {
                        carRepairHurry = new CarRepairTransaction(data);
                    }
                    if (carRepairHurry != null && carRepairHurry.TransactionComplete)
                    {
                        OwnedCarsManager.Instance.AddOrUpdateCar(carRepairHurry.UpdatedCarRecord);
                    }
                    if(onComplete != null)
                    {
                        onComplete(err, carRepairHurry);
                    }
                });
        }

        /// <summary>
        /// The car is removed locally only when the reply has transactionComplete set; a missing
        /// flag counts as false, so the car stays.
        /// </summary>
        public void SalvageCar(string carId, EB.Action<string> onComplete)
        {
            _api.SalvageCar(carId, 
                (err, data) => {
                    bool transactionComplete = EB.Dot.Bool("transactionComplete", data, false);
                    if(transactionComplete)
                    {
                        OwnedCarsManager.Instance.RemoveCar(carId);
                    }
                    if(onComplete != null)
                    {
                        onComplete(err);
                    }
                });
        }

        /// <summary>
        /// On completion every requested id is removed, not only ids named in the reply. Rewards
        /// are read from storeResult.redeemers, and an empty list is passed when either key is
        /// missing.
        /// </summary>
        public void SalvageCars(string[] carIds, EB.Action<string, List<RedeemerItem>> onComplete)
        {
            _api.SalvageCars(carIds, 
                (err, data) => {
                    bool transactionComplete = EB.Dot.Bool("transactionComplete", data, false);
                    if (transactionComplete)
                    {
                        foreach (var carId in carIds)
                        {
                            OwnedCarsManager.Instance.RemoveCar(carId);
                        }
                    }
                    Hashtable storeResult = EB.Dot.Object("storeResult", data, new Hashtable());
                    List<RedeemerItem> redeemerItems = EB.Dot.List<RedeemerItem>("redeemers", storeResult, new List<RedeemerItem>());
                    if(onComplete != null)
                    {
                        onComplete(err, redeemerItems);
                    }
                });
        }

        /// <summary>
        /// Polls once a second while connected and requests mechanics status whenever
        /// MechanicsManager reports stale data. The result is not awaited, so a slow reply can lead
        /// to repeated requests on later ticks.
        /// </summary>
        private IEnumerator Update()
        {
            while(true)
            {
                if(State == SubSystemState.Connected)
                {
                    if(MechanicsManager.NeedsDataRefresh())
                    {
                        GetMechanicStatus(null);
                    }
                }

                yield return new WaitForSeconds(1.0f);
            }
        }

        /// <summary>
        /// Builds a new table from the login map, keyed by car name; each value is read as a
        /// Hashtable of that car's fields.
        /// </summary>
        private void ParseStaticCarData(Hashtable serverData)
        {
            staticCarData = new Dictionary<string, StaticCarData>();
            foreach (DictionaryEntry entry in serverData)
            {
                string carName = entry.Key as string;
                Hashtable carData = entry.Value as Hashtable;
                StaticCarData carStaticData = new StaticCarData(carName, carData);
                staticCarData.Add(carName, carStaticData);
            }
        }

        /// <summary>
        /// Trims the name with CarDB.TrimCarNamePrefix before lookup, since the table keys come
        /// straight from the server map. Returns null and logs an error when data is not loaded,
        /// the trimmed name is empty or the car is unknown; the log shows the trimmed name.
        /// </summary>
        public StaticCarData GetStaticCarData(string carName)
        {
            StaticCarData result = null;
            if (staticCarData != null)
            {
                carName = CarDB.TrimCarNamePrefix(carName);
                if (!string.IsNullOrEmpty(carName))
                {
                    staticCarData.TryGetValue(carName, out result);
                }
            }

            if (result == null)
            {
                EB.Debug.LogError("No static car data found for carId:'{0}'", carName != null ? carName : "<null>");
            }
            return result;
        }

        /// <summary>
        /// Fixed per-model data read from the server's car info: stage count, maximum PI and
        /// quality tier.
        /// </summary>
        public class StaticCarData
        {
            public enum CarQuality
            {
                Used,
                Stock,
                Performance,
                Hero,
                Perf_hero,
                Story
            }

            public string carName;
            public int stageUpgrades;
            public int maxPI;
            public CarQuality carQuality;

            public StaticCarData(string carName, Hashtable data)
            {
                this.carName = carName;
                // Short server keys: "st" is the stage upgrade count, "maxpi" the maximum PI and
                // "ct" the quality name. Missing values become 0, 0 and "stock".
                stageUpgrades = EB.Dot.Integer("st", data, 0);
                maxPI = EB.Dot.Integer("maxpi", data, 0);
                string quality = EB.Dot.String("ct", data, "stock");
                carQuality = EB.Util.GetEnumValueFromString<CarQuality>(quality);
            }

            public override string ToString()
            {
                return string.Format("carName: {0} stageUpgrades:{1} maxPI:{2} carQuality:{3}", carName, stageUpgrades, maxPI, carQuality);
            }
        }

        public enum UPGRADE_ATTRIBUTE_TYPE
        {
            INCREASED_PI,
            TORQUE_BOOST,
            STREET_RATING,
            DRAG_RATING,
            DRIFT_RATING,
            FLYWHEEL_DELAY,
            NOS_TORQUE,
            NOS_DURATION,
            NOS_REFILL,
            REDZONE,
            MASS,
            JUMP_BOOST,

            PERFECT_SHIFT_TORQUE_BOOST,
            PERFECT_SHIFT_BOOST_DURATION,
            PERFECT_DRIFT_TORQUE_BOOST,
            PERFECT_DRIFT_BOOST_DURATION,
            LANE_CHANGE_BRAKE_FORCE,
            DRIFT_SPEED_PERCENTAGE,
            PERFECT_LAUNCH_WINDOW,
            LAUNCH_BASE_SKID
        }

        /// <summary>
        /// Parses redeemer data of the form "&lt;class&gt;_&lt;part&gt;_&lt;rank&gt;", where class
        /// counts from 1. Example: "2_tires_3" gives the second CAR_CLASS value, category CONTROL
        /// (tires) and rank 3. Returns null with a log message when there are not exactly three
        /// tokens, the class is not above zero or the rank is negative.
        /// </summary>
        public InventoryRedeemerTranslator.InventoryRedeemerItemData ProcessInventoryRedeemer(RedeemerItem item)
        {
            InventoryRedeemerTranslator.InventoryRedeemerItemData result = null;

            int parsedInt = 0;

            string[] tokens = item.Data.Split(new char[] {'_'});
            if (tokens.Length == 3)
            {
                int.TryParse(tokens[0], out parsedInt );
                if (parsedInt > 0)
                {
                    CarDB.CAR_CLASS[] carClasses = EB.Util.GetEnumValues<CarDB.CAR_CLASS>();
                    CarDB.CAR_CLASS carClass = carClasses[parsedInt -1]; //Start from 0, server sends us from 1


                    // A part name found in no UPGRADE_INVENTORY_ITEM_TAGS value leaves the
                    // category at BALANCE without a warning.
                    PerformanceUpgradeManager.UPGRADE_CATEGORY category = PerformanceUpgradeManager.UPGRADE_CATEGORY.BALANCE;
                    foreach (var kvp in PerformanceUpgradeManager.UPGRADE_INVENTORY_ITEM_TAGS)
                    {
                        var value = kvp.Value;
                        if (value == tokens[1])
                        {
                            category = kvp.Key;
                            break;
                        }
                    }

                    // A rank that fails to parse is read as 0 and accepted, because TryParse sets
                    // the output to zero on failure.
                    int.TryParse(tokens[2], out parsedInt );
                    if (parsedInt >= 0)
                    {
                        result = new InventoryRedeemerTranslator.InventoryRedeemerItemData();
                        result.Category = category;
                        result.CarClass =carClass;
                        result.Rank = parsedInt;
                    }
                    else
                    {
                        EB.Debug.Log("Item Rank was less than zero!");
                    }
                }
                else
                {
                    EB.Debug.Log("Couldn't parse car class");
                }
            }
            else
            {
                EB.Debug.Log("Invalid input string of item.Data, Expected length of 3 after split");
            }

            return result;
        }
    }
}
