using System;
using System.Linq;
using SystemsTests;
using UnityEngine;
using VisualUpgrades;
using Xunit;

namespace FeatureTests
{
    /// <summary>Visual upgrades as the player reaches them: from the garage, browsing two categories into the cart and
    /// buying what it holds, and a stock part put back on.</summary>
    [Collection("FrameLoop")]
    public class UpgradesVisualTests : FeatureTest
    {
        const string SportTireFront = "vu_tire_sport_225_25_17_a";
        const string SportTireRear = "vu_tire_sport_245_25_17_a";
        const string StockTireFront = "vu_tire_street_225_25_17_a";

        static T Shown<T>(GameObject screen, Func<T, bool> which) where T : Component
        {
            T found = null;
            Session.RunUntil(() => (found = screen.GetComponentsInChildren<T>().FirstOrDefault(which)) != null);
            return found;
        }

        // A list tile, once it listens for taps and no animation holds the input back (as the back button waits too).
        static void Tap(Component tile)
        {
            UIEventListener handler = UIEventListener.Get(EB.Util.GetObjectExactMatch(tile.gameObject, "DragHandler"));
            Session.RunUntil(() => handler.onClick != null && handler.onClick.GetInvocationList().Any(d => d.Target == tile) && WindowManager.Instance.CanPressBackButton());
            UICamera.Click(handler.gameObject);
        }

        // The category's tile, then the item's tile into the cart.
        static VisualUpgradeItem PutInCart(GameObject screen, string category, string item)
        {
            Tap(Shown<VisualUpgradeCategoryItem>(screen, c => c.gameObject.activeInHierarchy && c.itemData != null && c.itemData.DisplayCategory.Name == category));
            VisualUpgradeItem tile = Shown<VisualUpgradeItem>(screen, i => i.gameObject.activeInHierarchy && i.itemData != null && i.itemData.MetaData.visualUpgradeName == item);
            Tap(tile);
            Assert.True(EB.Util.GetObjectExactMatch(tile.gameObject, "InCartIndicator").activeSelf);
            return tile;
        }

        static string Label(GameObject under, string name)
        {
            return EB.Util.FindComponentUnder<UILabel>(under, name).text;
        }

        [Fact]
        public void TiresFromTheFrontAndRearCategoriesAreBoughtFittedAndRaiseTheStyleBonusAndTheStockTireGoesBackOn()
        {
            Click(Window(FastWindowLayer.Screen, "MainMenu_Screen").screenObject, "ButtonGarage");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Screen, "Garage_Screen")) && Window(WindowManager.LoadingScreenLayer, "Loading_Screen") == null);
            Click(Window(FastWindowLayer.Screen, "Garage_Screen").screenObject, "ButtonVisual");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Screen, "VisualUpgrades_Screen")));
            GameObject screen = Window(FastWindowLayer.Screen, "VisualUpgrades_Screen").screenObject;
            GameObject styleBonus = EB.Util.GetObjectExactMatch(screen, "StyleBonusDisplay");
            long sc = _game.Hub.ResourcesManager.GetAmount("sc");
            // The stock tires give a style point each.
            Assert.Equal("2", Label(styleBonus, "StylePointsLabel"));

            // The front sport tire, back to the categories, then the rear one: worth 2 and 3 points where the stock ones
            // gave 1 each.
            PutInCart(screen, "TIRE_FRONT", SportTireFront);
            Session.RunUntil(() => WindowManager.Instance.CanPressBackButton());
            WindowManager.Instance.HandleBackButton();
            VisualUpgradeItem rear = PutInCart(screen, "TIRE_REAR", SportTireRear);
            Assert.Equal("+3", Label(styleBonus, "DeltaLabel"));
            Click(screen, "PurchaseButton");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Popup, "VisualUpgradesPurchaseConfirmation_Popup")));
            Click(Window(FastWindowLayer.Popup, "VisualUpgradesPurchaseConfirmation_Popup").screenObject, "Button0_Purchase");

            // The server took 400 and 500 sc and keeps both tires in the car's visual upgrades, and the car's recipe fits them.
            OwnedCarsManager.CarRecord car = null;
            Session.RunUntil(() => (car = Profile.Instance.ActiveCarRecord).vuInventory.Contains(EB.Hash.StringHash(SportTireRear))
                && car.recipe.GetVisualUpgradeHash(CarDB.VISUAL_UPGRADE_CATEGORY.TIRE_REAR) == EB.Hash.StringHash(SportTireRear));
            Assert.Equal(EB.Hash.StringHash(SportTireFront), car.recipe.GetVisualUpgradeHash(CarDB.VISUAL_UPGRADE_CATEGORY.TIRE_FRONT));
            Assert.Contains(EB.Hash.StringHash(SportTireFront), car.vuInventory);
            Assert.Equal(sc - 900, _game.Hub.ResourcesManager.GetAmount("sc"));
            Session.RunUntil(() => EB.Util.GetObjectExactMatch(rear.gameObject, "ActiveUpgradeIndicator").activeSelf);
            Assert.False(EB.Util.GetObjectExactMatch(rear.gameObject, "InCartIndicator").activeSelf);

            // The style bonus shown is now 5, the class's first style level.
            Session.RunUntil(() => Label(styleBonus, "StylePointsLabel") == "5");
            Assert.True(EB.Util.GetObjectExactMatch(EB.Util.GetObjectExactMatch(styleBonus, "Level0"), "Reached").activeSelf);
            Assert.False(EB.Util.GetObjectExactMatch(EB.Util.GetObjectExactMatch(styleBonus, "Level1"), "Reached").activeSelf);

            // The front list offers the car's stock tire too; chosen, it is on the car the server saves as the screen closes.
            Session.RunUntil(() => WindowManager.Instance.CanPressBackButton());
            WindowManager.Instance.HandleBackButton();
            Tap(Shown<VisualUpgradeCategoryItem>(screen, c => c.gameObject.activeInHierarchy && c.itemData != null && c.itemData.DisplayCategory.Name == "TIRE_FRONT"));
            Tap(Shown<VisualUpgradeItem>(screen, i => i.gameObject.activeInHierarchy && i.itemData != null && i.itemData.MetaData != null && i.itemData.MetaData.visualUpgradeName == StockTireFront));
            Session.RunUntil(() => WindowManager.Instance.CanPressBackButton());
            WindowManager.Instance.HandleBackButton();
            Session.RunUntil(() => WindowManager.Instance.CanPressBackButton());
            WindowManager.Instance.HandleBackButton();
            Session.RunUntil(() => Window(FastWindowLayer.Screen, "VisualUpgrades_Screen") == null
                && Profile.Instance.ActiveCarRecord.recipe.GetVisualUpgradeHash(CarDB.VISUAL_UPGRADE_CATEGORY.TIRE_FRONT) == EB.Hash.StringHash(StockTireFront));
            Assert.Equal(EB.Hash.StringHash(SportTireRear), Profile.Instance.ActiveCarRecord.recipe.GetVisualUpgradeHash(CarDB.VISUAL_UPGRADE_CATEGORY.TIRE_REAR));
        }
    }
}
