/*
 * Goes through the real window stack from the main menu to the garage and into the performance
 * upgrades screen, clicking colliders through UICamera, then backs out again. A full game session
 * is started for each test and disposed after it.
 */
using System;
using SystemsTests;
using UnityEngine;
using Xunit;

namespace PerformanceUpgradeTests
{
    /// <summary>The upgrades screen as the player reaches it: Setup against the server stand-in, through the garage.</summary>
    [Collection("FrameLoop")]
    public class PerformanceUpgradesScreenTests : IDisposable
    {
        readonly Session _game = Session.StartGame();

        public void Dispose()
        {
            _game.Dispose();
        }

        static bool IsOpen(WindowManager.WindowLayer layer, string name)
        {
            return Session.IsOpen(WindowManager.Instance.GetWindow(layer, name));
        }

        static void Click(string screen, string button)
        {
            // Clicks the first BoxCollider found under the named button object of that screen
            // window.
            GameObject target = EB.Util.GetObjectExactMatch(WindowManager.Instance.GetWindow(FastWindowLayer.Screen, screen).screenObject, button);
            UICamera.Click(target.GetComponentInChildren<BoxCollider>().gameObject);
        }

        [Fact]
        public void TheGaragePerformanceButtonOpensTheUpgradesScreenAndBackReturnsToTheGarage()
        {
            Click("MainMenu_Screen", "ButtonGarage");
            // The garage counts as ready only once the loading screen window is gone as well.
            Session.RunUntil(() => IsOpen(FastWindowLayer.Screen, "Garage_Screen") && WindowManager.Instance.GetWindow(WindowManager.LoadingScreenLayer, "Loading_Screen") == null);

            Click("Garage_Screen", "ButtonPerformance");
            Session.RunUntil(() => IsOpen(FastWindowLayer.Screen, "PerformanceUpgrades_Screen"));
            // The screen picks the part it recommends and shows it in the part overlay.
            Assert.True(WindowManager.Instance.IsInStack(FastWindowLayer.Overlay, "PerformanceUpgradePart_Overlay"));

            WindowManager.Instance.HandleBackButton();
            // Checks both that the garage is on top of the screen stack and that it is open. The
            // part overlay must also leave the stack together with the upgrades screen.
            Session.RunUntil(() => WindowManager.Instance.Peek(FastWindowLayer.Screen).name == "Garage_Screen" && IsOpen(FastWindowLayer.Screen, "Garage_Screen"));
            Assert.False(WindowManager.Instance.IsInStack(FastWindowLayer.Overlay, "PerformanceUpgradePart_Overlay"));
        }
    }
}
