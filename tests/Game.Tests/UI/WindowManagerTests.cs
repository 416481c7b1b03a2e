/*
 * Each test resets FrameLoop, gets a fresh WindowManager on a new Setup object, and drives windows
 * by stepping frames. The tests show three things: a close callback receives its WindowInfo with
 * the closing data, a background window closes itself during its first frame, and the back button
 * acts only once the top popup has had a frame to set up.
 */
using System;
using UnityEngine;
using Xunit;

namespace UITests
{
    /// <summary>The game's windows opened, closed and backed out of through the WindowManager, frame by frame.</summary>
    [Collection("FrameLoop")]
    public class WindowManagerTests : IDisposable
    {
        readonly WindowManager _windows;

        public WindowManagerTests()
        {
            FrameLoop.Reset();
            _windows = new GameObject("Setup").AddComponent<WindowManager>();
        }

        public void Dispose()
        {
            FrameLoop.Reset();
        }

        [Fact]
        public void ClosingAPopupCallsItsCloseCallbackWithTheClosingData()
        {
            WindowManager.WindowInfo closed = null;
            WindowManager.WindowInfo info = _windows.Open(FastWindowLayer.Popup, "CollectionsBackground", null, i => closed = i);
            FrameLoop.Step(0.02f);

            // Closing with data 2 hands that WindowInitInfo back as closingData on the same
            // WindowInfo that the callback receives.
            info.window.CloseWindow(new WindowManager.WindowInitInfo { data = 2, sourceName = "test" });

            Assert.Same(info, closed);
            Assert.Equal(2, closed.closingData.data);
            Assert.False(_windows.IsInStack(FastWindowLayer.Popup, "CollectionsBackground"));
        }

        [Fact]
        public void FontPrewarmingClosesItselfOnceSetUp()
        {
            bool closed = false;
            WindowManager.WindowInfo info = _windows.Open(FastWindowLayer.Background, "FontPrewarming_Background", null, i => closed = true);
            // Nothing closes inside Open; only the frame step below runs setup and the self-close.
            Assert.False(closed);

            FrameLoop.Step(0.02f);

            Assert.True(closed);
            Assert.Equal(WindowManager.WindowInfo.State.Closed, info.state);
            Assert.Empty(_windows.GetStack(FastWindowLayer.Background));
        }

        [Fact]
        public void BackButtonClosesTheTopPopupOnlyOnceItCanGoBack()
        {
            WindowManager.WindowInfo below = _windows.Open(FastWindowLayer.Popup, "CollectionsBackground");
            // The same popup opened twice stacks two instances, so closing the top must leave the
            // first one as the peek.
            WindowManager.WindowInfo top = _windows.Open(FastWindowLayer.Popup, "CollectionsBackground");

            // Not set up yet: the popup cannot go back, so the press changes nothing.
            _windows.HandleBackButton();
            Assert.Equal(2, _windows.GetStack(FastWindowLayer.Popup).Count);

            FrameLoop.Step(0.02f);
            _windows.HandleBackButton();

            Assert.Equal(WindowManager.WindowInfo.State.Closed, top.state);
            Assert.Same(below, _windows.Peek(FastWindowLayer.Popup));
        }
    }
}
