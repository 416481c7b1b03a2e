using UnityEngine;
using Xunit;

namespace RaceTests
{
    /// <summary>The level-up a won race brings, shown when the player comes to the garage.</summary>
    [Collection("FrameLoop")]
    public class LevelUpTests
    {
        static WindowManager.WindowInfo OpenPopup(string name)
        {
            WindowManager.WindowInfo popup = null;
            RaceSession.RunUntil(() => (popup = WindowManager.Instance.GetWindow(FastWindowLayer.Popup, name)) != null && popup.window.state == Window.State.Open);
            return popup;
        }

        [Fact]
        public void TheFirstWinsLevelUpOpensLevelupPopupInTheGarageWhichGoesOnToItsRewards()
        {
            using (RaceSession session = new RaceSession())
            {
                // The first story race's 100 xp reach level 2 (its reward: 10 hard currency).
                session.Win("story_1_1");
                RaceSession.RunUntil(() => EB.Sparx.Hub.Instance.LevelRewardsManager.LevelUpQueue.Count > 0);

                RaceSession.Click("MainMenu_Screen", "ButtonGarage");
                WindowManager.WindowInfo levelUp = OpenPopup("Levelup_Popup");
                Assert.Equal(2, ((Levelup_Popup.InitInfo)levelUp.initData.data).levelUpData.NewLevel);

                // A tap slides the strip to the new level; then the level's rewards.
                UICamera.Click(EB.Util.FindComponentUnder<BoxCollider>(levelUp.window.gameObject, "TransitionContainer").gameObject);
                SecondaryReward_Popup.InitInfo rewards = (SecondaryReward_Popup.InitInfo)OpenPopup("SecondaryReward_Popup").initData.data;
                Assert.Equal(SecondaryReward_Popup.RewardType.LevelUp, rewards.RewardType);
                Assert.Equal("hc", rewards.Redeemers[0][0].Data);
                Assert.Equal(10, rewards.Redeemers[0][0].Quantity);
            }
        }
    }
}
