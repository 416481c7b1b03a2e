/*
 * Checks the main menu's toaster overlay and news as a new player's session sees them: each test
 * waits for a tile to be visible, reads its title, taps it and waits for the window it opens.
 * Toaster and Tile look up the overlay and its tiles again on each call, so checks made after
 * leaving and returning to the main menu read the current objects. The box test also claims the
 * free box and checks that its tile is then hidden.
 */
using System.Linq;
using Gacha;
using SystemsTests;
using UnityEngine;
using Xunit;
using static FeatureTests.SocialTopBar;

namespace FeatureTests
{
    /// <summary>The main menu's toaster as a new player meets it: its tiles, what a tap on one opens, and the news beside it.</summary>
    [Collection("FrameLoop")]
    public class ToasterTests : FeatureTest
    {
        static GameObject Toaster
        {
            get { return Window(FastWindowLayer.Overlay, "Toaster_Overlay").screenObject; }
        }

        static GameObject Tile(string name)
        {
            return EB.Util.GetObjectExactMatch(Toaster, name);
        }

        [Fact]
        public void TheBoxTileOpensTheGachaOnTheFreeBoxAndIsGoneOnceItIsClaimed()
        {
            // The tile must be active in the hierarchy, not merely exist, before its title is
            // read.
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Overlay, "Toaster_Overlay")) && Tile("GachaToast").activeInHierarchy);
            Assert.Equal("Daily Crate", EB.Util.FindComponentUnder<UILabel>(Tile("GachaToast"), "TitleLabel").text);

            Click(Toaster, "GachaToast");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Screen, "Gacha_Screen")));
            GameObject gacha = Window(FastWindowLayer.Screen, "Gacha_Screen").screenObject;
            // The screen counts as ready once a visible scroll item holds the selected box named
            // daily_box, so the buy acts on the free box.
            Session.RunUntil(() => gacha.GetComponentsInChildren<GachaScrollItem>().Any(b => b.gameObject.activeInHierarchy && b.ActiveData != null && b.ActiveData.isSelected && b.ActiveData.gachaBox.Name == "daily_box"));
            // The box is bought once the screen's fade-in no longer covers it.
            Session.RunUntil(() => GameObject.Find("FullScreenBlocker") == null);
            // Buying opens the reward popup; the first Back closes it and the second leaves the
            // gacha screen.
            Click(gacha, "ButtonBuy");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Popup, "SecondaryReward_Popup")));
            Back();
            Session.RunUntil(() => Window(FastWindowLayer.Popup, "SecondaryReward_Popup") == null);
            Back();

            // Back on the main menu the toaster shows again, without the box tile.
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Screen, "MainMenu_Screen")) && Tile("UserGuideToast").activeInHierarchy);
            // The race tile being visible shows that the toaster is back, and the box tile's own
            // active flag is then off.
            Assert.False(Tile("GachaToast").activeSelf);
        }

        [Fact]
        public void TheMainMenuShowsTheNewsAndTheFeaturedCarsLinkOpensTheGacha()
        {
            GameObject menu = Window(FastWindowLayer.Screen, "MainMenu_Screen").screenObject;
            // Waits until exactly two visible news titles exist, then compares their texts in
            // order.
            Session.RunUntil(() => EB.Util.FindAllComponents<UILabel>(menu).Count(l => l.name == "Label_Title" && l.gameObject.activeInHierarchy) == 2);
            Assert.Equal(new[] { "Welcome to the docks", "Basalt RS in the Premium Crate" },
                EB.Util.FindAllComponents<UILabel>(menu).Where(l => l.name == "Label_Title" && l.gameObject.activeInHierarchy).Select(l => l.text));

            // Clicks the featured car object itself rather than a collider found below it, as
            // Click would.
            UICamera.Click(EB.Util.GetObjectExactMatch(menu, "FeaturedCar"));

            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Screen, "Gacha_Screen")));
        }

        [Fact]
        public void TheStoreTileShowsTheSaleAndOpensTheCurrencyStore()
        {
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Overlay, "Toaster_Overlay")) && Tile("CurrencyPackageSaleToast").activeInHierarchy);
            Assert.Equal("Gold Sale", EB.Util.FindComponentUnder<UILabel>(Tile("CurrencyPackageSaleToast"), "TitleLabel").text);

            Click(Toaster, "CurrencyPackageSaleToast");

            // The currency store is looked up on the Popup layer, even though its name ends in
            // Screen.
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Popup, "CurrencyStore_Screen")));
        }

        [Fact]
        public void TheRaceTileOpensRaceSelect()
        {
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Overlay, "Toaster_Overlay")) && Tile("UserGuideToast").activeInHierarchy);
            Assert.Equal("First Light", EB.Util.FindComponentUnder<UILabel>(Tile("UserGuideToast"), "TitleLabel").text);

            Click(Toaster, "UserGuideToast");

            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Screen, "RaceSelect_Screen")));
        }
    }
}
