using System;
using System.Collections;
using System.Linq;
using EB.Sparx;
using PerformanceUpgrades;
using SystemsTests;
using UnityEngine;
using Xunit;
using Category = PerformanceUpgrades.PerformanceUpgradeManager.UPGRADE_CATEGORY;

namespace FeatureTests
{
    /// <summary>Performance upgrades as the player reaches them: from the garage, buying the part the screen recommends,
    /// speeding up a mechanic, hiring one more, and a stage the player's level is too low for.</summary>
    [Collection("FrameLoop")]
    public class UpgradesPerformanceTests : FeatureTest
    {
        // A debug route, as the debug menu calls it.
        void Post(string path, Hashtable data)
        {
            Request request = _game.Hub.ApiEndPoint.Post(path);
            foreach (DictionaryEntry entry in data) request.AddData((string)entry.Key, entry.Value);
            Response response = null;
            _game.Hub.ApiEndPoint.Service(request, r => response = r);
            Session.RunUntil(() => response != null);
            Assert.True(response.sucessful, "" + response.error);
        }

        // The active car's top speed set to that many levels (and the stage they belong to).
        void SetTopSpeedLevels(int levels)
        {
            Post("/performance_upgrades/unittest-upgradecar", new Hashtable { { "carId", Profile.Instance.ActiveCarId }, { "category", "topspeed" }, { "quantity", levels } });
        }

        static UpgradePartData TopSpeed
        {
            get { return PerformanceUpgradeManager.Instance.GetUpgradesCache()[Profile.Instance.ActiveCarId].GetUpgradeData(Category.TOP_SPEED); }
        }

        static GameObject OpenPerformanceUpgrades()
        {
            Click(Window(FastWindowLayer.Screen, "MainMenu_Screen").screenObject, "ButtonGarage");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Screen, "Garage_Screen")) && Window(WindowManager.LoadingScreenLayer, "Loading_Screen") == null);
            Click(Window(FastWindowLayer.Screen, "Garage_Screen").screenObject, "ButtonPerformance");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Screen, "PerformanceUpgrades_Screen")) && Window(FastWindowLayer.Overlay, "PerformanceUpgradeBase_Overlay") != null);
            return Window(FastWindowLayer.Screen, "PerformanceUpgrades_Screen").screenObject;
        }

        [Fact]
        public void TheUpgradeButtonBuysALevelOfTheRecommendedPartWhichAMechanicFits()
        {
            GameObject screen = OpenPerformanceUpgrades();
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Overlay, "PerformanceUpgradePart_Overlay")));
            string carId = Profile.Instance.ActiveCarId;
            UpgradePart topSpeed = screen.GetComponentsInChildren<UpgradePart>().First(p => p.displayedData != null && p.displayedData.Category == Category.TOP_SPEED);
            long sc = _game.Hub.ResourcesManager.GetAmount("sc");

            Click(screen, "UpgradeButton");

            // Paid in soft currency (the first level costs 150 and two upgrade points), a mechanic works on it and the card shows it.
            Session.RunUntil(() => PerformanceUpgradeManager.Instance.MechanicsManager.IsMechanicUpgrading(carId, Category.TOP_SPEED));
            Assert.Equal(sc - 150, _game.Hub.ResourcesManager.GetAmount("sc"));
            Assert.True(EB.Util.GetObjectExactMatch(topSpeed.gameObject, "PartUpgradeInProgressIndicator").activeSelf);
            Assert.False(Session.IsOpen(Window(FastWindowLayer.Overlay, "PerformanceUpgradePart_Overlay")));

            // Two seconds later the level is on the car and its card shows one pip on; the part's panel, opened once the
            // server's word is in, offers the next level.
            Session.RunUntil(() => !PerformanceUpgradeManager.Instance.MechanicsManager.IsMechanicUpgrading(carId, Category.TOP_SPEED));
            Session.RunUntil(() => (int)topSpeed.displayedData.CurrentProgress == 1);
            Assert.Equal(1, (int)TopSpeed.CurrentProgress);
            Session.RunUntil(() => topSpeed.isDisplayReady && Session.IsOpen(Window(FastWindowLayer.Overlay, "PerformanceUpgradePart_Overlay")));
            Assert.Equal(1, EB.Util.GetObjectExactMatch(topSpeed.gameObject, "UpgradeProgressPipAlign").GetComponentsInChildren<Transform>().Count(t => t.name == "On" && t.gameObject.activeInHierarchy));
            Assert.False(EB.Util.GetObjectExactMatch(topSpeed.gameObject, "PartUpgradeInProgressIndicator").activeSelf);
            Assert.Equal("2", EB.Util.FindComponentUnder<UILabel>(Window(FastWindowLayer.Overlay, "PerformanceUpgradePart_Overlay").screenObject, "PartLevelModifiedValLabel").text);
        }

        [Fact]
        public void AHurryItemBoughtForARunningLevelFinishesItAtOnce()
        {
            // Top speed at its first stage with a level on it: the next level keeps a mechanic busy for 30 seconds.
            SetTopSpeedLevels(6);
            GameObject screen = OpenPerformanceUpgrades();
            Click(screen, "UpgradePart_TOP_SPEED");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Overlay, "PerformanceUpgradePart_Overlay")));
            Click(screen, "UpgradeButton");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Overlay, "PerformanceUpgrade_InProgress_Overlay")));
            long hc = _game.Hub.ResourcesManager.GetAmount("hc");

            // The speed-up lists the store's hurry items; the one-minute one is bought and used on this task.
            Click(screen, "SpeedupButton");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Popup, "PerformanceUpgradeSpeedup_Popup")));
            GameObject popup = Window(FastWindowLayer.Popup, "PerformanceUpgradeSpeedup_Popup").screenObject;
            Session.RunUntil(() => EB.Util.GetObjectExactMatch(popup, "BuyButton_hurry_1m") != null);
            Click(popup, "BuyButton_hurry_1m");

            // Well before its 30 seconds the level is on the car, for one hard currency, and the popup has closed.
            Session.RunUntil(() => (int)TopSpeed.CurrentProgress == 7 && Window(FastWindowLayer.Popup, "PerformanceUpgradeSpeedup_Popup") == null);
            Assert.Equal(hc - 1, _game.Hub.ResourcesManager.GetAmount("hc"));
            Assert.False(PerformanceUpgradeManager.Instance.MechanicsManager.IsMechanicUpgrading(Profile.Instance.ActiveCarId, Category.TOP_SPEED));
        }

        [Fact]
        public void ALockedMechanicSlotSellsOneMoreMechanic()
        {
            GameObject screen = OpenPerformanceUpgrades();
            long hc = _game.Hub.ResourcesManager.GetAmount("hc");
            MechanicStateItem slot = EB.Util.FindComponentUnder<MechanicStateItem>(screen, "Mechanic2");
            Session.RunUntil(() => slot.state == MechanicStateItem.State.State_Locked);

            // The player owns two mechanics; the third slot offers a third for 30 hard currency.
            Click(screen, "Mechanic2");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Popup, "PurchaseMechanic_Popup")));
            Click(Window(FastWindowLayer.Popup, "PurchaseMechanic_Popup").screenObject, "BuyButton");

            Session.RunUntil(() => PerformanceUpgradeManager.Instance.MechanicsManager.OwnedMechanics == 3 && slot.state == MechanicStateItem.State.State_Inactive);
            Assert.Equal(hc - 30, _game.Hub.ResourcesManager.GetAmount("hc"));
            Assert.Equal(MechanicStateItem.State.State_Locked, EB.Util.FindComponentUnder<MechanicStateItem>(screen, "Mechanic3").state);
        }

        [Fact]
        public void AStageAboveThePlayersLevelOpensTheTooLowLevelPopup()
        {
            // Top speed's first stage full: its second stage wants user level 5, the new player is at 1.
            SetTopSpeedLevels(10);
            GameObject screen = OpenPerformanceUpgrades();

            Click(screen, "UpgradePart_TOP_SPEED");

            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Popup, "PerformanceUpgradeStage_TooLowLevel_Popup")));
            Assert.Equal(5, (int)TopSpeed.NextStageLevelNeeded);
            Assert.Equal(1, Profile.Instance.Level);
        }
    }
}
