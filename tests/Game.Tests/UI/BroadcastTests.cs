/*
 * Opens the collections tab bar overlay on a WindowManager built beside a Session. It then
 * broadcasts tab-switch messages and checks which screen sits in the Screen stack after each frame
 * step.
 */
using SystemsTests;
using UnityEngine;
using Xunit;

namespace UITests
{
    [Collection("FrameLoop")]
    public class BroadcastTests
    {
        [Fact]
        public void TheTradeUpBroadcastSwitchesTheCollectionsTabs()
        {
            using (new Session())
            {
                GameObject setup = new GameObject("Setup");
                setup.AddComponent<Tuning>();
                WindowManager windows = setup.AddComponent<WindowManager>();
                // The collections tab bar opens on the sticker book.
                windows.Open(FastWindowLayer.Overlay, "CollectionsTopBarOverlay");
                // The stack is checked only after a frame step, which gives the overlay's opening
                // a frame to push its first screen.
                FrameLoop.Step(0.02f);
                Assert.True(windows.IsInStack(FastWindowLayer.Screen, "StickerScreen"));

                // Each broadcast swaps one screen for the other, and a frame step must follow
                // before the stack shows the swap.
                windows.BroadcastToWindows("set_tradeup");
                FrameLoop.Step(0.02f);

                Assert.False(windows.IsInStack(FastWindowLayer.Screen, "StickerScreen"));
                Assert.True(windows.IsInStack(FastWindowLayer.Screen, "CollectionsScreen"));

                windows.BroadcastToWindows("set_collections");
                FrameLoop.Step(0.02f);

                Assert.False(windows.IsInStack(FastWindowLayer.Screen, "CollectionsScreen"));
                Assert.True(windows.IsInStack(FastWindowLayer.Screen, "StickerScreen"));
            }
        }
    }
}
