using System;
using System.IO;
using System.Linq;
using EB.Sparx;
using SystemsTests;
using UnityEngine;
using Xunit;

namespace FeatureTests
{
    /// <summary>The garage as the player reaches it: switching the active car through the car picker it opens, and the
    /// screens its buttons open coming back to a garage whose buttons work.</summary>
    [Collection("FrameLoop")]
    public class UpgradesGarageTests : FeatureTest
    {
        GameObject OpenGarage()
        {
            Click(Window(FastWindowLayer.Screen, "MainMenu_Screen").screenObject, "ButtonGarage");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Screen, "Garage_Screen")) && Window(WindowManager.LoadingScreenLayer, "Loading_Screen") == null);
            return Window(FastWindowLayer.Screen, "Garage_Screen").screenObject;
        }

        // Back from the screen the garage button opened, then the garage's performance button opens its screen.
        void BackToAWorkingGarage(string screen)
        {
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Screen, screen)));
            FrameLoop.Run(15, 0.02f);
            WindowManager.Instance.HandleBackButton();
            Session.RunUntil(() => Window(FastWindowLayer.Screen, screen) == null && Session.IsOpen(Window(FastWindowLayer.Screen, "Garage_Screen")));
            Click(Window(FastWindowLayer.Screen, "Garage_Screen").screenObject, "ButtonPerformance");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Screen, "PerformanceUpgrades_Screen")));
        }

        [Fact]
        public void BackFromTheGachaReturnsToAWorkingGarage()
        {
            Click(OpenGarage(), "ButtonCars");
            BackToAWorkingGarage("Gacha_Screen");
        }

        [Fact]
        public void TheViewCarButtonLetsThePlayerOrbitTheCarAndBackReturnsToAWorkingGarage()
        {
            Click(OpenGarage(), "ViewCarButton");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Screen, "ViewCar_Screen")));
            Assert.True(GarageCamera.Instance.InputEnabled);
            BackToAWorkingGarage("ViewCar_Screen");
        }

        [Fact]
        public void PickingAPrizeCarInTheCarPickerBuildsItInTheGarageWithItsCard()
        {
            // The docks sticker set's prize, the kestrel, added by the server as a prize car is (through the debug route
            // and the store's use, as the sticker book claims it).
            Request request = _game.Hub.ApiEndPoint.Post("/performance_upgrades/unittest-addpart");
            request.AddData("upgradePart", "stickerset_docks_reward");
            _game.Hub.ApiEndPoint.Service(request, null);
            Session.RunUntil(() => _game.Hub.InventoryManager.GetCount("stickerset_docks_reward") == 1);
            _game.Hub.GameStoreManager.UseItem(_game.Hub.GameStoreManager.GetItem("stickerset_docks_reward"), null, (err, redeemers) => { });
            OwnedCarsManager.CarRecord kestrel = null;
            Session.RunUntil(() => (kestrel = OwnedCarsManager.Instance.OwnedCars.FirstOrDefault(c => c.recipe.Name == "car_attribute_kestrel_s")) != null);
            // Three levels of its top speed, through the debug route.
            request = _game.Hub.ApiEndPoint.Post("/performance_upgrades/unittest-upgradecar");
            request.AddData("carId", kestrel.carId);
            request.AddData("category", "topspeed");
            request.AddData("quantity", 3);
            bool upgraded = false;
            _game.Hub.ApiEndPoint.Service(request, response => upgraded = true);
            Session.RunUntil(() => upgraded);

            GameObject garage = OpenGarage();
            Assert.Equal("Vireo GT", EB.Util.FindComponentUnder<UILabel>(garage, "VehicleNameLabel").text);
            Assert.Equal("0", EB.Util.FindComponentUnder<UILabel>(garage, "UpgradesValueLabel").text);

            Click(garage, "ButtonSelectCar");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Screen, "SalvageCars_Screen")));
            CarSelectItem item = null;
            Session.RunUntil(() => (item = Window(FastWindowLayer.Screen, "SalvageCars_Screen").screenObject.GetComponentsInChildren<CarSelectItem>().FirstOrDefault(i => i.itemData != null && i.itemData.carRecord != null && i.itemData.carRecord.carId == kestrel.carId)) != null);
            Click(item.gameObject, "DragHandler");
            TextWriter console = Console.Error;
            StringWriter errors = new StringWriter();
            Console.SetError(errors);
            try
            {
                Click(Window(FastWindowLayer.Screen, "SalvageCars_Screen").screenObject, "SelectButton");

                // The picker closes once the garage car is respawned as the new one (built from the kestrel's view and
                // its stock tires, without an error).
                Session.RunUntil(() => Window(FastWindowLayer.Screen, "SalvageCars_Screen") == null && Session.IsOpen(Window(FastWindowLayer.Screen, "Garage_Screen")));
                Session.RunUntil(() => GameObject.FindGameObjectWithTag("Player").GetComponentsInChildren<Transform>().Count(t => t.name == "Tire(Clone)") == 4);
            }
            finally
            {
                Console.SetError(console);
            }
            Assert.True(!errors.ToString().Contains("Error:"), errors.ToString());
            Assert.Equal(kestrel.carId, Profile.Instance.ActiveCarId);
            Assert.Equal("Kestrel S", EB.Util.FindComponentUnder<UILabel>(garage, "VehicleNameLabel").text);
            Assert.Equal("Class" + CarDB.GetCarClassName(CarDB.CAR_CLASS.THREE), EB.Util.FindComponentUnder<UISprite>(garage, "CarClassSprite").spriteName);
            // Its card shows its stage upgrades.
            Session.RunUntil(() => EB.Util.FindComponentUnder<UILabel>(garage, "UpgradesValueLabel").text == "3");
            int max = PerformanceUpgrades.PerformanceUpgradeManager.Instance.GetUpgradesCache()[kestrel.carId].MaxUpgradeLevels.Value;
            Assert.Equal(EB.Localizer.Format("ID_UI_COMMON_MAX_VALUE", max), EB.Util.FindComponentUnder<UILabel>(garage, "UpgradesMaxLabel").text);
        }
    }
}
