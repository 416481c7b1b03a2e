using System;
using System.IO;
using EB.Sparx;
using SystemsTests;
using UnityEngine;
using Xunit;

namespace StartTests
{
    /// <summary>Coming back to a saved game: what a run leaves in its data folder.</summary>
    [Collection("FrameLoop")]
    public class ComingBackTests
    {
        [Fact]
        public void TheDeviceIdIsSavedWhenThePlayerQuits()
        {
            string device = Directory.CreateTempSubdirectory("ComingBack-").FullName;
            Application.persistentDataPath = device;
            string id = Device.UniqueIdentifier;
            Application.Exit();

            // Another data folder is another device; back in the first, the id is read from what the quit saved.
            Application.persistentDataPath = Directory.CreateTempSubdirectory("ComingBack-").FullName;
            Assert.NotEqual(id, Device.UniqueIdentifier);
            Application.persistentDataPath = device;
            Assert.Equal(id, Device.UniqueIdentifier);
        }

        [Fact]
        public void ASecondStartOnTheSameDataIsTheSamePlayerWithWhatItBought()
        {
            string data = Directory.CreateTempSubdirectory("ComingBack-").FullName;
            long player;
            using (SparxServer.Server server = new SparxServer.Server(0, data))
            {
                Hub hub = Start(server, data);
                player = hub.LoginManager.LocalUserId.Value;
                string error = "none yet";
                hub.GameStoreManager.BuyItem(new GameStoreBuyOrder(hub.GameStoreManager.GetItem("gacha_token_basic").Pricings[0]), (err, items) => error = err);
                Session.RunUntil(() => error != "none yet");
                Assert.Null(error);
            }
            try
            {
                using (SparxServer.Server server = new SparxServer.Server(0, data))
                {
                    Hub hub = Start(server, data);
                    Assert.Equal(player, hub.LoginManager.LocalUserId.Value);
                    // A new player has 50 hc and no key.
                    Assert.Equal(30, hub.ResourcesManager.GetAmount("hc"));
                    Assert.Equal(1, hub.GachaManager.GetTokenCount("gacha_token_basic"));
                }
            }
            finally
            {
                FrameLoop.Reset();
                Environment.SetEnvironmentVariable(Setup.ApiUrlSetting, null);
            }
        }

        // The game from its boot to the main menu, against the server, on the data folder.
        static Hub Start(SparxServer.Server server, string data)
        {
            FrameLoop.Reset();
            RaceDB.Reset();
            Application.persistentDataPath = data;
            Environment.SetEnvironmentVariable(Setup.ApiUrlSetting, server.Url);
            new GameObject("Setup").AddComponent<Setup>();
            Session.RunUntil(() => Session.IsOpen(WindowManager.Instance.GetWindow(FastWindowLayer.Screen, "MainMenu_Screen")));
            return Hub.Instance;
        }
    }
}
