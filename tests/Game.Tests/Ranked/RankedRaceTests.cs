/*
 * Checks the ranked races' details popup two ways: through the whole game's menus, from the main
 * menu to the online tab's rank banner, and by opening the popup directly on a test-made
 * WindowManager after two players have posted scores. The helpers all advance frames with
 * Session.RunUntil until the UI or the server reaches the awaited state. In the leaderboard test
 * the scores must be posted and the events refreshed before the popup opens, so that it has rows
 * to list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using EB.Sparx;
using SystemsTests;
using UnityEngine;
using Xunit;

namespace RankedTests
{
    /// <summary>
    /// The ranked races' details popup: opened from the online banner of the race select screen, and its elite
    /// leaderboard filled from the seed's elite event ("elite_1", individual) on the server stand-in.
    /// </summary>
    [Collection("FrameLoop")]
    public class RankedRaceTests
    {
        /// <summary>Taps the named button of the screen once the screen is open.</summary>
        static void Tap(string screen, string button)
        {
            // Assigned inside the wait condition, so once the wait ends it holds the open window,
            // whose button is then clicked.
            WindowManager.WindowInfo info = null;
            Session.RunUntil(() => Session.IsOpen(info = WindowManager.Instance.GetWindow(FastWindowLayer.Screen, screen)));
            // Clicks the BoxCollider found under the named button, the object UICamera sends the
            // click to.
            UICamera.Click(EB.Util.FindComponentUnder<BoxCollider>(info.window.gameObject, button).gameObject);
        }

        /// <summary>
        /// Checks each frame whether the details popup is on the popup layer and fully open; it
        /// takes the manager as a parameter so it serves both the game's own WindowManager and one
        /// a test creates.
        /// </summary>
        static WindowManager.WindowInfo RunUntilOpen(WindowManager windows)
        {
            WindowManager.WindowInfo info = null;
            Session.RunUntil(() =>
            {
                info = windows.GetWindow(FastWindowLayer.Popup, "RankedRace_ExpandedDetails_Popup");
                return info != null && info.window != null && info.window.state == Window.State.Open;
            });
            return info;
        }

        /// <summary>
        /// Posts a score for the elite event as the local player, then holds the frame loop until
        /// the response reports success.
        /// </summary>
        static void AddScore(Session session, long score)
        {
            bool added = false;
            Request request = session.Hub.ApiEndPoint.Post("/events/unittest-add-score");
            request.AddData("event", "elite_1");
            request.AddData("score", score);
            session.Hub.ApiEndPoint.Service(request, response => added = response.sucessful);
            Session.RunUntil(() => added);
        }

        [Fact]
        public void TappingTheRankOnTheOnlineBannerOpensTheEliteLeaderboard()
        {
            // A full game start, so the menus and the managers behind them run as they do in play.
            using (Session.StartGame())
            {
                // The garage's race button opens the race select screen.
                Tap("MainMenu_Screen", "ButtonGarage");
                Tap("Garage_Screen", "ButtonRace");
                Tap("RaceSelect_Screen", "TabOnline");
                GameObject screen = WindowManager.Instance.GetWindow(FastWindowLayer.Screen, "RaceSelect_Screen").window.gameObject;
                // The timer description confirms the online tab is the one showing before its rank
                // banner is tapped.
                Assert.Equal("ID_UI_RACE_SELECT_ENDS_IN", EB.Util.FindComponentUnder<UILabel>(screen, "TimerDescLabel").text);
                Tap("RaceSelect_Screen", "MyRankBG");

                // The banner tap passes its InitInfo as the window's init data, which shows which
                // leaderboard the popup was asked for.
                WindowManager.WindowInfo popup = RunUntilOpen(WindowManager.Instance);
                RankedRace_ExpandedDetails_Popup.InitInfo initInfo = (RankedRace_ExpandedDetails_Popup.InitInfo)popup.initData.data;
                Assert.Equal(RaceSelect_Online.LeaderboardStates.ELITE, initInfo.leaderboardState);
                Assert.Equal(RankedRacesManager.Instance.GetCurrentMilestone(), initInfo.lastRewardedLevel);
                // The elite state shows the top contenders section and hides the milestones
                // section.
                Assert.True(EB.Util.GetObjectExactMatch(popup.window.gameObject, "TopContenders").activeSelf);
                Assert.False(EB.Util.GetObjectExactMatch(popup.window.gameObject, "Milestones").activeSelf);
            }
        }

        [Fact]
        public void EliteLeaderboardListsTheTopContendersAndMarksThePlayersRow()
        {
            using (Session session = new Session(typeof(RankedRacesManager)))
            {
                // The popup is opened on this manager rather than reached through the menus.
                WindowManager windows = new GameObject("Windows").AddComponent<WindowManager>();
                // The rival scores 300 and the player 100, so the expected order is the rival
                // first and the player second.
                SocialTests.OtherPlayer rival = new SocialTests.OtherPlayer(session.Server, "rival-device", "Rival");
                rival.Call("POST", "/events/unittest-add-score", new JsonObject { ["event"] = "elite_1", ["score"] = 300 });
                AddScore(session, 100);
                bool refreshed = false;
                // The refresh lets the local events manager pick up both scores before the popup
                // reads the leaderboard.
                session.Hub.EventsManager.Refresh(ok => refreshed = ok);
                Session.RunUntil(() => refreshed);

                RankedRace_ExpandedDetails_Popup.InitInfo initInfo = new RankedRace_ExpandedDetails_Popup.InitInfo();
                initInfo.leaderboardState = RaceSelect_Online.LeaderboardStates.ELITE;
                windows.Open(FastWindowLayer.Popup, "RankedRace_ExpandedDetails_Popup", new WindowManager.WindowInitInfo { data = initInfo });
                WindowManager.WindowInfo popup = RunUntilOpen(windows);

                // The rows are made a frame after the popup is set up.
                List<RankedRace_LeaderboardItem> rows = null;
                // Rows without item data are left out, and the rest are sorted by their index so
                // that rows[0] is the top rank.
                Session.RunUntil(() =>
                {
                    rows = popup.window.GetComponentsInChildren<RankedRace_LeaderboardItem>()
                        .Where(row => row.itemData != null).OrderBy(row => row.itemData.index).ToList();
                    return rows.Count > 0;
                });
                Assert.Equal(2, rows.Count);
                Assert.Equal("1", EB.Util.FindComponent<UILabel>(rows[0].gameObject, "PlayerRank").text);
                // Only the end of the name is checked, so any prefix the row puts before it does
                // not fail the test.
                Assert.EndsWith("Rival", EB.Util.FindComponent<UILabel>(rows[0].gameObject, "PlayerName").text);
                Assert.False(rows[0].itemData.isCurrentPlayer);
                Assert.Equal("2", EB.Util.FindComponent<UILabel>(rows[1].gameObject, "PlayerRank").text);
                Assert.True(rows[1].itemData.isCurrentPlayer);
                // The player's own row is the one marked as the current player, and it shows its
                // ContainerDone part.
                Assert.True(EB.Util.GetObjectExactMatch(rows[1].gameObject, "ContainerDone").activeSelf);
                Assert.False(EB.Util.GetObjectExactMatch(popup.window.gameObject, "NoContendersLabel").activeSelf);
            }
        }
    }
}
