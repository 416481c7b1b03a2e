/*
 * Drives PerformanceUpgradeManager's purchase, combine and salvage calls for the first car in the
 * login data, on the top speed category. Each test instance makes a fresh Session and sets up
 * server state through debug POST routes. It then makes one asynchronous call and runs the frame
 * loop until the callback has answered. Transactions announced through
 * OnUpgradeTransactionComplete are collected in _completed, so a test can check which purchases
 * the manager reported.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EB.Sparx;
using PerformanceUpgrades;
using UnityEngine;
using SystemsTests;
using Xunit;
using Category = PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_CATEGORY;
using PurchaseType = PerformanceUpgrades.PerformanceUpgradeManager.PURCHASE_TYPE;

namespace PerformanceUpgradeTests
{
    /// <summary>PerformanceUpgradeManager and its MechanicsManager against the server stand-in, driven by the frame loop.</summary>
    [Collection("FrameLoop")]
    public class PerformanceUpgradeManagerTests : IDisposable
    {
        /// <summary>
        /// This is created before the constructor body runs, so the hub and the manager instance
        /// already exist when the constructor reads them. Dispose tears it down after each test.
        /// </summary>
        readonly Session _session = new Session(typeof(OwnedCarsManager), typeof(PerformanceUpgradeManager));
        readonly Hub _hub;
        readonly PerformanceUpgradeManager _manager;
        readonly string _carId;
        readonly List<CarUpgradeTransaction> _completed = new List<CarUpgradeTransaction>();

        public PerformanceUpgradeManagerTests()
        {
            _hub = _session.Hub;
            _manager = PerformanceUpgradeManager.Instance;
            // Every transaction the manager announces during this test is added to _completed, in
            // order.
            _manager.OnUpgradeTransactionComplete += _completed.Add;
            // Takes the carId of the first entry in the login data's cars array, with null as the
            // fallback.
            _carId = EB.Dot.String("carId", EB.Dot.Array("cars", _hub.LoginManager.LoginData, null)[0], null);
        }

        public void Dispose()
        {
            _session.Dispose();
        }

        // A debug route, as the debug menu calls it.
        void Post(string path, Hashtable data)
        {
            Request request = _hub.ApiEndPoint.Post(path);
            foreach (DictionaryEntry entry in data) request.AddData((string)entry.Key, entry.Value);
            Response response = null;
            _hub.ApiEndPoint.Service(request, r => response = r);
            // Service answers through its callback, so the frame loop runs until the response
            // arrives. A route that does not succeed fails the test with its error.
            Session.RunUntil(() => response != null);
            Assert.True(response.sucessful, "" + response.error);
        }

        CarUpgradeTransaction Purchase(bool stage, PurchaseType type, bool isDryRun = false)
        {
            // The value "none" marks "no answer yet". A successful callback passes a null error,
            // and a null start value could not be told apart from that.
            string error = "none";
            CarUpgradeTransaction transaction = null;
            EB.Action<string, CarUpgradeTransaction> done = (err, t) => { error = err; transaction = t; };
            // The stage flag chooses between the stage purchase and the part purchase. Both buy
            // top speed with the same remaining arguments.
            if (stage) _manager.PurchaseStageUpgrade(_carId, Category.TOP_SPEED, type, false, isDryRun, done);
            else _manager.PurchasePartUpgrade(_carId, Category.TOP_SPEED, type, false, isDryRun, done);
            Session.RunUntil(() => error != "none");
            Assert.Null(error);
            return transaction;
        }

        /// <summary>
        /// This is read from the upgrades cache on every access, so it reflects the state left by
        /// the last server answer.
        /// </summary>
        UpgradePartData TopSpeed
        {
            get { return _manager.GetUpgradesCache()[_carId].GetUpgradeData(Category.TOP_SPEED); }
        }

        [Fact]
        public void BuyingAStageUpgradeRaisesTheStageAndTellsTheListeners()
        {
            // The stock stage's levels bought, and a first-rank engine part in the inventory.
            Post("/performance_upgrades/unittest-upgradecar", new Hashtable { { "carId", _carId }, { "quantity", 5 }, { "category", "topspeed" } });
            Post("/performance_upgrades/unittest-addpart", new Hashtable { { "upgradePart", "1_engine_1" } });
            // Both posts are needed before this check: the five levels and the inventory part
            // together make the next stage reachable.
            Assert.True(TopSpeed.CanProgressToNextStage);

            CarUpgradeTransaction transaction = Purchase(true, PurchaseType.HARD_CURRENCY);

            Assert.True(transaction.TransactionComplete);
            // Exactly one event was raised, and it carried the same transaction object the
            // callback received.
            Assert.Equal(new[] { transaction }, _completed);
            Assert.Equal(1, (int)TopSpeed.CurrentStage);
            Assert.Equal(1, (int)_manager.GetUpgradesCache()[_carId].CurrentUpgradeStages);
            // After the stage purchase, no inventory part is left for the new next stage.
            Assert.False(TopSpeed.HasInventoryItemForNextStage);
        }

        [Fact]
        public void APurchaseWithoutEnoughCurrencyComesBackWithItsFailureReason()
        {
            // Takes 5000 sc away so the part level cannot be paid in soft currency.
            Post("/resources/unittest-remove-resource", new Hashtable { { "type", "sc" }, { "amount", 5000 } });

            CarUpgradeTransaction transaction = Purchase(false, PurchaseType.SOFT_CURRENCY);

            Assert.False(transaction.TransactionComplete);
            Assert.Equal(CarUpgradeTransaction.TransactionFailureReason.INSUFFICIENT_NON_HARD_CURRENCY, transaction.FailReason);
            // 150 soft currency short, at 100 a hard currency.
            Assert.Equal(2, (int)transaction.HCReplacement);
            // The failed purchase leaves the level's progress where it was.
            Assert.Equal(0, (int)TopSpeed.CurrentProgress);
        }

        [Fact]
        public void ADryRunSpendsNothingAndIsNoCompletedUpgrade()
        {
            CarUpgradeTransaction transaction = Purchase(false, PurchaseType.SOFT_CURRENCY, isDryRun: true);

            Assert.True(transaction.TransactionComplete);
            Assert.Empty(_completed);
            // A dry run starts no mechanic and announces nothing, yet it still reports itself as
            // complete.
            Assert.False(_manager.MechanicsManager.IsMechanicUpgrading(_carId));
            // All the soft currency is still there.
            Post("/resources/unittest-remove-resource", new Hashtable { { "type", "sc" }, { "amount", 5000 } });
        }

        [Fact]
        public void AMechanicIsBusyWithALevelUntilItIsDone()
        {
            CarUpgradeTransaction transaction = Purchase(false, PurchaseType.SOFT_CURRENCY);

            Assert.True(transaction.TransactionComplete);
            // A paid level is not applied straight away. The mechanic holds it, so progress stays
            // at 0 until the wait ends, and then it reads 1.
            Assert.True(_manager.MechanicsManager.IsMechanicUpgrading(_carId, Category.TOP_SPEED));
            Assert.Equal(0, (int)TopSpeed.CurrentProgress);
            Session.RunUntil(() => !_manager.MechanicsManager.IsMechanicUpgrading(_carId, Category.TOP_SPEED));
            Assert.Equal(1, (int)TopSpeed.CurrentProgress);
        }

        [Fact]
        public void PartsOfOneRankCombineIntoOneOfTheNext()
        {
            Post("/performance_upgrades/unittest-addpart", new Hashtable { { "upgradePart", "1_engine_0" }, { "quantity", 3 } });
            CombineInventoryPartTransaction combined = null;
            _manager.CombineInventoryPart("1_engine_1", (err, t) => combined = t);
            Session.RunUntil(() => combined != null);
            Assert.True(combined.TransactionComplete);
            Assert.True(TopSpeed.HasInventoryItemForNextStage);

            // The first combine used up the three added parts, so a second combine toward the same
            // part fails with INSUFFICIENT_PARTS.
            combined = null;
            _manager.CombineInventoryPart("1_engine_1", (err, t) => combined = t);
            Session.RunUntil(() => combined != null);
            Assert.False(combined.TransactionComplete);
            Assert.Equal(CombineInventoryPartTransaction.TransactionFailureReason.INSUFFICIENT_PARTS, combined.FailReason);
        }

        [Fact]
        public void ASalvagedCarLeavesPartsOfItsClass()
        {
            List<RedeemerItem> redeemers = null;
            // The callback hands back the redeemer items the salvage grants, and the car leaves
            // the owned list.
            _manager.SalvageCars(new[] { _carId }, (err, items) => redeemers = items);
            Session.RunUntil(() => redeemers != null);

            Assert.DoesNotContain(_carId, OwnedCarsManager.Instance.OwnedCarIds);
            // Every granted part's data starts with 1_, and their quantities add up to between
            // three and five.
            Assert.All(redeemers, item => Assert.StartsWith("1_", item.Data));
            Assert.InRange(redeemers.Sum(item => item.Quantity), 3, 5);
        }
    }
}
