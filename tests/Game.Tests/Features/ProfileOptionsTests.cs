/*
 * Drives the profile popup and its options with the same taps a player makes. Each test runs on
 * its own game session, which the field initializer starts and Dispose ends. The helpers imported
 * from SocialTopBar reach the garage, the profile and the options. Whenever a step closes a
 * window, the test runs the frame loop until the window manager no longer lists that window before
 * it taps again.
 */
using System;
using System.Text.Json.Nodes;
using SocialTests;
using SystemsTests;
using UnityEngine;
using Xunit;
using static FeatureTests.SocialTopBar;

namespace FeatureTests
{
    /// <summary>Profile and options as the player reaches them: the top bar's profile button, then the profile's options button.</summary>
    [Collection("FrameLoop")]
    public class ProfileOptionsTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test starts from a
        /// fresh game session.
        /// </summary>
        readonly Session _game = Session.StartGame();

        public void Dispose()
        {
            // Popups are closed while the session is still running, before it is disposed.
            ClosePopups();
            _game.Dispose();
        }

        /// <summary>The profile's options, in which the player switches the units (metric to imperial).</summary>
        static void SwitchUnits(GameObject profile)
        {
            // The options popup opens on top of the profile. Tapping the units header shows the
            // list of unit choices.
            GameObject units = EB.Util.GetObjectExactMatch(Options(profile), "Units");
            Click(units, "Header");
            // The tap goes to the first box collider under the list's second entry (index 1),
            // which the first test expects to turn on imperial units.
            UICamera.Click(units.transform.Find("List").GetChild(1).GetComponentInChildren<BoxCollider>().gameObject);
        }

        [Fact]
        public void TheProfileShowsTheServersStatsAndTheUnitsChosenInOptions()
        {
            ToGarage();
            GameObject profile = Profile();
            // This fetches the server's own view of the local player's profile, by user id,
            // through a second player. The owned-car label must match that response's car count.
            JsonNode served = new OtherPlayer(_game.Server, "viewer-device", "Viewer").Call("GET", "/profiles/get", new JsonObject { ["uid"] = _game.Hub.LoginManager.LocalUserId.Value })["profile"];
            Assert.Equal(((int)served["stats"]["car"]).ToString(), EB.UIUtils.GetLabelContents(profile, "OwnedCountLabel"));
            // Before the switch, the label shows the zero-to-hundred text. After the switch, the
            // same profile object must show zero-to-sixty without being reopened.
            Assert.Equal(EB.Localizer.GetString("ID_UI_PROFILE_ZERO_HUNDRED"), EB.UIUtils.GetLabelContents(profile, "060TextLabel"));

            SwitchUnits(profile);

            Assert.True(EB.Options.UseImperial);
            Assert.Equal(EB.Localizer.GetString("ID_UI_PROFILE_ZERO_SIXTY"), EB.UIUtils.GetLabelContents(profile, "060TextLabel"));
        }

        [Fact]
        public void AfterSwitchingUnitsOneTapOnTheProfilesOptionsOpensOneOptionsPopup()
        {
            ToGarage();
            GameObject profile = Profile();
            SwitchUnits(profile);
            Back();
            // Options are reopened only once the first popup is gone, so the count below sees only
            // what the new tap opened.
            Session.RunUntil(() => Window(FastWindowLayer.Popup, "Options_Popup") == null);

            Options(profile);
            // Waiting until the top popup is open means a second options popup, if one were
            // opened, would already be on the stack when it is counted.
            Session.RunUntil(() => Session.IsOpen(WindowManager.Instance.Peek(FastWindowLayer.Popup)));

            // Assert.Single fails on zero matches as well as on two or more.
            Assert.Single(WindowManager.Instance.GetStack(FastWindowLayer.Popup), w => w.name == "Options_Popup");
        }

        [Fact]
        public void TheProfileOpenedAgainAfterARenameShowsTheNewName()
        {
            Named(_game, "Racer");
            ToGarage();
            GameObject profile = Profile();
            Click(profile, "PlayerNameContainer");
            // The name editor opens on the OverPopup layer, above the profile.
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.OverPopup, "EnterName_RefAtlas_Popup")));
            GameObject enterName = Window(FastWindowLayer.OverPopup, "EnterName_RefAtlas_Popup").screenObject;
            EB.Util.FindComponent<UIInput>(EB.Util.GetObjectExactMatch(enterName, "NameField")).value = "Speedy";
            Click(enterName, "SubmitButton");
            Session.RunUntil(() => Window(FastWindowLayer.OverPopup, "EnterName_RefAtlas_Popup") == null);
            Back();
            // The profile must be closed before it is reopened, so the label read below comes from
            // a freshly opened profile.
            Session.RunUntil(() => Window(FastWindowLayer.Popup, "UserProfile_Popup") == null);

            profile = Profile();

            // StartsWith allows the label to show more text after the new name.
            Assert.StartsWith("Speedy", EB.UIUtils.GetLabelContents(profile, "PlayerName"));
        }

        [Fact]
        public void TheProfilesGarageButtonOnTheCrewScreenGoesToTheGarage()
        {
            ToCrewScreen(_game);
            Profile();

            Click(Window(FastWindowLayer.Popup, "UserProfile_Popup").screenObject, "GarageButton");
            // The wait ends only when the garage is both the top screen and open, so the checks
            // below run after the switch of screens has finished.
            Session.RunUntil(() => Session.IsOpen(WindowManager.Instance.Peek(FastWindowLayer.Screen)) && WindowManager.Instance.Peek(FastWindowLayer.Screen).name == "Garage_Screen");

            Assert.Null(Window(FastWindowLayer.Screen, "Alliance_Screen"));
            Assert.Null(Window(FastWindowLayer.Popup, "UserProfile_Popup"));
        }
    }
}
