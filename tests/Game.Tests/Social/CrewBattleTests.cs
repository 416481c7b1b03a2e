/*
 * A second player scores 40 in the Tokyo city of the crew battle event. After the events refresh,
 * that city's report feeds a contributors panel built by hand, and the test checks its single row
 * and the hidden no-contenders label.
 */
using System.Linq;
using System.Text.Json.Nodes;
using EB.Sparx;
using SystemsTests;
using UnityEngine;
using Xunit;

namespace SocialTests
{
    [Collection("FrameLoop")]
    public class CrewBattleTests
    {
        [Fact]
        public void ACityShowsTheCrewMatesWhoScoredByName()
        {
            using (Session session = new Session())
            {
                OtherPlayer mate = OtherPlayer.MateInNewCrew(session);
                mate.Call("POST", "/events/unittest-add-score", new JsonObject { ["event"] = "crewbattle_1_tokyo", ["score"] = 40 });

                // A nullable flag, so the wait ends once the refresh answers, whether or not it
                // succeeded.
                bool? refreshed = null;
                session.Hub.EventsManager.Refresh(ok => refreshed = ok);
                Session.RunUntil(() => refreshed.HasValue);
                // Exactly one crew battle event is expected; its Tokyo city must be active once a
                // score is in.
                FF7.CrewBattleEvent.City tokyo = FF7.CrewBattleEvent.GetCrewBattleEvents(true).Single().Cities.First(c => c.Name == "tokyo");
                Assert.Equal(FF7.CrewBattleEvent.RaceStatus.Active, tokyo.CityStatus());

                // The contributors panel of the crew battle popup: its rows are leaderboard items.
                GameObject popup = new GameObject("Popup");
                new GameObject("NoContendersLabel").transform.SetParent(popup.transform);
                GameObject list = new GameObject("Contributors");
                list.transform.SetParent(popup.transform);
                GameObject template = new GameObject("Template");
                template.transform.SetParent(list.transform);
                foreach (string label in new[] { "PlayerRank", "PlayerScore", "PlayerName", "Tag" })
                {
                    GameObject child = new GameObject(label);
                    child.transform.SetParent(template.transform);
                    child.AddComponent<UILabel>();
                }
                new GameObject("CrewIcon").transform.SetParent(template.transform);
                GameObject arrow = new GameObject("BracketChangeArrow");
                arrow.transform.SetParent(template.transform);
                arrow.AddComponent<UISprite>();
                template.AddComponent<CrewBattle_LeaderboardItem>();
                list.AddComponent<DynamicScrollView>();
                CrewBattle_ExpandedTopContributors contributors = list.AddComponent<CrewBattle_ExpandedTopContributors>();

                contributors.Init(tokyo.Report.Contributions);

                // Only rows active in the hierarchy count as listed contributors.
                CrewBattle_LeaderboardItem[] rows = list.GetComponentsInChildren<CrewBattle_LeaderboardItem>().Where(r => r.gameObject.activeInHierarchy).ToArray();
                Assert.Single(rows);
                // The name shows the crew tag in NGUI colour markup before the player's name.
                Assert.Equal("[D7E300]PIT.[-]Mate", rows[0].transform.Find("PlayerName").GetComponent<UILabel>().text);
                Assert.Equal("40", rows[0].transform.Find("PlayerScore").GetComponent<UILabel>().text);
                // With one contributor listed, the no-contenders label stays hidden.
                Assert.False(popup.transform.Find("NoContendersLabel").gameObject.activeSelf);
            }
        }
    }
}
