/*
 * Reaches the car thumbnail screen as the player does: in the garage, a four-finger touch opens
 * the debug menu and its GUI buttons open the screen. The test saves the first owned car's
 * thumbnail, closes the screen and checks the garage still opens performance upgrades.
 */
using System.IO;
using SystemsTests;
using UnityEngine;
using Xunit;

namespace FeatureTests
{
    /// <summary>The debug menu's car thumbnail screen, opened from the garage as the player opens it.</summary>
    [Collection("FrameLoop")]
    public class CarThumbnailTests : FeatureTest
    {
        /// <summary>
        /// One frame with four touches and one with none, so the gesture starts and ends.
        /// </summary>
        static void FourFingers()
        {
            Input.touches = new Touch[4];
            FrameLoop.Step(0.02f);
            Input.touches = null;
            FrameLoop.Step(0.02f);
        }

        [Fact]
        public void TheOwnedCarButtonSavesTheOwnedCarsThumbnailAndTheScreenClosesToAWorkingGarage()
        {
            SocialTopBar.ToGarage();
            DebugSettings.EnableDebugMenu = true;
            try
            {
                FourFingers();
                FrameLoop.PressGuiButton("CarThumbnailGeneration");
                FrameLoop.Step(0.02f);
                FrameLoop.PressGuiButton("Open \"CarThumbnail_Screen\"");
                Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Screen, "CarThumbnail_Screen")));
                // The gesture is repeated once the screen is open.
                FourFingers();
            }
            finally
            {
                // Reset even on failure, so the menu is not left on for later tests in the same
                // collection.
                DebugSettings.EnableDebugMenu = false;
                DebugMenu.Show = false;
            }

            GameObject screen = Window(FastWindowLayer.Screen, "CarThumbnail_Screen").screenObject;
            // The expected file is named after the first owned car, under CarThumbnails in
            // persistentDataPath.
            string thumbnail = Path.Combine(Application.persistentDataPath, "CarThumbnails", OwnedCarsManager.Instance.OwnedCarIds[0] + ".png");
            Click(screen, "GenerateOwnedThumbButton");
            Session.RunUntil(() => EB.Util.FindComponentUnder<UILabel>(screen, "ProgressLabel").text == "Done");
            Assert.True(File.Exists(thumbnail));

            Click(screen, "CloseScreenButton");
            // Waits until the thumbnail screen is gone and the garage is open again.
            Session.RunUntil(() => Window(FastWindowLayer.Screen, "CarThumbnail_Screen") == null && Session.IsOpen(Window(FastWindowLayer.Screen, "Garage_Screen")));
            Click(Window(FastWindowLayer.Screen, "Garage_Screen").screenObject, "ButtonPerformance");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Screen, "PerformanceUpgrades_Screen")));
        }
    }
}
