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
    /// <summary>Crews as the player reaches them: the top bar's crew button opens the crew screen, its members tab the member list.</summary>
    [Collection("FrameLoop")]
    public class SocialCrewTests : IDisposable
    {
        readonly Session _game = Session.StartGame();

        public void Dispose()
        {
            _game.Dispose();
        }

        /// <summary>The player, named Racer, makes a crew that a second player, Mate, joins.</summary>
        OtherPlayer MateInNewCrew()
        {
            string named = null;
            _game.Hub.LoginManager.SetName("Racer", false, err => named = err ?? string.Empty);
            Session.RunUntil(() => named != null);
            OtherPlayer mate = OtherPlayer.MateInNewCrew(_game);
            Session.RunUntil(() => _game.Hub.AlliancesManager.DB.currentAlliance.members.Count == 2);
            return mate;
        }

        [Fact]
        public void TheMembersTabListsTheCrewsMembersUnderTheirRanks()
        {
            OtherPlayer mate = MateInNewCrew();

            Tap("CrewButtonContainer");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Overlay, "Alliance_Member_Overlay")));
            Click(Window(FastWindowLayer.Overlay, "Alliance_Member_Overlay").screenObject, "Members_Tab");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Screen, "AllianceMembers")));

            AllianceMemberListItemEdit[] rows = Window(FastWindowLayer.Screen, "AllianceMembers").screenObject.GetComponentsInChildren<AllianceMemberListItemEdit>()
                .Where(r => r.gameObject.activeInHierarchy && r.transform.Find("PlayerInfo").gameObject.activeSelf).ToArray();
            JsonNode crew = mate.Call("GET", "/alliances/details", new JsonObject { ["aid"] = _game.Hub.AlliancesManager.DB.currentAlliance.aid.Value })["alliance"];
            Assert.Equal(crew["members"].AsArray().Select(m => (string)m["name"]).OrderBy(n => n), rows.Select(r => EB.UIUtils.GetLabelContents(r.gameObject, "PlayerNameLabel")).OrderBy(n => n));
            // The leader's row comes first; the mate's row has the leader's promote button on.
            Assert.Equal("Racer", EB.UIUtils.GetLabelContents(rows[0].gameObject, "PlayerNameLabel"));
            Assert.True(rows[1].transform.Find("PlayerInfo/AlignRight/Promote_Button").gameObject.activeSelf);
        }

        [Fact]
        public void AFirstCrewsJoinRewardsShowOnTheTopBarAndAreClaimed()
        {
            MateInNewCrew();
            long hardCurrency = _game.Hub.ResourcesManager.GetAmount("hc");

            ToGarage();
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.OverPopup, "AllianceJoinRewardPopup")));
            Click(Window(FastWindowLayer.OverPopup, "AllianceJoinRewardPopup").screenObject, "ClaimButton");
            Session.RunUntil(() => Window(FastWindowLayer.OverPopup, "AllianceJoinRewardPopup") == null);

            Assert.Equal(hardCurrency + 20, _game.Hub.ResourcesManager.GetAmount("hc"));
            Assert.True(_game.Hub.MessageManager.Messages.Single(m => m is AllianceJoinRewardMessage).Gift.Claimed);
        }
    }
}
