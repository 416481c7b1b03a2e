using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using EB.Sparx;
using UnityEngine;
using Xunit;

namespace SystemsTests
{
    /// <summary>A logged-in Hub with the given subsystems, against the server stand-in on a free loopback port, driven by the frame loop.</summary>
    public sealed class Session : IDisposable
    {
        public readonly SparxServer.Server Server = new SparxServer.Server(0);
        public readonly Hub Hub;

        public Session(params Type[] subSystems) : this(0f, subSystems)
        {
        }

        /// <summary>While idle the Hub asks for the server's pushes every pollSeconds.</summary>
        public Session(float pollSeconds, params Type[] subSystems)
        {
            FrameLoop.Reset();
            Config config = new Config { ApiUrl = Server.Url, AsyncPollSeconds = pollSeconds };
            config.SubSystems.AddRange(subSystems);
            Hub = new GameObject("Setup").AddComponent<Hub>();
            Hub.Initialize(config);
            Hub.Connect();
            RunUntil(() => Hub.State == HubState.Connected);
        }

        Session()
        {
            FrameLoop.Reset();
            RaceDB.Reset();
            Application.persistentDataPath = Directory.CreateTempSubdirectory("Session-").FullName;
            Environment.SetEnvironmentVariable(Setup.ApiUrlSetting, Server.Url);
            new GameObject("Setup").AddComponent<Setup>();
            RunUntil(() => IsOpen(WindowManager.Instance.GetWindow(FastWindowLayer.Screen, "MainMenu_Screen")));
            Hub = Hub.Instance;
        }

        /// <summary>The whole game as the player starts it (the boot object Setup), up to the main menu.</summary>
        public static Session StartGame()
        {
            return new Session();
        }

        public void Dispose()
        {
            FrameLoop.Reset();
            Server.Dispose();
            Environment.SetEnvironmentVariable(Setup.ApiUrlSetting, null);
        }

        /// <summary>Whether the window is open and through its setup.</summary>
        public static bool IsOpen(WindowManager.WindowInfo info)
        {
            return info != null && info.window != null && info.window.state == Window.State.Open;
        }

        public static void RunUntil(Func<bool> done)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(10), "timed out");
                FrameLoop.Step(0.02f);
                Thread.Sleep(1);
            }
        }
    }
}
