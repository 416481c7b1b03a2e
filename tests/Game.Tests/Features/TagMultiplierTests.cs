/*
 * Walks from the main menu through the garage's race button to race select, using
 * CrewBattleTests.Open to wait for each window and return it. It then checks the tag-multiplier
 * tab's banner, and that tapping the player's rank opens the details popup in leaderboard state
 * for the running event.
 */
using SystemsTests;
using UnityEngine;
using Xunit;

namespace FeatureTests
{
    /// <summary>The tag-multiplier event as the player reaches it: the race select screen's tab, its banner and its details popup.</summary>
    [Collection("FrameLoop")]
    public class TagMultiplierTests : FeatureTest
    {
        [Fact]
        public void TheTagMultiplierTabShowsTheRunningEventAndItsRankOpensTheLeaderboard()
        {
            Click(CrewBattleTests.Open(FastWindowLayer.Screen, "MainMenu_Screen"), "ButtonGarage");
            Click(CrewBattleTests.Open(FastWindowLayer.Screen, "Garage_Screen"), "ButtonRace");
            GameObject raceSelect = CrewBattleTests.Open(FastWindowLayer.Screen, "RaceSelect_Screen");
            Click(raceSelect, "TabTagMultiplier");
            GameObject banner = EB.Util.GetObjectExactMatch(raceSelect, "TagMultiplier");
            Assert.True(banner.activeInHierarchy);
            // The expected title is the localization key itself, compared against the label's
            // text.
            Assert.Equal("ID_UI_TAG_MULTIPLIER_TITLE", EB.Util.FindComponent<UILabel>(banner, "TitleLabel").text);

            Click(banner, "MyRankBG");
            CrewBattleTests.Open(FastWindowLayer.Popup, "TagMultiplier_ExpandedDetails_Popup");
            // The popup's init data is cast to its InitInfo to read the state and event it was
            // opened with.
            TagMultiplier_ExpandedDetails_Popup.InitInfo info = (TagMultiplier_ExpandedDetails_Popup.InitInfo)Window(FastWindowLayer.Popup, "TagMultiplier_ExpandedDetails_Popup").initData.data;
            Assert.Equal(TagMultiplier_ExpandedDetails_Popup.LeaderboardStates.LEADERBOARD, info.LeaderboardState);
            Assert.Equal("tagmultiplier_1", info.Event.Id);
        }
    }
}
