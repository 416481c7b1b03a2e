using System.Linq;
using System.Text.Json.Nodes;
using Gacha;
using SystemsTests;
using UnityEngine;
using Xunit;

namespace EconomyTests
{
    [Collection("FrameLoop")]
    public class GachaScreenTests
    {
        // The prize boxes, opened with the main menu's button.
        static State_BoxSelection OpenFromMainMenu()
        {
            UICamera.Click(EB.Util.FindComponentUnder<BoxCollider>(WindowManager.Instance.GetWindow(FastWindowLayer.Screen, "MainMenu_Screen").screenObject, "ButtonGetCars").gameObject);
            WindowManager.WindowInfo screen = null;
            Session.RunUntil(() => Session.IsOpen(screen = WindowManager.Instance.GetWindow(FastWindowLayer.Screen, "Gacha_Screen")));
            return screen.window.GetComponentInChildren<State_BoxSelection>();
        }

        // Taps the box of that name in the list.
        static void Pick(State_BoxSelection boxes, string name)
        {
            GachaScrollItem box = null;
            Session.RunUntil(() => (box = boxes.GetComponentsInChildren<GachaScrollItem>().FirstOrDefault(b => b.gameObject.activeInHierarchy && b.ActiveData.gachaBox.Name == name)) != null);
            UICamera.Click(EB.Util.GetObjectExactMatch(box.gameObject, "InputHandler"));
            Assert.True(box.ActiveData.isSelected);
        }

        static string Cost(State_BoxSelection boxes, string container)
        {
            GameObject costs = EB.Util.GetObjectExactMatch(boxes.gameObject, container);
            return costs.activeSelf ? EB.Util.FindComponentUnder<UILabel>(costs, "CostValueLabel").text : null;
        }

        static void Buy(State_BoxSelection boxes)
        {
            UICamera.Click(EB.Util.FindComponentUnder<BoxCollider>(boxes.gameObject, "ButtonBuy").gameObject);
        }

        [Fact]
        public void PickingABoxBuysItsKeyOpensItAndShowsWhatItGave()
        {
            using (Session game = Session.StartGame())
            {
                State_BoxSelection boxes = OpenFromMainMenu();
                GameObject screen = boxes.transform.parent.gameObject;
                Assert.Equal("50", EB.Util.FindComponentUnder<UILabel>(screen, "CurrencyDisplayHard").text);

                // Each box shows its own price: the premium crate's key is sold for coins only, the basic crate's for hc.
                Pick(boxes, "premium_box");
                Assert.Equal("2500", Cost(boxes, "SoftCurrencyCostContainer"));
                Assert.Null(Cost(boxes, "HardCurrencyCostContainer"));
                Pick(boxes, "basic_box");
                Assert.Equal("20", Cost(boxes, "HardCurrencyCostContainer"));
                Assert.Null(Cost(boxes, "SoftCurrencyCostContainer"));
                // The box info above the list shows the tapped box.
                Session.RunUntil(() => EB.Util.FindComponentUnder<GachaScrollItem>(screen, "SelectedBox").ActiveData.gachaBox.Name == "basic_box");
                Assert.Equal("20", EB.Util.FindComponentUnder<UILabel>(screen, "HardCostLabel").text);

                // The reward popup opens with the prizes (and closes itself at once when they are only stickers, which it does not show).
                bool rewardsShown = false;
                WindowManager.Instance.WindowOpenNotification += info => rewardsShown |= info.name == "SecondaryReward_Popup";
                Buy(boxes);
                // The prizes are the box's (coins, points or a sticker; the basalt's completes the docks set, which is then bought).
                Session.RunUntil(() => rewardsShown && (game.Hub.ResourcesManager.GetAmount("sc") > 5000 || game.Hub.ResourcesManager.GetAmount("up") > 100
                    || game.Hub.InventoryManager.GetCount("stc_kestrel_s") > 0 || game.Hub.InventoryManager.GetCount("stc_basalt_rs") > 0
                    || game.Hub.InventoryManager.GetCount("stickerset_docks_reward") > 0));

                // The key was bought for 20 hc and spent.
                Assert.Equal(30, game.Hub.ResourcesManager.GetAmount("hc"));
                Assert.Equal(0, game.Hub.GachaManager.GetTokenCount("gacha_token_basic"));
            }
        }

        [Fact]
        public void ABoxWhoseKeyIsHeldCostsOneKey()
        {
            using (Session game = Session.StartGame())
            {
                string error = "none yet";
                game.Hub.GameStoreManager.BuyItem(new EB.Sparx.GameStoreBuyOrder(game.Hub.GameStoreManager.GetItem("gacha_token_basic").Pricings[0]), (err, items) => error = err);
                Session.RunUntil(() => error != "none yet");
                State_BoxSelection boxes = OpenFromMainMenu();
                Pick(boxes, "basic_box");
                Assert.Equal("1", Cost(boxes, "TokenCostContainer"));
                Assert.Null(Cost(boxes, "HardCurrencyCostContainer"));
            }
        }

        [Fact]
        public void AfterADrawOfStickersOnlyBackLeavesTheBoxes()
        {
            using (Session game = Session.StartGame())
            {
                // The basic crate's draw comes out as stickers, which the reward popup does not show: it closes as it sets up.
                game.Server.Seed["gachaSets"]["base"][0]["prizes"][0]["w"] = 0.0;
                game.Server.Seed["gachaSets"]["base"][0]["prizes"][1]["w"] = 0.0;
                State_BoxSelection boxes = OpenFromMainMenu();
                Pick(boxes, "basic_box");
                bool rewardsOpened = false;
                WindowManager.Instance.WindowOpenNotification += info => rewardsOpened |= info.name == "SecondaryReward_Popup";
                Buy(boxes);
                Session.RunUntil(() => rewardsOpened && WindowManager.Instance.GetWindow(FastWindowLayer.Popup, "SecondaryReward_Popup") == null);

                // Back leaves the box's details, then the boxes for the main menu.
                for (int i = 0; i < 2; i++)
                {
                    Session.RunUntil(() => WindowManager.Instance.CanPressBackButton());
                    WindowManager.Instance.HandleBackButton();
                }
                Session.RunUntil(() => Session.IsOpen(WindowManager.Instance.GetWindow(FastWindowLayer.Screen, "MainMenu_Screen")));
                Assert.Null(WindowManager.Instance.GetWindow(FastWindowLayer.Screen, "Gacha_Screen"));
            }
        }

        [Fact]
        public void TheFreeBoxsRewardPopupListsItsRewardAndClosesOnATap()
        {
            using (Session game = Session.StartGame())
            {
                State_BoxSelection boxes = OpenFromMainMenu();
                Pick(boxes, "daily_box");
                Buy(boxes);

                // The daily crate gives 250 coins or 5 upgrade points, one card.
                WindowManager.WindowInfo popup = null;
                Session.RunUntil(() => Session.IsOpen(popup = WindowManager.Instance.GetWindow(FastWindowLayer.Popup, "SecondaryReward_Popup")));
                CurrencyRewardCard card = null;
                Session.RunUntil(() => (card = popup.screenObject.GetComponentsInChildren<CurrencyRewardCard>().SingleOrDefault(c => c.transform.parent.name == "Reward_Grid")) != null
                    && !card.GetComponent<UITransition>().IsPlaying);
                Assert.Contains(EB.Util.FindComponentUnder<UILabel>(card.gameObject, "QuantityLabel").text, new[] { "250", "5" });

                UICamera.Click(EB.Util.GetObjectExactMatch(popup.screenObject, "InputCatcher"));
                Session.RunUntil(() => WindowManager.Instance.GetWindow(FastWindowLayer.Popup, "SecondaryReward_Popup") == null);
            }
        }

        [Fact]
        public void APremiumBoxsCarIsDraggedToItsRevealAndJoinsTheCarsAndOneBackLeavesTheBoxes()
        {
            using (Session game = Session.StartGame())
            {
                // The premium crate's draw comes out as its car.
                game.Server.Seed["gachaSets"]["base"][1]["prizes"][1]["w"] = 0.0;
                State_BoxSelection boxes = OpenFromMainMenu();
                Pick(boxes, "premium_box");
                Buy(boxes);

                WindowManager.WindowInfo drag = null;
                Session.RunUntil(() => Session.IsOpen(drag = WindowManager.Instance.GetWindow(FastWindowLayer.Background, "GachaRevealDrag_Screen")));
                Assert.Equal(2500, game.Hub.ResourcesManager.GetAmount("sc"));
                string carId = OwnedCarsManager.Instance.OwnedCars.Last().carId;
                Assert.Equal("car_attribute_basalt_rs", OwnedCarsManager.Instance.GetCar(carId).recipe.Name);

                // The box is carried onto the first target and dropped there.
                GameObject box = EB.Util.GetObjectExactMatch(drag.screenObject, "BigCard");
                UICamera.DragStart(box);
                box.transform.position = EB.Util.GetObjectExactMatch(drag.screenObject, "Target0").transform.position;
                UICamera.Drag(box, Vector2.one);
                UICamera.DragEnd(box);

                WindowManager.WindowInfo reveal = null;
                Session.RunUntil(() => Session.IsOpen(reveal = WindowManager.Instance.GetWindow(FastWindowLayer.Screen, "GachaReveal_Screen")));
                Assert.Equal(carId, Util.GetCarIdFromResult(((GachaReveal_Screen.InitInfo)reveal.initData.data).result));

                // The stage plays the reveal to its buttons; continue, kept, makes the car the active one and returns to the boxes,
                // one gacha screen in place of the one the reveal covered, which one back leaves.
                BoxCollider next = EB.Util.GetObjectExactMatch(reveal.screenObject, "ContinueButton").GetComponentInChildren<BoxCollider>();
                Session.RunUntil(() => next.enabled);
                UICamera.Click(next.gameObject);
                WindowManager.WindowInfo keep = null;
                Session.RunUntil(() => Session.IsOpen(keep = WindowManager.Instance.GetWindow(FastWindowLayer.OverPopup, "Generic_Popup")));
                UICamera.Click(EB.Util.FindComponentUnder<BoxCollider>(keep.screenObject, "Button0").gameObject);
                Session.RunUntil(() => Session.IsOpen(WindowManager.Instance.GetWindow(FastWindowLayer.Screen, "Gacha_Screen")));
                Assert.Null(WindowManager.Instance.GetWindow(FastWindowLayer.Screen, "GachaReveal_Screen"));
                Assert.Equal(carId, Profile.Instance.ActiveCarId);
                Assert.Single(WindowManager.Instance.GetStack(FastWindowLayer.Screen), screen => screen.name == "Gacha_Screen");
                // Back is taken once the boxes' fade-in is over.
                Session.RunUntil(() => GameObject.Find("FullScreenBlocker") == null && WindowManager.Instance.CanPressBackButton());
                WindowManager.Instance.HandleBackButton();
                Session.RunUntil(() => Session.IsOpen(WindowManager.Instance.GetWindow(FastWindowLayer.Screen, "MainMenu_Screen")));
                Assert.Null(WindowManager.Instance.GetWindow(FastWindowLayer.Screen, "Gacha_Screen"));
            }
        }
    }
}
