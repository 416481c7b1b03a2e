using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

namespace PerformanceUpgradeTests
{
    /// <summary>The upgrades screen as the player reaches it: Setup against the server stand-in, through the garage.</summary>
    [Collection("FrameLoop")]
    public class PerformanceUpgradesScreenTests : IDisposable
    {
        readonly SparxServer.Server _server = new SparxServer.Server(0);

        public PerformanceUpgradesScreenTests()
        {
            FrameLoop.Reset();
            RaceDB.Reset();
            Application.persistentDataPath = Directory.CreateTempSubdirectory("PerformanceUpgradesScreenTests-").FullName;
            Environment.SetEnvironmentVariable(Setup.ApiUrlSetting, _server.Url);
            new GameObject("Setup").AddComponent<Setup>();
        }

        public void Dispose()
        {
            FrameLoop.Reset();
            _server.Dispose();
            Environment.SetEnvironmentVariable(Setup.ApiUrlSetting, null);
        }

        static void RunUntil(Func<bool> done)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(10), "timed out");
                FrameLoop.Step(0.02f);
                Thread.Sleep(1);
            }
        }

        static bool IsOpen(WindowManager.WindowLayer layer, string name)
        {
            WindowManager.WindowInfo info = WindowManager.Instance.GetWindow(layer, name);
            return info != null && info.window.state == Window.State.Open;
        }

        static void Click(string screen, string button)
        {
            GameObject target = EB.Util.GetObjectExactMatch(WindowManager.Instance.GetWindow(FastWindowLayer.Screen, screen).screenObject, button);
            UICamera.Click(target.GetComponentInChildren<BoxCollider>().gameObject);
        }

        [Fact]
        public void TheGaragePerformanceButtonOpensTheUpgradesScreenAndBackReturnsToTheGarage()
        {
            RunUntil(() => IsOpen(FastWindowLayer.Screen, "MainMenu_Screen"));
            Click("MainMenu_Screen", "ButtonGarage");
            RunUntil(() => IsOpen(FastWindowLayer.Screen, "Garage_Screen") && WindowManager.Instance.GetWindow(WindowManager.LoadingScreenLayer, "Loading_Screen") == null);

            Click("Garage_Screen", "ButtonPerformance");
            RunUntil(() => IsOpen(FastWindowLayer.Screen, "PerformanceUpgrades_Screen"));
            // The screen picks the part it recommends and shows it in the part overlay.
            Assert.True(WindowManager.Instance.IsInStack(FastWindowLayer.Overlay, "PerformanceUpgradePart_Overlay"));

            WindowManager.Instance.HandleBackButton();
            RunUntil(() => WindowManager.Instance.Peek(FastWindowLayer.Screen).name == "Garage_Screen" && IsOpen(FastWindowLayer.Screen, "Garage_Screen"));
            Assert.False(WindowManager.Instance.IsInStack(FastWindowLayer.Overlay, "PerformanceUpgradePart_Overlay"));
        }
    }
}
