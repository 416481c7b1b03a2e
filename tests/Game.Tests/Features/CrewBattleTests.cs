using SocialTests;
using SystemsTests;
using UnityEngine;
using Xunit;

namespace FeatureTests
{
    /// <summary>Crew battles as the player reaches them: the race select screen's crew-battle tab, the battle's cities and races, a race's details.</summary>
    [Collection("FrameLoop")]
    public class CrewBattleTests : FeatureTest
    {
        internal static GameObject Open(WindowManager.WindowLayer layer, string name)
        {
            Session.RunUntil(() => Session.IsOpen(Window(layer, name)));
            return Window(layer, name).screenObject;
        }

        [Fact]
        public void TheCrewBattleTabShowsTheBattlesCitiesAndRacesAndARacesDetails()
        {
            OtherPlayer.MateInNewCrew(_game);

            Click(Open(FastWindowLayer.Screen, "MainMenu_Screen"), "ButtonGarage");
            Click(Open(FastWindowLayer.Screen, "Garage_Screen"), "ButtonRace");
            Click(Open(FastWindowLayer.Screen, "RaceSelect_Screen"), "TabCrewBattle");
            GameObject banner = EB.Util.GetObjectExactMatch(Window(FastWindowLayer.Screen, "RaceSelect_Screen").screenObject, "CrewBattle");
            Assert.True(banner.activeInHierarchy);

            // The seed's battle: tokyo runs now (its first day's race over, the second's on, the third's to come), rio comes next, locked.
            Assert.Equal("ID_UI_CREW_BATTLE_TOKYO", EB.UIUtils.GetLabelContents(EB.Util.GetObjectExactMatch(banner, "CityGroup"), "CityNameLabel"));
            GameObject next = EB.Util.GetObjectExactMatch(banner, "CityNextGroup");
            Assert.Equal("ID_UI_CREW_BATTLE_RIO", EB.UIUtils.GetLabelContents(next, "CityNameLabel"));
            Assert.True(EB.Util.GetObjectExactMatch(next, "LockIcon").activeSelf);
            GameObject races = EB.Util.GetObjectExactMatch(banner, "Incomplete");
            Assert.True(races.transform.Find("Race0/CompleteIcon").gameObject.activeSelf);
            Assert.True(races.transform.Find("Race1/ActiveBG").gameObject.activeSelf);
            Assert.True(races.transform.Find("Race2/LockIcon").gameObject.activeSelf);

            // Race1's info icon.
            Click(races, "Race1");
            GameObject details = Open(FastWindowLayer.Popup, "CrewBattleDetail_Popup");
            Assert.Equal("cb_tokyo_2", ((CrewBattleDetail_Popup.InitInfo)Window(FastWindowLayer.Popup, "CrewBattleDetail_Popup").initData)._raceContext._raceData.RaceID);
            Assert.Equal(EB.Localizer.Format(RaceDB.GetRaceData("cb_tokyo_2").RaceTypeLabel), EB.UIUtils.GetLabelContents(details, "RaceTitleLabel"));
            // The race takes class 2 cars but asks for no PI, so the popup shows no minimum PI.
            Assert.Equal(0, RaceDB.GetRaceData("cb_tokyo_2").PIRequirement);
            Assert.False(EB.Util.GetObjectExactMatch(details, "PI_Req").activeSelf);
        }
    }
}
