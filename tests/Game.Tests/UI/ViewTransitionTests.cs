/*
 * Copies the shipped popup view into a fresh temp folder set as Resources.rootPath and opens that
 * popup through WindowManager. After two frame steps it checks that the window's UITransition
 * lists In then Out and that WINDOW_READY fired. The constructor sets the root and Dispose clears
 * it and deletes the folder, so each test sees only its own files.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace UITests
{
    /// <summary>A window whose code plays its own In transition, built from a view that names it.</summary>
    [Collection("FrameLoop")]
    public class ViewTransitionTests : IDisposable
    {
        /// <summary>
        /// A GUID suffix gives each test instance its own folder.
        /// </summary>
        readonly string _root = Path.Combine(Path.GetTempPath(), "viewtransition-" + Guid.NewGuid().ToString("N"));

        public ViewTransitionTests()
        {
            FrameLoop.Reset();
            Directory.CreateDirectory(_root);
            Resources.rootPath = _root;
        }

        public void Dispose()
        {
            Resources.rootPath = null;
            FrameLoop.Reset();
            Directory.Delete(_root, true);
        }

        [Fact]
        public void PurchaseConfirmationGetsReadyWhenItsViewNamesTheInTransition()
        {
            // The shipped view, whose UITransition names the In and Out transitions.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Resources", "VisualUpgradesPurchaseConfirmation_Popup.txt"),
                Path.Combine(_root, "VisualUpgradesPurchaseConfirmation_Popup.txt"));
            WindowManager windows = new GameObject("Setup").AddComponent<WindowManager>();
            bool ready = false;
            WindowManager.WindowInfo info = windows.Open(FastWindowLayer.Popup, "VisualUpgradesPurchaseConfirmation_Popup");
            // Registered once, so ready records whether WINDOW_READY fired during the two steps
            // below.
            info.AddListenerOnce(WindowManager.WindowInfo.Event.WINDOW_READY, i => ready = true);

            FrameLoop.Step(0.02f);
            FrameLoop.Step(0.02f);

            UITransition transition = info.window.GetComponent<UITransition>();
            Assert.Equal(new[] { "In", "Out" }, Array.ConvertAll(transition.Transitions, t => t.Name));
            Assert.True(ready);
        }
    }
}
