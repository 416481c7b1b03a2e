using UnityEngine;

/// <summary>
/// Ranked races in full, opened from the race select's online banner: the elite leaderboard
/// (ELITE) or the milestone rewards up from the last rewarded level (any other state). A tap on the
/// fader closes it.
/// </summary>
public class RankedRace_ExpandedDetails_Popup : Window
{
    public class InitInfo
    {
        public RaceSelect_Online.LeaderboardStates leaderboardState;
        public int lastRewardedLevel;
    }

    protected override void SetupWindow()
    {
        InitInfo initInfo = windowInfo.initData.data as InitInfo;
        bool showElite = initInfo.leaderboardState == RaceSelect_Online.LeaderboardStates.ELITE;

        GameObject fader = EB.Util.GetObjectExactMatch(gameObject, "Fader");
        UIEventListener.Get(EB.Util.FindComponent<BoxCollider>(fader).gameObject).onClick += go => OnBackClicked();

        GameObject milestones = EB.Util.GetObjectExactMatch(gameObject, "Milestones");
        GameObject topContenders = EB.Util.GetObjectExactMatch(gameObject, "TopContenders");
        NGUITools.SetActive(milestones, !showElite);
        NGUITools.SetActive(topContenders, showElite);

        if (showElite)
        {
            EB.Util.FindComponent<RankedRace_ExpandedTopContenders>(topContenders).Init();
        }
        else
        {
            EB.Util.FindComponent<RankedRace_ExpandedMilestone>(milestones).Init(initInfo.lastRewardedLevel);
        }

        base.SetupWindow();
    }
}
