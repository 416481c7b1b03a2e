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
        readonly Session _game = Session.StartGame();

        public void Dispose()
        {
            _game.Dispose();
        }

        [Fact]
        public void TheProfileShowsTheServersStatsAndTheUnitsChosenInOptions()
        {
            Tap("ProfilePic");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Popup, "UserProfile_Popup")));
            GameObject profile = Window(FastWindowLayer.Popup, "UserProfile_Popup").screenObject;
            JsonNode served = new OtherPlayer(_game.Server, "viewer-device", "Viewer").Call("GET", "/profiles/get", new JsonObject { ["uid"] = _game.Hub.LoginManager.LocalUserId.Value })["profile"];
            Assert.Equal(((int)served["stats"]["car"]).ToString(), EB.UIUtils.GetLabelContents(profile, "OwnedCountLabel"));
            Assert.Equal(EB.Localizer.GetString("ID_UI_PROFILE_ZERO_HUNDRED"), EB.UIUtils.GetLabelContents(profile, "060TextLabel"));

            Click(profile, "ButtonOptions");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Popup, "Options_Popup")));
            GameObject units = EB.Util.GetObjectExactMatch(Window(FastWindowLayer.Popup, "Options_Popup").screenObject, "Units");
            Click(units, "Header");
            UICamera.Click(units.transform.Find("List").GetChild(1).GetComponentInChildren<BoxCollider>().gameObject);

            Assert.True(EB.Options.UseImperial);
            Assert.Equal(EB.Localizer.GetString("ID_UI_PROFILE_ZERO_SIXTY"), EB.UIUtils.GetLabelContents(profile, "060TextLabel"));
        }

        [Fact]
        public void TheProfilesGarageButtonOnTheCrewScreenGoesToTheGarage()
        {
            ToCrewScreen(_game);
            Click(Window(FastWindowLayer.Overlay, "TopBar_Overlay").screenObject, "ProfilePic");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Popup, "UserProfile_Popup")));

            Click(Window(FastWindowLayer.Popup, "UserProfile_Popup").screenObject, "GarageButton");
            Session.RunUntil(() => Session.IsOpen(WindowManager.Instance.Peek(FastWindowLayer.Screen)) && WindowManager.Instance.Peek(FastWindowLayer.Screen).name == "Garage_Screen");

            Assert.Null(Window(FastWindowLayer.Screen, "Alliance_Screen"));
            Assert.Null(Window(FastWindowLayer.Popup, "UserProfile_Popup"));
        }
    }
}
