/*
 * Opens a popup through WindowManager and checks that it reaches the Opened state after two frame
 * steps. It then checks that clicking its ContinueArrow child runs the close callback. FrameLoop
 * is reset before and after each test.
 */
using UnityEngine;
using Xunit;

namespace UITests
{
    /// <summary>A third of the windows never call base.SetupWindow; they still open and work.</summary>
    [Collection("FrameLoop")]
    public class SetupWithoutBaseTests : System.IDisposable
    {
        public SetupWithoutBaseTests()
        {
            FrameLoop.Reset();
        }

        public void Dispose()
        {
            FrameLoop.Reset();
        }

        [Fact]
        public void CrewBattleIntroOpensAndItsContinueArrowClosesIt()
        {
            new GameObject("Audio").AddComponent<UIAudioManager>();
            WindowManager windows = new GameObject("Setup").AddComponent<WindowManager>();
            bool closed = false;
            WindowManager.WindowInfo info = windows.Open(FastWindowLayer.Popup, "CrewBattleIntro_Popup", null, i => closed = true);
            FrameLoop.Step(0.02f);
            FrameLoop.Step(0.02f);
            Assert.Equal(WindowManager.WindowInfo.State.Opened, info.state);

            // Finds the child named exactly ContinueArrow and sends it a click. One frame step
            // then lets the close finish before the callback flag is checked.
            UICamera.Click(EB.Util.GetObjectExactMatch(info.window.gameObject, "ContinueArrow"));
            FrameLoop.Step(0.02f);

            Assert.True(closed);
        }
    }
}
