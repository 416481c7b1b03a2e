using System.Linq;
using Gacha;
using SystemsTests;
using UnityEngine;
using Xunit;

namespace EconomyTests
{
    [Collection("FrameLoop")]
    public class GachaScreenTests
    {
        [Fact]
        public void PickingABoxBuysItsKeyOpensItAndShowsWhatItGave()
        {
            using (Session game = Session.StartGame())
            {
                WindowManager.WindowInfo screen = WindowManager.Instance.Open(FastWindowLayer.Screen, "Gacha_Screen");
                Session.RunUntil(() => Session.IsOpen(screen));
                State_BoxSelection boxes = screen.window.GetComponentInChildren<State_BoxSelection>();
                GachaScrollItem basic = null;
                Session.RunUntil(() => (basic = boxes.GetComponentsInChildren<GachaScrollItem>().FirstOrDefault(b => b.gameObject.activeInHierarchy && b.ActiveData.gachaBox.Name == "basic_box")) != null);
                long stickers = StickerUtils.GetTotalOwnedStickers();

                UICamera.Click(EB.Util.GetObjectExactMatch(basic.gameObject, "InputHandler"));
                Assert.True(basic.ActiveData.isSelected);
                Assert.Equal("20", EB.Util.FindComponentUnder<UILabel>(boxes.gameObject, "HardCurrencyCostContainer").text);
                // The reward popup opens with the prizes (and closes itself at once when they are only stickers, which it does not show).
                bool rewardsShown = false;
                WindowManager.Instance.WindowOpenNotification += info => rewardsShown |= info.name == "SecondaryReward_Popup";
                UICamera.Click(EB.Util.FindComponentUnder<BoxCollider>(boxes.gameObject, "ButtonBuy").gameObject);
                Session.RunUntil(() => rewardsShown);

                // The key was bought for 20 hc and spent; the prizes are the box's (coins, points or a sticker).
                Assert.Equal(30, game.Hub.ResourcesManager.GetAmount("hc"));
                Assert.Equal(0, game.Hub.GachaManager.GetTokenCount("gacha_token_basic"));
                Assert.True(game.Hub.ResourcesManager.GetAmount("sc") > 5000 || game.Hub.ResourcesManager.GetAmount("up") > 100 || StickerUtils.GetTotalOwnedStickers() > stickers);
            }
        }
    }
}
