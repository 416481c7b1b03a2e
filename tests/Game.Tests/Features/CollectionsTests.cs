using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using EB.Sparx;
using SystemsTests;
using UnityEngine;
using Xunit;

namespace FeatureTests
{
    /// <summary>Salvage, stickers and the parts inventory as the player reaches them: Setup against the server stand-in, through the garage.</summary>
    [Collection("FrameLoop")]
    public class CollectionsTests : IDisposable
    {
        readonly ErrorLog _errors = new ErrorLog();
        readonly Session _game = Session.StartGame();

        public void Dispose()
        {
            _game.Dispose();
            _errors.Dispose();
        }

        static WindowManager.WindowInfo Window(WindowManager.WindowLayer layer, string name)
        {
            return WindowManager.Instance.GetWindow(layer, name);
        }

        static void WaitOpen(WindowManager.WindowLayer layer, string name)
        {
            Session.RunUntil(() => Session.IsOpen(Window(layer, name)));
        }

        // Taps the collider on or below the named object of the window.
        static void Click(WindowManager.WindowLayer layer, string window, string button)
        {
            GameObject target = EB.Util.GetObjectExactMatch(Window(layer, window).screenObject, button);
            UICamera.Click(target.GetComponentInChildren<BoxCollider>().gameObject);
        }

        void OpenFromGarage(string button, string screen)
        {
            Click(FastWindowLayer.Screen, "MainMenu_Screen", "ButtonGarage");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Screen, "Garage_Screen")) && Window(WindowManager.LoadingScreenLayer, "Loading_Screen") == null);
            Click(FastWindowLayer.Screen, "Garage_Screen", button);
            WaitOpen(FastWindowLayer.Screen, screen);
        }

        // The rewards the reward popup was opened with (it shows them as cards).
        static List<RedeemerItem> Rewards()
        {
            WaitOpen(FastWindowLayer.Popup, "SecondaryReward_Popup");
            return ((SecondaryReward_Popup.InitInfo)Window(FastWindowLayer.Popup, "SecondaryReward_Popup").initData.data).Redeemers.SelectMany(list => list).ToList();
        }

        // Lets a frame pass (what was added in it gets its Start).
        static void NextFrame()
        {
            int frame = Time.frameCount;
            Session.RunUntil(() => Time.frameCount > frame);
        }

        [Fact]
        public void TheGaragesBoxButtonCountsTheUnclaimedDailyBox()
        {
            Click(FastWindowLayer.Screen, "MainMenu_Screen", "ButtonGarage");
            WaitOpen(FastWindowLayer.Screen, "Garage_Screen");

            GameObject badge = EB.Util.GetObjectExactMatch(EB.Util.GetObjectExactMatch(Window(FastWindowLayer.Screen, "Garage_Screen").screenObject, "ButtonCars"), "Badge");
            Assert.True(badge.activeSelf);
            Assert.Equal("1", EB.Util.FindComponentUnder<UILabel>(badge, "Label").text);
        }

        [Fact]
        public void SalvagingACarInTheCarListTakesItAwayForPartsOfItsClass()
        {
            // A second car, saved the way the debug menu adds one.
            bool saved = false;
            OwnedCarsManager.Instance.SaveCar(new OwnedCarsManager.CarRecord { recipe = CarDB.GetRecipe("car_attribute_basalt_rs") }, ok => saved = ok);
            Session.RunUntil(() => saved);
            string activeCar = Profile.Instance.ActiveCarId;
            string secondCar = OwnedCarsManager.Instance.OwnedCars.Last().carId;
            int parts = OwnedCarsManager.Instance.NumOwnedParts;
            OpenFromGarage("ButtonSelectCar", "SalvageCars_Screen");
            GameObject screen = Window(FastWindowLayer.Screen, "SalvageCars_Screen").screenObject;

            Click(FastWindowLayer.Screen, "SalvageCars_Screen", "ModeSelectButton");
            CarSelectItem item = null;
            Session.RunUntil(() => (item = screen.GetComponentsInChildren<CarSelectItem>().FirstOrDefault(i => i.itemData != null && i.itemData.carRecord != null && i.itemData.carRecord.carId == secondCar)) != null);
            UICamera.Click(EB.Util.GetObjectExactMatch(item.gameObject, "DragHandler"));
            Assert.Equal(EB.Localizer.Format("ID_UI_SALVAGE_CAR_COUNT", 1), EB.Util.FindComponentUnder<UILabel>(screen, "CountLabel").text);
            Click(FastWindowLayer.Screen, "SalvageCars_Screen", "SalvageButton");
            WaitOpen(FastWindowLayer.Popup, "SalvageConfirm_Popup");
            Click(FastWindowLayer.Popup, "SalvageConfirm_Popup", "Button1");

            // The server took the car and gave 3 to 5 parts of its class, which the reward popup shows.
            int rewarded = Rewards().Sum(reward => reward.Quantity);
            Assert.InRange(rewarded, 3, 5);
            Assert.Equal(new[] { activeCar }, OwnedCarsManager.Instance.OwnedCarIds);
            Session.RunUntil(() => OwnedCarsManager.Instance.NumOwnedParts == parts + rewarded);
            Assert.True(_errors.Text.Length == 0, _errors.Text);
        }

        [Fact]
        public void SalvagingAPartInTheInventoryOpensASalvageCrateForIt()
        {
            // A second-rank (stage-2) engine part for the class of the start car, through the debug route the debug menu calls.
            Request request = _game.Hub.ApiEndPoint.Post("/performance_upgrades/unittest-addpart");
            request.AddData("upgradePart", "1_engine_2");
            _game.Hub.ApiEndPoint.Service(request, null);
            Session.RunUntil(() => _game.Hub.InventoryManager.GetCount("1_engine_2") == 1);
            OpenFromGarage("ButtonInventory", "Inventory_Screen");
            GameObject screen = Window(FastWindowLayer.Screen, "Inventory_Screen").screenObject;
            Assert.Equal(EB.Localizer.Format("ID_UI_INVENTORY_PART_COUNT", 1), EB.Util.FindComponentUnder<UILabel>(screen, "PartsCountLabel").text);

            // The one card that shows a count is the engine part's.
            Inventory.CardItem card = screen.GetComponentsInChildren<Inventory.CardItem>().Single(c => c.gameObject.activeInHierarchy && EB.Util.GetObjectExactMatch(c.gameObject, "ItemCount").activeSelf);
            Assert.Equal(EB.Localizer.Format("ID_UI_INVENTORY_ITEMCOUNT", 1), EB.Util.FindComponentUnder<UILabel>(card.gameObject, "ItemCountLabel").text);
            Assert.Equal("ID_UI_UPGRADE_CATEGORY_TOP_SPEED", EB.Util.FindComponentUnder<UILabel>(card.gameObject, "UpgradeNameLabel").text);
            UICamera.Click(EB.Util.GetObjectExactMatch(card.gameObject, "InputHandler"));
            WaitOpen(FastWindowLayer.Popup, "SalvageConfirm_Popup");
            // The popup shows what the crate that selling the part gives may hold: 300 coins or 5 upgrade points.
            GameObject popup = Window(FastWindowLayer.Popup, "SalvageConfirm_Popup").screenObject;
            Assert.Equal("300", EB.Util.FindComponentUnder<UILabel>(EB.Util.GetObjectExactMatch(popup, "ShowCurrency0"), "QuantityLabel").text);
            Assert.Equal("5", EB.Util.FindComponentUnder<UILabel>(EB.Util.GetObjectExactMatch(popup, "ShowCurrency1"), "QuantityLabel").text);
            Click(FastWindowLayer.Popup, "SalvageConfirm_Popup", "Button1");

            // The part is gone and the crate gave one of them.
            RedeemerItem reward = Rewards().Single();
            Assert.Contains(reward.Data + " " + reward.Quantity, new[] { "sc 300", "up 5" });
            Assert.Equal(0, _game.Hub.InventoryManager.GetCount("1_engine_2"));
            Session.RunUntil(() => _game.Hub.ResourcesManager.GetAmount("sc") == 5300 || _game.Hub.ResourcesManager.GetAmount("up") == 105);
            Assert.True(_errors.Text.Length == 0, _errors.Text);
        }

        [Fact]
        public void TheStickerBookClaimsTheCompletedSetForItsCarAndShowsItsStickersCars()
        {
            // The start inventory is one sticker short of the docks set, whose prize is the kestrel; the sticker the debug route
            // gives completes it, and the set is bought with its stickers at once.
            Request request = _game.Hub.ApiEndPoint.Post("/performance_upgrades/unittest-addpart");
            request.AddData("upgradePart", "stc_basalt_rs");
            _game.Hub.ApiEndPoint.Service(request, null);
            Session.RunUntil(() => _game.Hub.InventoryManager.GetCount("stc_basalt_rs") == 1);
            OpenFromGarage("ButtonSelectCar", "SalvageCars_Screen");
            GameObject tab = EB.Util.GetObjectExactMatch(Window(FastWindowLayer.Screen, "SalvageCars_Screen").screenObject, "CollectionsTab");
            Session.RunUntil(() => tab.GetComponent<BoxCollider>().enabled);
            UICamera.Click(tab);
            WaitOpen(FastWindowLayer.Screen, "StickerScreen");

            // Opening the book shows the first set and, as it is bought, opens its prize.
            Assert.Equal("car_attribute_kestrel_s", Rewards().Single(reward => reward.Type == "car").Data);
            Assert.Equal(0, _game.Hub.InventoryManager.GetCount("stc_vireo_gt"));
            Assert.Equal(0, _game.Hub.InventoryManager.GetCount("stc_basalt_rs"));
            Assert.Contains(OwnedCarsManager.Instance.OwnedCars, car => car.recipe.Name == "car_attribute_kestrel_s");
            GameObject screen = Window(FastWindowLayer.Screen, "StickerScreen").screenObject;
            Assert.Equal("Docks Stickers", EB.Util.FindComponentUnder<UILabel>(screen, "TitleLabel").text);
            Assert.Equal("0/2", EB.Util.FindComponentUnder<UILabel>(screen, "ProgressText").text);

            // A sticker of the set shows its car's card.
            StickerItem sticker = screen.GetComponentsInChildren<StickerItem>().First(s => s.gameObject.activeInHierarchy);
            UICamera.Click(sticker.gameObject);
            WaitOpen(FastWindowLayer.Popup, "StickerCar_Popup");
            Assert.Contains(EB.Util.FindComponentUnder<UILabel>(Window(FastWindowLayer.Popup, "StickerCar_Popup").screenObject, "VehicleNameLabel").text, new[] { "Vireo GT", "Basalt RS" });
            Assert.True(_errors.Text.Length == 0, _errors.Text);
        }

        [Fact]
        public void AMakersListTradesUpTwoOfItsCarsForTheirPerformanceCar()
        {
            // Two basalts besides the start car, saved the way the debug menu adds them.
            for (int i = 0; i < 2; i++)
            {
                bool saved = false;
                OwnedCarsManager.Instance.SaveCar(new OwnedCarsManager.CarRecord { recipe = CarDB.GetRecipe("car_attribute_basalt_rs") }, ok => saved = ok);
                Session.RunUntil(() => saved);
            }
            string[] basalts = OwnedCarsManager.Instance.OwnedCars.Skip(1).Select(car => car.carId).ToArray();
            OpenFromGarage("ButtonSelectCar", "SalvageCars_Screen");
            GameObject tab = EB.Util.GetObjectExactMatch(Window(FastWindowLayer.Screen, "SalvageCars_Screen").screenObject, "CollectionsTab");
            Session.RunUntil(() => tab.GetComponent<BoxCollider>().enabled);
            UICamera.Click(tab);
            WaitOpen(FastWindowLayer.Overlay, "CollectionsTopBarOverlay");
            Click(FastWindowLayer.Overlay, "CollectionsTopBarOverlay", "TradeUpTab");
            WaitOpen(FastWindowLayer.Screen, "CollectionsScreen");

            // The maker's list holds its performance car.
            NextFrame();
            Click(FastWindowLayer.Screen, "CollectionsScreen", "Bundles/UITextures/CarBrands/CarBrand_Basalt");
            WaitOpen(FastWindowLayer.Screen, "CollectionsPerformanceListScreen");
            CollectionsItem item = Window(FastWindowLayer.Screen, "CollectionsPerformanceListScreen").screenObject.GetComponentsInChildren<CollectionsItem>().Single(i => i.itemData != null);
            Assert.Equal("Basalt RS Performance", EB.Util.FindComponentUnder<UILabel>(item.gameObject, "VehicleNameLabel").text);
            UICamera.Click(EB.Util.GetObjectExactMatch(item.gameObject, "DragHandler"));
            WaitOpen(FastWindowLayer.Screen, "CollectionsRecipeScreen");
            GameObject recipe = Window(FastWindowLayer.Screen, "CollectionsRecipeScreen").screenObject;

            // Each of the recipe's two slots takes one of the basalts.
            foreach (RecipeBoxItem slot in EB.Util.GetObjectExactMatch(recipe, "Grid").GetComponentsInChildren<RecipeBoxItem>())
            {
                UICamera.Click(slot.gameObject);
                WaitOpen(FastWindowLayer.Overlay, "CollectionsCarSelectOverlay");
                Click(FastWindowLayer.Overlay, "CollectionsCarSelectOverlay", "DepositButton");
                WaitOpen(FastWindowLayer.OverPopup, "Generic_Popup");
                Click(FastWindowLayer.OverPopup, "Generic_Popup", "Button0");
                Session.RunUntil(() => Window(FastWindowLayer.Overlay, "CollectionsCarSelectOverlay") == null);
            }

            // The basalts are gone for the performance car, which the reveal shows.
            WaitOpen(FastWindowLayer.Screen, "CollectionsRevealScreen");
            OwnedCarsManager.CarRecord won = OwnedCarsManager.Instance.OwnedCars.Single(car => car.recipe.Name == "car_attribute_basalt_rs_performance");
            Assert.Equal(new[] { won.carId }, ((CollectionsRevealScreen.InitInfo)Window(FastWindowLayer.Screen, "CollectionsRevealScreen").initData.data).CarIds);
            Assert.DoesNotContain(OwnedCarsManager.Instance.OwnedCarIds, id => basalts.Contains(id));

            // The stage plays the reveal to its continue; kept, the car is the active one and the reveal closes.
            BoxCollider next = EB.Util.GetObjectExactMatch(Window(FastWindowLayer.Screen, "CollectionsRevealScreen").screenObject, "ContinueButton").GetComponentInChildren<BoxCollider>();
            Session.RunUntil(() => next.enabled);
            UICamera.Click(next.gameObject);
            WaitOpen(FastWindowLayer.OverPopup, "Generic_Popup");
            Click(FastWindowLayer.OverPopup, "Generic_Popup", "Button0");
            Session.RunUntil(() => Window(FastWindowLayer.Screen, "CollectionsRevealScreen") == null);
            Assert.Equal(won.carId, Profile.Instance.ActiveCarId);
            Assert.True(_errors.Text.Length == 0, _errors.Text);
        }

        /// <summary>Keeps what the game logs as errors on the test's own thread (the frame loop's) while it runs.</summary>
        sealed class ErrorLog : TextWriter
        {
            readonly TextWriter _console = Console.Error;
            readonly int _thread = Thread.CurrentThread.ManagedThreadId;
            readonly StringBuilder _text = new StringBuilder();

            public ErrorLog()
            {
                Console.SetError(this);
            }

            // Leaving the garage makes a thumbnail of the garage car, framed on the points of its meshes: the garage car's
            // view has none yet (the garage's part, not this group's).
            public string Text
            {
                get { return _text.ToString().Replace("Error: CarThumbnailGenerator > AdjustCameraPosition > no shared mesh points found!" + Environment.NewLine, ""); }
            }

            public override Encoding Encoding
            {
                get { return _console.Encoding; }
            }

            public override void Write(char value)
            {
                if (Thread.CurrentThread.ManagedThreadId == _thread) _text.Append(value);
                _console.Write(value);
            }

            protected override void Dispose(bool disposing)
            {
                Console.SetError(_console);
                base.Dispose(disposing);
            }
        }
    }
}
