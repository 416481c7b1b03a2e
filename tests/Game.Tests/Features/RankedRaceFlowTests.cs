using SocialTests;
using SystemsTests;
using UnityEngine;
using Xunit;

namespace FeatureTests
{
    /// <summary>
    /// Races against a recorded opponent, raced from the race select screen's online and crew-battle tabs: the match
    /// fetches the opponent from the server, and the race runs to its results.
    /// </summary>
    [Collection("FrameLoop")]
    public class RankedRaceFlowTests : FeatureTest
    {
        // The tab's race from the race select screen, then the HUD's start and gas pedal; done at the results.
        static void RaceFromTab(string tab)
        {
            Click(CrewBattleTests.Open(FastWindowLayer.Screen, "MainMenu_Screen"), "ButtonGarage");
            Click(CrewBattleTests.Open(FastWindowLayer.Screen, "Garage_Screen"), "ButtonRace");
            GameObject raceSelect = CrewBattleTests.Open(FastWindowLayer.Screen, "RaceSelect_Screen");
            Click(raceSelect, tab);
            GameObject raceEnabled = EB.Util.GetObjectExactMatch(EB.Util.GetObjectExactMatch(raceSelect, "ButtonRace"), "Enabled");
            Session.RunUntil(() => raceEnabled.activeSelf);
            Click(raceSelect, "ButtonRace");
            GameObject hud = CrewBattleTests.Open(FastWindowLayer.Screen, "HudUI");
            Click(hud, "Start_Button");
            FrameLoop.Run(25, 0.02f);
            Click(hud, "Paddle");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Screen, "Results_Screen")) && RaceManager.Instance.LastRaceRewards != null);
        }

        [Fact]
        public void ARankedRaceIsRacedAgainstTheServersOpponentToItsResults()
        {
            RaceFromTab("TabOnline");

            Assert.Equal(RaceDB.RACE_CATEGORY.PVP, RaceManager.Instance.RaceData.RaceCategory);
            Assert.Equal("Nightjar#0412", RankedRacesManager.Instance.Opponent.name);
            Assert.True(RaceManager.Instance.OpponentCarGameObject.transform.position.z > 300f);
        }

        [Fact]
        public void ACrewBattleRaceIsRacedAgainstTheServersOpponentToItsResults()
        {
            OtherPlayer.MateInNewCrew(_game);

            RaceFromTab("TabCrewBattle");

            Assert.Equal(RaceDB.RACE_CATEGORY.CREW_BATTLE, RaceManager.Instance.RaceData.RaceCategory);
            Assert.NotNull(RankedRacesManager.Instance.Opponent);
        }
    }
}
