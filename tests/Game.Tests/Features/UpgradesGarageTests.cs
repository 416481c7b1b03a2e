using System;
using System.Collections;
using System.Linq;
using SystemsTests;
using UnityEngine;
using Xunit;

namespace FeatureTests
{
    /// <summary>The garage as the player reaches it: switching the active car through the car picker it opens.</summary>
    [Collection("FrameLoop")]
    public class UpgradesGarageTests : FeatureTest
    {
        [Fact]
        public void PickingTheOtherCarInTheCarPickerMakesItTheGaragesCar()
        {
            // A second car in the garage (with the first one's visual upgrades), saved on the server as a won car is.
            Hashtable second = OwnedCarsManager.Instance.OwnedCars[0].ToHashtable();
            ((Hashtable)second["r"])["n"] = "basalt_rs";
            bool? saved = null;
            OwnedCarsManager.Instance.SaveCar(new OwnedCarsManager.CarRecord { recipe = new CarDB.Recipe(second) }, ok => saved = ok);
            Session.RunUntil(() => saved != null);
            string basalt = OwnedCarsManager.Instance.OwnedCars.Single(c => c.carId != Profile.Instance.ActiveCarId).carId;

            Click(Window(FastWindowLayer.Screen, "MainMenu_Screen").screenObject, "ButtonGarage");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Screen, "Garage_Screen")) && Window(WindowManager.LoadingScreenLayer, "Loading_Screen") == null);
            GameObject garage = Window(FastWindowLayer.Screen, "Garage_Screen").screenObject;
            Assert.Equal("Vireo GT", EB.Util.FindComponentUnder<UILabel>(garage, "VehicleNameLabel").text);

            Click(garage, "ButtonSelectCar");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Screen, "SalvageCars_Screen")));
            CarSelectItem item = null;
            Session.RunUntil(() => (item = Window(FastWindowLayer.Screen, "SalvageCars_Screen").screenObject.GetComponentsInChildren<CarSelectItem>().FirstOrDefault(i => i.itemData != null && i.itemData.carRecord != null && i.itemData.carRecord.carId == basalt)) != null);
            Click(item.gameObject, "DragHandler");
            Click(Window(FastWindowLayer.Screen, "SalvageCars_Screen").screenObject, "SelectButton");

            // The picker closes once the garage car is respawned as the new one; the garage fetched its upgrades from the server.
            Session.RunUntil(() => Window(FastWindowLayer.Screen, "SalvageCars_Screen") == null && Session.IsOpen(Window(FastWindowLayer.Screen, "Garage_Screen")));
            Assert.Equal(basalt, Profile.Instance.ActiveCarId);
            Session.RunUntil(() => PerformanceUpgrades.PerformanceUpgradeManager.Instance.GetUpgradesCache().ContainsKey(basalt));
            Assert.Equal("Basalt RS", EB.Util.FindComponentUnder<UILabel>(garage, "VehicleNameLabel").text);
            Assert.Equal("Class" + CarDB.GetCarClassName(CarDB.CAR_CLASS.TWO), EB.Util.FindComponentUnder<UISprite>(garage, "CarClassSprite").spriteName);
        }
    }
}
