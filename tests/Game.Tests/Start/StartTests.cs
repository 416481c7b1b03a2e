using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

namespace StartTests
{
    /// <summary>The start as the player runs it: Setup against the server stand-in, driven by the frame loop.</summary>
    [Collection("FrameLoop")]
    public class StartTests : IDisposable
    {
        readonly SparxServer.Server _server = new SparxServer.Server(0);
        readonly List<string> _screens = new List<string>();

        public StartTests()
        {
            FrameLoop.Reset();
            // A fresh start: no race data from an earlier login.
            RaceDB.Reset();
            Application.persistentDataPath = Directory.CreateTempSubdirectory("StartTests-").FullName;
            Environment.SetEnvironmentVariable(Setup.ApiUrlSetting, _server.Url);
            new GameObject("Setup").AddComponent<Setup>();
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
            Stopwatch clock = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(10), "timed out");
                FrameLoop.Step(0.02f);
                Thread.Sleep(1);
            }
        }

        [Fact]
        public void LogsInThenPlaysTheIntro()
        {
            RunUntil(() => Setup.Instance.introDone);

            Assert.True(Setup.Instance._isReady);
            Assert.True(Setup.Instance.IsInFE);
            Assert.True(EB.Sparx.Hub.Instance.LoginManager.LocalUserId.Value > 0);
            Assert.Equal(new[] { "Loading_Screen opening", "Splash_Screen opening", "Splash_Screen closed", "MainMenu_Screen opening" }, _screens);
        }
    }
}
