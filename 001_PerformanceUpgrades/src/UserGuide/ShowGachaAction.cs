using System.Collections.Generic;
using UnityEngine;

namespace UserGuide
{
    /// <summary>
    /// Opens the prize box screen on the recommended box, behind a short fade, in place of the
    /// screens open now, which it goes back to when it is left.
    /// </summary>
    public class ShowGachaAction : RecommendationAction
    {
        public string BoxName;

        public override void Invoke()
        {
            Gacha.Gacha_Screen.InitInfo gachaInfo = new Gacha.Gacha_Screen.InitInfo();
            gachaInfo.defaultBoxName = BoxName;
            gachaInfo.exitToScreenStack = new List<string>();
            foreach (WindowManager.WindowInfo screen in WindowManager.Instance.GetStack(FastWindowLayer.Screen))
            {
                gachaInfo.exitToScreenStack.Add(screen.name);
            }
            WindowManager.WindowInitInfo initInfo = new WindowManager.WindowInitInfo();
            initInfo.data = gachaInfo;

            FullScreenBlocker.SetColor(Color.black);
            FullScreenBlocker.Show(0.15f, () =>
            {
                WindowManager.Instance.CloseAll(FastWindowLayer.Screen, () =>
                {
                    WindowManager.Instance.Open(FastWindowLayer.Screen, "Gacha_Screen", initInfo);
                });
            });
        }
    }
}
