using System;
using System.Linq;
using SystemsTests;
using UnityEngine;
using VisualUpgrades;
using Xunit;

namespace FeatureTests
{
    /// <summary>Visual upgrades as the player reaches them: from the garage, buying what the cart holds.</summary>
    [Collection("FrameLoop")]
    public class UpgradesVisualTests : FeatureTest
    {
        const string SportTire = "vu_tire_sport_225_25_17_a";

        static T Shown<T>(GameObject screen, Func<T, bool> which) where T : Component
        {
            T found = null;
            Session.RunUntil(() => (found = screen.GetComponentsInChildren<T>().FirstOrDefault(which)) != null);
            return found;
        }

        // A list tile, once it listens for taps.
        static void Tap(Component tile)
        {
            UIEventListener handler = UIEventListener.Get(EB.Util.GetObjectExactMatch(tile.gameObject, "DragHandler"));
            Session.RunUntil(() => handler.onClick != null && handler.onClick.GetInvocationList().Any(d => d.Target == tile));
            UICamera.Click(handler.gameObject);
        }

        [Fact]
        public void ATirePutInTheCartIsBoughtForTheCarAndFitted()
        {
            Click(Window(FastWindowLayer.Screen, "MainMenu_Screen").screenObject, "ButtonGarage");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Screen, "Garage_Screen")) && Window(WindowManager.LoadingScreenLayer, "Loading_Screen") == null);
            Click(Window(FastWindowLayer.Screen, "Garage_Screen").screenObject, "ButtonVisual");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Screen, "VisualUpgrades_Screen")));
            GameObject screen = Window(FastWindowLayer.Screen, "VisualUpgrades_Screen").screenObject;
            long sc = _game.Hub.ResourcesManager.GetAmount("sc");

            // Front tires, then the sport tire into the cart, then buy the cart.
            Tap(Shown<VisualUpgradeCategoryItem>(screen, c => c.gameObject.activeInHierarchy));
            VisualUpgradeItem tire = Shown<VisualUpgradeItem>(screen, i => i.itemData != null && i.itemData.MetaData.visualUpgradeName == SportTire);
            Tap(tire);
            Assert.True(EB.Util.GetObjectExactMatch(tire.gameObject, "InCartIndicator").activeSelf);
            Click(screen, "PurchaseButton");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Popup, "VisualUpgradesPurchaseConfirmation_Popup")));
            Click(Window(FastWindowLayer.Popup, "VisualUpgradesPurchaseConfirmation_Popup").screenObject, "Button0_Purchase");

            // The server took 400 sc, keeps the tire in the car's visual upgrades and the car's recipe fits it.
            int hash = EB.Hash.StringHash(SportTire);
            Session.RunUntil(() => Profile.Instance.ActiveCarRecord.vuInventory.Contains(hash) && Profile.Instance.ActiveCarRecord.recipe.GetVisualUpgradeHash(CarDB.VISUAL_UPGRADE_CATEGORY.TIRE_FRONT) == hash);
            Assert.Equal(sc - 400, _game.Hub.ResourcesManager.GetAmount("sc"));
            Session.RunUntil(() => EB.Util.GetObjectExactMatch(tire.gameObject, "ActiveUpgradeIndicator").activeSelf);
            Assert.False(EB.Util.GetObjectExactMatch(tire.gameObject, "InCartIndicator").activeSelf);
        }
    }
}
