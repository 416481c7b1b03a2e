using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

namespace RaceTests
{
    /// <summary>
    /// The program as the player starts it (Setup against the server stand-in, run by the frame loop) for the race
    /// tests: it goes to the main menu, loads a race as the race select does, and starts it as the HUD's countdown
    /// and launch do.
    /// </summary>
    public sealed class RaceSession : IDisposable
    {
        readonly SparxServer.Server _server = new SparxServer.Server(0);

        public RaceSession()
        {
            FrameLoop.Reset();
            RaceDB.Reset();
            Application.persistentDataPath = Directory.CreateTempSubdirectory("RaceTests-").FullName;
            Environment.SetEnvironmentVariable(Setup.ApiUrlSetting, _server.Url);
            new GameObject("Setup").AddComponent<Setup>();
            RunUntil(() => IsOpen("MainMenu_Screen"));
        }

        public void Dispose()
        {
            FrameLoop.Reset();
            _server.Dispose();
            Environment.SetEnvironmentVariable(Setup.ApiUrlSetting, null);
        }

        public static void RunUntil(Func<bool> done)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(20), "timed out");
                FrameLoop.Step(0.02f);
                Thread.Sleep(1);
            }
        }

        public static bool IsOpen(string screen)
        {
            WindowManager.WindowInfo info = WindowManager.Instance.GetWindow(FastWindowLayer.Screen, screen);
            return info != null && info.window.state == Window.State.Open;
        }

        // A story race is open once the one before it is won: the win is reported and the open races fetched again.
        public void Win(string raceId)
        {
            bool reported = false;
            Profile.Instance.AddRaceWon(raceId, RaceDB.GetRaceData(raceId), new List<float[]>(), 1f, null, rewards => reported = true);
            RunUntil(() => reported);
            RaceDBManager.Instance.FetchNextAvailableRacesAndUpdateRaceDB();
        }

        // As the race select does: the race id on the profile, then RaceManager.LoadRace; done when the HUD is up.
        public void Load(string raceId)
        {
            RunUntil(() => RaceDB.GetRaceData(raceId) != null);
            Profile.Instance.CurrentRaceId = raceId;
            RaceManager.Instance.LoadRace();
            RunUntil(() => IsOpen("HudUI"));
        }

        // As the player does: the garage, its race button, then the race select screen's race button on the
        // banner it shows first (the story's next race); done when the HUD is up.
        public static void RaceFromRaceSelect()
        {
            Click("MainMenu_Screen", "ButtonGarage");
            RunUntil(() => IsOpen("Garage_Screen"));
            Click("Garage_Screen", "ButtonRace");
            RunUntil(() => IsOpen("RaceSelect_Screen"));
            Click("RaceSelect_Screen", "ButtonRace");
            RunUntil(() => IsOpen("HudUI"));
        }

        public static void Click(string screen, string button)
        {
            GameObject window = WindowManager.Instance.GetWindow(FastWindowLayer.Screen, screen).window.gameObject;
            UICamera.Click(EB.Util.FindComponentUnder<BoxCollider>(window, button).gameObject);
        }

        // As the HUD does at the end of its countdown: engines on, "OnStartRace", both cars launched.
        public void Start()
        {
            RaceManager race = RaceManager.Instance;
            race.LocalPlayerCarEngine.ToggleEngineOn(true);
            race.OpponentCarEngine.ToggleEngineOn(true);
            EB.Sequence.Component.Activate(null, "OnStartRace", typeof(SequenceEvent_GameEvent));
            race.LocalLaunchController.Launch(0f);
            race.OpponentLaunchController.Launch(0f);
        }

        // The HUD's pause button opens the pause menu; its button, then yes on the confirmation.
        public static void PauseAndChoose(string button)
        {
            WindowManager.WindowInfo pause = WindowManager.Instance.Open(FastWindowLayer.Screen, "PauseUI");
            RunUntil(() => IsOpen("PauseUI"));
            UICamera.Click(EB.Util.FindComponentUnder<BoxCollider>(pause.window.gameObject, button).gameObject);
            WindowManager.WindowInfo popup = null;
            RunUntil(() => (popup = WindowManager.Instance.GetWindow(FastWindowLayer.OverPopup, "Generic_Popup")) != null && popup.window.state == Window.State.Open);
            UICamera.Click(EB.Util.FindComponentUnder<BoxCollider>(popup.window.gameObject, "Button0").gameObject);
        }

        public static void Run(float seconds)
        {
            FrameLoop.Run(Mathf.RoundToInt(seconds / 0.02f), 0.02f);
        }
    }
}
