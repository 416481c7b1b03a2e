/// <summary>
/// Base of the front-end hub screens (main menu, garage, performance upgrades). Each time one is
/// shown (opened, or on top again) it checks for a level-up: the next xp level-up the server has
/// queued (LevelRewardsManager) opens Levelup_Popup, which goes on to its rewards.
/// </summary>
public class LevelCheckWindow : CustomTransitionWindow
{
    protected override void OnIntroTransitionComplete()
    {
        base.OnIntroTransitionComplete();

        EB.Sparx.LevelUpNode levelUp = EB.Sparx.Hub.Instance.LevelRewardsManager.GetNextLevelUp("xp");
        if (levelUp != null)
        {
            Levelup_Popup.InitInfo initInfo = new Levelup_Popup.InitInfo();
            initInfo.levelUpData = levelUp;
            WindowManager.Instance.Open(FastWindowLayer.Popup, "Levelup_Popup", new WindowManager.WindowInitInfo { data = initInfo });
        }
    }
}
