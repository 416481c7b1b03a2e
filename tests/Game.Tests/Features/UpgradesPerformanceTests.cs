using System;
using System.Linq;
using PerformanceUpgrades;
using SystemsTests;
using UnityEngine;
using Xunit;

namespace FeatureTests
{
    /// <summary>Performance upgrades as the player reaches them: from the garage, buying the part the screen recommends.</summary>
    [Collection("FrameLoop")]
    public class UpgradesPerformanceTests : FeatureTest
    {
        [Fact]
        public void TheUpgradeButtonBuysALevelOfTheRecommendedPartWhichAMechanicFits()
        {
            Click(Window(FastWindowLayer.Screen, "MainMenu_Screen").screenObject, "ButtonGarage");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Screen, "Garage_Screen")) && Window(WindowManager.LoadingScreenLayer, "Loading_Screen") == null);
            Click(Window(FastWindowLayer.Screen, "Garage_Screen").screenObject, "ButtonPerformance");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Screen, "PerformanceUpgrades_Screen")) && Session.IsOpen(Window(FastWindowLayer.Overlay, "PerformanceUpgradePart_Overlay")));
            GameObject screen = Window(FastWindowLayer.Screen, "PerformanceUpgrades_Screen").screenObject;
            string carId = Profile.Instance.ActiveCarId;
            UpgradePart topSpeed = screen.GetComponentsInChildren<UpgradePart>().First(p => p.displayedData != null && p.displayedData.Category == PerformanceUpgradeManager.UPGRADE_CATEGORY.TOP_SPEED);
            long sc = _game.Hub.ResourcesManager.GetAmount("sc");

            Click(screen, "UpgradeButton");

            // Paid in soft currency (the first level costs 150 and two upgrade points), a mechanic works on it and the card shows it.
            Session.RunUntil(() => PerformanceUpgradeManager.Instance.MechanicsManager.IsMechanicUpgrading(carId, PerformanceUpgradeManager.UPGRADE_CATEGORY.TOP_SPEED));
            Assert.Equal(sc - 150, _game.Hub.ResourcesManager.GetAmount("sc"));
            Assert.True(EB.Util.GetObjectExactMatch(topSpeed.gameObject, "PartUpgradeInProgressIndicator").activeSelf);
            Assert.False(Session.IsOpen(Window(FastWindowLayer.Overlay, "PerformanceUpgradePart_Overlay")));

            // Two seconds later the level is on the car and its card shows one pip on.
            Session.RunUntil(() => !PerformanceUpgradeManager.Instance.MechanicsManager.IsMechanicUpgrading(carId, PerformanceUpgradeManager.UPGRADE_CATEGORY.TOP_SPEED));
            Session.RunUntil(() => (int)topSpeed.displayedData.CurrentProgress == 1);
            Assert.Equal(1, (int)PerformanceUpgradeManager.Instance.GetUpgradesCache()[carId].GetUpgradeData(PerformanceUpgradeManager.UPGRADE_CATEGORY.TOP_SPEED).CurrentProgress);
            Session.RunUntil(() => topSpeed.isDisplayReady);
            Assert.Equal(1, EB.Util.GetObjectExactMatch(topSpeed.gameObject, "UpgradeProgressPipAlign").GetComponentsInChildren<Transform>().Count(t => t.name == "On" && t.gameObject.activeInHierarchy));
            Assert.False(EB.Util.GetObjectExactMatch(topSpeed.gameObject, "PartUpgradeInProgressIndicator").activeSelf);
        }
    }
}
