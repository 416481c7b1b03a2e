/*
 * Drives the crew features through the UI the way a player does, with one game session per test.
 * Each test reaches the garage's top bar through SocialTopBar's helpers, taps windows looked up by
 * layer and name, and uses Session.RunUntil to wait for each window to open or close before the
 * next tap. The helpers chain: MembersTab builds on MateInNewCrew and ClaimJoinRewards, and
 * MemberOptionsOfNightOwls joins an existing crew through AlliancesManager before opening its
 * options. Server state is read through an OtherPlayer's calls to the crew routes, and client
 * state through AlliancesManager.DB and ResourcesManager.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using SocialTests;
using SystemsTests;
using UnityEngine;
using Xunit;
using static FeatureTests.SocialTopBar;

namespace FeatureTests
{
    /// <summary>Crews as the player reaches them: the top bar's crew button opens the crew screen (its create tab without a crew), its members tab the member list, its options the way out.</summary>
    [Collection("FrameLoop")]
    public class SocialCrewTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so each test starts its own
        /// session and Dispose ends it afterwards, whether the test passed or failed.
        /// </summary>
        readonly Session _game = Session.StartGame();

        public void Dispose()
        {
            _game.Dispose();
        }

        /// <summary>The player, named Racer, makes a crew that a second player, Mate, joins.</summary>
        OtherPlayer MateInNewCrew()
        {
            // Racer is the name that the later asserts look for, such as the leader's row in the
            // member list and the server's member names.
            Named(_game, "Racer");
            OtherPlayer mate = OtherPlayer.MateInNewCrew(_game);
            // Waits until the client's copy of the crew counts both members, so callers that read
            // the member list see two rows.
            Session.RunUntil(() => _game.Hub.AlliancesManager.DB.currentAlliance.members.Count == 2);
            return mate;
        }

        /// <summary>Claims the first crew's join rewards, whose popup the top bar opens once the crew is joined.</summary>
        static void ClaimJoinRewards()
        {
            // The rewards popup opens on the OverPopup layer a few frames after the top bar shows,
            // so the wait comes before the click.
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.OverPopup, "AllianceJoinRewardPopup")));
            Click(Window(FastWindowLayer.OverPopup, "AllianceJoinRewardPopup").screenObject, "ClaimButton");
            // Returns only once the window manager no longer lists the popup, so the caller's next
            // tap doesn't meet it.
            Session.RunUntil(() => Window(FastWindowLayer.OverPopup, "AllianceJoinRewardPopup") == null);
        }

        /// <summary>The player's new crew with Mate (see MateInNewCrew), from the garage's top bar to the crew screen's members tab.</summary>
        OtherPlayer MembersTab()
        {
            OtherPlayer mate = MateInNewCrew();
            // Tap goes through the garage first, and there the join rewards come up; they are
            // claimed before the crew overlay's tabs can be reached.
            Tap("CrewButtonContainer");
            ClaimJoinRewards();
            // A member gets the member overlay, not the non-member overlay that ToCrewScreen waits
            // for.
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Overlay, "Alliance_Member_Overlay")));
            Click(Window(FastWindowLayer.Overlay, "Alliance_Member_Overlay").screenObject, "Members_Tab");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Screen, "AllianceMembers")));
            return mate;
        }

        /// <summary>From the garage's top bar to the crew screen's create tab, past its intro.</summary>
        GameObject CreateTab()
        {
            // ToCrewScreen returns the non-member overlay, and the create tab is clicked directly
            // on it.
            Click(ToCrewScreen(_game), "CreateCrew_Tab");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Popup, "CreateCrewIntro_Popup")));
            // The intro is dismissed through its fader object, and the wait below makes sure it
            // has closed before the create screen is read.
            Click(Window(FastWindowLayer.Popup, "CreateCrewIntro_Popup").screenObject, "fader");
            Session.RunUntil(() => Window(FastWindowLayer.Popup, "CreateCrewIntro_Popup") == null);
            // The create screen's root, under which the fields and buttons are found by exact
            // name.
            return Window(FastWindowLayer.Screen, "AllianceCreate").screenObject;
        }

        /// <summary>Types the text into the named field and submits it, as the keyboard's return key does.</summary>
        static void Type(GameObject under, string field, string text)
        {
            // Finds the field by exact name under the root, then the UIInput on it or below it.
            UIInput input = EB.Util.FindComponent<UIInput>(EB.Util.GetObjectExactMatch(under, field));
            input.value = text;
            input.Submit();
        }

        [Fact]
        public void ACrewCreatedWithATypedMessageAndAPickedColourShowsThemInItsInfoAndOnTheTopBar()
        {
            // Starts on the create tab with the intro already closed.
            GameObject create = CreateTab();
            Type(create, "NameField", "Pit Crew");
            Type(create, "TagField", "PIT");
            Type(create, "MessageField", "Fast and friendly.");
            // EditButton opens the emblem editor; the colour is picked there and applied with
            // DoneButton.
            Click(create, "EditButton");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Popup, "AllianceEmblemEdit_Popup")));
            GameObject editor = Window(FastWindowLayer.Popup, "AllianceEmblemEdit_Popup").screenObject;
            // Color2 is the swatch whose colour the final assert reads back from the top bar's
            // emblem.
            Click(editor, "Color2");
            Click(editor, "DoneButton");
            Session.RunUntil(() => Window(FastWindowLayer.Popup, "AllianceEmblemEdit_Popup") == null);

            // Next_Button submits the crew, and the info screen opening shows that the crew was
            // made.
            Click(create, "Next_Button");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Screen, "AllianceInfo")));

            Assert.Equal("Fast and friendly.", EB.UIUtils.GetLabelContents(Window(FastWindowLayer.Screen, "AllianceInfo").screenObject, "MessageLabel"));
            // The emblem must be active in the hierarchy, not only on its own object.
            GameObject emblem = EB.Util.GetObjectExactMatch(Window(FastWindowLayer.Overlay, "TopBar_Overlay").screenObject, "CrewEmblem");
            Assert.True(emblem.activeInHierarchy);
            // The emblem's Shape sprite tint must equal the colour value expected from the Color2
            // pick.
            Assert.Equal(new Color(0.9f, 0.1f, 0.1f), EB.Util.FindComponent<UISprite>(emblem, "Shape").color);
        }

        [Fact]
        public void ABlankNameIsRefusedWithTheNameLengthErrorAndItsCross()
        {
            GameObject create = CreateTab();
            // A name made only of spaces; the asserts show it is refused as too short rather than
            // counted as filled in.
            Type(create, "NameField", "  ");
            // A valid tag, so only the name field should get its cross.
            Type(create, "TagField", "PIT");

            Click(create, "Next_Button");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.OverPopup, "Error_Popup")));

            // The error text must equal the localized minimum-name-length message formatted with
            // 3.
            Assert.Equal(EB.Localizer.Format("ID_ERROR_NAME_MIN_LEN", 3), EB.UIUtils.GetLabelContents(Window(FastWindowLayer.OverPopup, "Error_Popup").screenObject, "LabelDescription"));
            // Each field has a Cross child, which is on for the refused name and off for the valid
            // tag.
            Assert.True(EB.Util.GetObjectExactMatch(EB.Util.GetObjectExactMatch(create, "NameField"), "Cross").activeSelf);
            Assert.False(EB.Util.GetObjectExactMatch(EB.Util.GetObjectExactMatch(create, "TagField"), "Cross").activeSelf);
            // No crew exists on the client after the refusal.
            Assert.Null(_game.Hub.AlliancesManager.DB.currentAlliance);
        }

        [Fact]
        public void ACrewJoinedFromItsDetailsLeavesTheCrewScreenWithBackToTheGarage()
        {
            ToCrewScreen(_game);
            // The join screen lists crews as cards under the non-member overlay.
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Screen, "AllianceJoin")));
            GameObject join = Window(FastWindowLayer.Screen, "AllianceJoin").screenObject;
            AllianceCardItem crew = null;
            // Waits for a card that is visible and has a click callback set; the lambda stores
            // that card in crew for the clicks below.
            Session.RunUntil(() => (crew = join.GetComponentsInChildren<AllianceCardItem>().FirstOrDefault(c => c.gameObject.activeInHierarchy && c.OnClickCallback != null)) != null);
            // The card is selected first, so that SelectCrew_Button opens that crew's details.
            Click(crew.gameObject, "InputHandler");
            Click(join, "SelectCrew_Button");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Screen, "AllianceJoinDetails")));
            Click(Window(FastWindowLayer.Screen, "AllianceJoinDetails").screenObject, "Join_Button");
            // Joining asks for confirmation in a generic popup, which Button0 accepts.
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.OverPopup, "Generic_Popup")));
            Click(Window(FastWindowLayer.OverPopup, "Generic_Popup").screenObject, "Button0");
            // After the join, a second generic popup and the rewards popup are open together; the
            // generic popup is dismissed before the claim.
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.OverPopup, "AllianceJoinRewardPopup")) && Session.IsOpen(Window(FastWindowLayer.OverPopup, "Generic_Popup")));
            Click(Window(FastWindowLayer.OverPopup, "Generic_Popup").screenObject, "Button0");
            Click(Window(FastWindowLayer.OverPopup, "AllianceJoinRewardPopup").screenObject, "ClaimButton");
            Session.RunUntil(() => Window(FastWindowLayer.OverPopup, "AllianceJoinRewardPopup") == null && Session.IsOpen(Window(FastWindowLayer.Screen, "AllianceInfo")));

            // The device's back button, as often as the screens on top take it, ends in the garage.
            Session.RunUntil(() =>
            {
                // Back is pressed inside the condition, so each poll is one press, and the loop
                // stops at the first check that sees the garage.
                WindowManager.Instance.HandleBackButton();
                return Window(FastWindowLayer.Screen, "Alliance_Screen") == null && Session.IsOpen(Window(FastWindowLayer.Screen, "Garage_Screen"));
            });
        }

        /// <summary>The player, named Racer, a member of the seed's crew Night Owls (its id), on its crew screen's member options.</summary>
        long MemberOptionsOfNightOwls(OtherPlayer viewer)
        {
            // The name is set before the join, so the server lists this member as Racer, the name
            // the leave test checks for.
            Named(_game, "Racer");
            // Looks the crew up by name through the viewer's own server call; the first match's
            // aid is joined below and returned to the caller.
            long owls = (long)viewer.Call("GET", "/alliances/find", new JsonObject { ["name"] = "Night Owls" })["alliances"][0]["aid"];
            string joined = null;
            // The callback stores the error, or an empty string on success, so the wait ends on
            // either outcome and does not fail on an error.
            _game.Hub.AlliancesManager.JoinAlliance(new EB.Sparx.Id(owls), (err, db) => joined = err ?? string.Empty);
            Session.RunUntil(() => joined != null);

            // As in MembersTab, the garage visit brings up the join rewards, which are claimed
            // before the crew screen.
            Tap("CrewButtonContainer");
            ClaimJoinRewards();
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Screen, "AllianceInfo")));
            Click(Window(FastWindowLayer.Screen, "AllianceInfo").screenObject, "Options_Button");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Screen, "AllianceOptionsMember")));
            return owls;
        }

        [Fact]
        public void AMemberLeavesFromTheCrewOptionsAndTheNonMemberOverlayComesBack()
        {
            // A second player on the same server, used only to read the crew from the server side.
            OtherPlayer viewer = new OtherPlayer(_game.Server, "viewer-device", "Viewer");
            long owls = MemberOptionsOfNightOwls(viewer);
            Click(Window(FastWindowLayer.Screen, "AllianceOptionsMember").screenObject, "Leave_Button");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Overlay, "Alliance_NonMember_Overlay")));

            Assert.Null(_game.Hub.AlliancesManager.DB.currentAlliance);
            // The viewer reads the server's crew details, whose member names must no longer
            // include Racer.
            JsonNode crew = viewer.Call("GET", "/alliances/details", new JsonObject { ["aid"] = owls })["alliance"];
            Assert.DoesNotContain("Racer", crew["members"].AsArray().Select(m => (string)m["name"]));
        }

        [Fact]
        public void BackOnTheMemberOptionsShowsTheCrewInfoWhoseOptionsButtonOpensThemAgain()
        {
            MemberOptionsOfNightOwls(new OtherPlayer(_game.Server, "viewer-device", "Viewer"));

            Back();
            // Waits until the options have closed and the top window of the Screen layer is open,
            // then checks that this window is the info screen.
            Session.RunUntil(() => Window(FastWindowLayer.Screen, "AllianceOptionsMember") == null && Session.IsOpen(WindowManager.Instance.Peek(FastWindowLayer.Screen)));
            Assert.Equal("AllianceInfo", WindowManager.Instance.Peek(FastWindowLayer.Screen).name);
            // Opening the options again shows that the info screen still works after back.
            Click(Window(FastWindowLayer.Screen, "AllianceInfo").screenObject, "Options_Button");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Screen, "AllianceOptionsMember")));
        }

        [Fact]
        public void BackOnTheMembersTabLeavesTheCrewScreenInOnePress()
        {
            MembersTab();

            Back();
            // A single Back press closes the whole crew screen, not only the members tab.
            Session.RunUntil(() => Window(FastWindowLayer.Screen, "Alliance_Screen") == null && Session.IsOpen(Window(FastWindowLayer.Screen, "Garage_Screen")));
        }

        [Fact]
        public void TheMembersTabListsTheCrewsMembersUnderTheirRanks()
        {
            OtherPlayer mate = MembersTab();

            // Only rows that are active and show their PlayerInfo child count as members.
            AllianceMemberListItemEdit[] rows = Window(FastWindowLayer.Screen, "AllianceMembers").screenObject.GetComponentsInChildren<AllianceMemberListItemEdit>()
                .Where(r => r.gameObject.activeInHierarchy && r.transform.Find("PlayerInfo").gameObject.activeSelf).ToArray();
            // The server's member list, read through the mate's own call with the crew's id.
            JsonNode crew = mate.Call("GET", "/alliances/details", new JsonObject { ["aid"] = _game.Hub.AlliancesManager.DB.currentAlliance.aid.Value })["alliance"];
            // Both name lists are sorted before the comparison, so it checks membership whatever
            // the row order; order is checked below.
            Assert.Equal(crew["members"].AsArray().Select(m => (string)m["name"]).OrderBy(n => n), rows.Select(r => EB.UIUtils.GetLabelContents(r.gameObject, "PlayerNameLabel")).OrderBy(n => n));
            // The leader's row comes first; the mate's row has the leader's promote button on.
            Assert.Equal("Racer", EB.UIUtils.GetLabelContents(rows[0].gameObject, "PlayerNameLabel"));
            // With only two members and the leader first, rows[1] is the mate.
            Assert.True(rows[1].transform.Find("PlayerInfo/AlignRight/Promote_Button").gameObject.activeSelf);
        }

        [Fact]
        public void AFirstCrewsJoinRewardsShowOnTheTopBarAndAreClaimed()
        {
            MateInNewCrew();
            // Hard currency is read before the claim; with 100 before, for example, the assert
            // below expects 120 after.
            long hardCurrency = _game.Hub.ResourcesManager.GetAmount("hc");

            // Going to the garage brings up the top bar, which opens the rewards popup.
            ToGarage();
            ClaimJoinRewards();

            Assert.Equal(hardCurrency + 20, _game.Hub.ResourcesManager.GetAmount("hc"));
            // Single throws unless there is exactly one join-reward message, and that message's
            // gift must be marked claimed.
            Assert.True(_game.Hub.MessageManager.Messages.Single(m => m is AllianceJoinRewardMessage).Gift.Claimed);
        }
    }
}
