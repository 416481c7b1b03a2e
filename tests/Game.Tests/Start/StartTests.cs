/*
 * Boots the game's Setup component against a new test server for each test and drives it with the
 * frame loop until screens open. The constructor resets the frame loop and RaceDB, points
 * persistent data at a new temp folder, passes the server URL through an environment variable, and
 * logs each screen open and close in order. Dispose resets the loop, stops the server and clears
 * the variable before the next test. One test follows login to the garage and its built car; the
 * other opens the debug menu with a four-finger touch and adds hard currency.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using EB.Sparx;
using UnityEngine;
using Xunit;

namespace StartTests
{
    /// <summary>The start as the player runs it: Setup against the server stand-in, driven by the frame loop.</summary>
    [Collection("FrameLoop")]
    public class StartTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the server pick a free port; its Url is what Setup is given below.
        /// </summary>
        readonly SparxServer.Server _server = new SparxServer.Server(0);
        readonly List<string> _screens = new List<string>();

        public StartTests()
        {
            FrameLoop.Reset();
            // A fresh start: no race data from an earlier login.
            RaceDB.Reset();
            // A new data folder per test is a new device, so each run logs in as a new player.
            Application.persistentDataPath = Directory.CreateTempSubdirectory("StartTests-").FullName;
            Environment.SetEnvironmentVariable(Setup.ApiUrlSetting, _server.Url);
            new GameObject("Setup").AddComponent<Setup>();
            // Each opening window also gets a one-shot CLOSED listener, so the log interleaves
            // opens and closes in the order they happen.
            WindowManager.Instance.WindowOpenNotification += info =>
            {
                _screens.Add(info.name + " opening");
                info.AddListenerOnce(WindowManager.WindowInfo.Event.CLOSED, i => _screens.Add(i.name + " closed"));
            };
        }

        public void Dispose()
        {
            FrameLoop.Reset();
            _server.Dispose();
            Environment.SetEnvironmentVariable(Setup.ApiUrlSetting, null);
        }

        static void RunUntil(Func<bool> done)
        {
            // Ten seconds of wall-clock time, not a frame count, bound the wait; each pass steps
            // one 20 ms frame and sleeps 1 ms so other threads get time to run.
            Stopwatch clock = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(10), "timed out");
                FrameLoop.Step(0.02f);
                Thread.Sleep(1);
            }
        }

        static bool IsOpen(string screen)
        {
            WindowManager.WindowInfo info = WindowManager.Instance.GetWindow(FastWindowLayer.Screen, screen);
            // A window that is still opening or closing counts as not open, so waits end only once
            // it is fully open.
            return info != null && info.window.state == Window.State.Open;
        }

        [Fact]
        public void LogsInPlaysTheIntroAndTheGarageButtonOpensTheGarageOfTheFirstCar()
        {
            RunUntil(() => IsOpen("MainMenu_Screen"));

            Assert.True(Setup.Instance._isReady);
            Assert.True(Setup.Instance.introDone);
            Assert.True(Setup.Instance.IsInFE);
            // Only the first four entries are checked: the main menu opens before the splash
            // closes.
            Assert.Equal(new[] { "Loading_Screen opening", "Splash_Screen opening", "MainMenu_Screen opening", "Splash_Screen closed" }, _screens.GetRange(0, 4));
            // A new player drives the car the server gave them.
            string carId = OwnedCarsManager.Instance.OwnedCars[0].carId;
            Assert.Equal(carId, Profile.Instance.ActiveCarId);

            GameObject button = EB.Util.GetObjectExactMatch(WindowManager.Instance.GetWindow(FastWindowLayer.Screen, "MainMenu_Screen").screenObject, "ButtonGarage");
            UICamera.Click(button.GetComponentInChildren<BoxCollider>().gameObject);
            RunUntil(() => IsOpen("Garage_Screen"));

            // The garage opens only with the active car's upgrade state.
            PerformanceUpgrades.CarUpgradeState state = null;
            // The callback must already have run when the assert follows, because the garage opens
            // only once this upgrade state is loaded.
            PerformanceUpgrades.PerformanceUpgradeManager.Instance.GetUpgradesForSingleCar(carId, (err, s) => state = s);
            Assert.NotNull(state);
            Assert.Equal("Garage_Screen", WindowManager.Instance.Peek(FastWindowLayer.Screen).name);
            Assert.True(WindowManager.Instance.IsInStack(FastWindowLayer.Overlay, "TopBar_Overlay"));

            // The garage car is built, and the loading screen goes once the camera is in the garage.
            RunUntil(() => _screens.Contains("Loading_Screen closed"));
            GameObject car = RaceManager.Instance.PlayerCarGameObject;
            Assert.Equal("car_0", car.name);
            // Its torque curve, topped up by the car's tuning, peaks at the torque of its car data.
            Assert.Equal(CarDB.GetCarMetaData(Profile.Instance.Recipe.hash).maxTorque, car.GetComponent<CarEngine>().CarTorque.MaxTorqueInFtLb, 1);
        }

        [Fact]
        public void FourFingersOpenTheDebugMenuWhenEnabledAndItsButtonAddsHardCurrencyOnTheServer()
        {
            RunUntil(() => IsOpen("MainMenu_Screen"));
            long hc = Hub.Instance.ResourcesManager.GetAmount("hc");
            // Four touches with the menu disabled must not show it; after enabling the setting,
            // one more step with the touches still down opens it.
            Input.touches = new Touch[4];
            FrameLoop.Step(0.02f);
            Assert.False(DebugMenu.Show);

            DebugSettings.EnableDebugMenu = true;
            try
            {
                FrameLoop.Step(0.02f);
                Input.touches = null;
                Assert.True(DebugMenu.Show);
                // Buttons are pressed by label; the step between presses lets the Resources page
                // draw before its Add Hard Currency button is pressed.
                FrameLoop.PressGuiButton("Resources");
                FrameLoop.Step(0.02f);
                FrameLoop.PressGuiButton("Add Hard Currency");
                RunUntil(() => Hub.Instance.ResourcesManager.GetAmount("hc") > hc);
            }
            finally
            {
                // These statics outlive the test, so they are reset here to keep the menu and the
                // touches out of later tests.
                DebugSettings.EnableDebugMenu = false;
                DebugMenu.Show = false;
                Input.touches = null;
            }
        }
    }
}
