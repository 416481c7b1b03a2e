using UnityEngine;
using Xunit;

namespace RaceTests
{
    /// <summary>The race's pause: the HUD's pause button and the back button open the pause menu; each way out runs the time again.</summary>
    [Collection("FrameLoop")]
    public class PauseTests
    {
        // Yes on the pause menu's confirmation.
        static void Confirm()
        {
            WindowManager.WindowInfo popup = null;
            RaceSession.RunUntil(() => (popup = WindowManager.Instance.GetWindow(FastWindowLayer.OverPopup, "Generic_Popup")) != null && popup.window.state == Window.State.Open);
            UICamera.Click(EB.Util.FindComponentUnder<BoxCollider>(popup.window.gameObject, "Button0").gameObject);
        }

        [Fact]
        public void ThePauseButtonAndBackPauseTheRaceAndResumeRestartAndQuitEachRunTheTimeAgain()
        {
            using (RaceSession session = new RaceSession())
            {
                // From the garage, as the player comes to a race (the quit goes back to its car and camera).
                RaceSession.Click("MainMenu_Screen", "ButtonGarage");
                RaceSession.RunUntil(() => RaceSession.IsOpen("Garage_Screen") && !WindowManager.Instance.IsLoadingScreenOpen());
                session.Load("story_1_1");
                RaceSession.RunUntil(() => !WindowManager.Instance.IsLoadingScreenOpen());

                RaceSession.Click("HudUI", "Pause_Button");
                RaceSession.RunUntil(() => RaceSession.IsOpen("PauseUI"));
                Assert.Equal(0f, Time.timeScale);
                RaceSession.Click("PauseUI", "ButtonResume");
                RaceSession.RunUntil(() => WindowManager.Instance.GetWindow(FastWindowLayer.Screen, "PauseUI") == null);
                Assert.Equal(1f, Time.timeScale);

                // Restarted from a pause by the back button, the race comes up again on its new level (its loading
                // screen gone) and reaches GO. Back is taken once nothing blocks it, as on the device.
                RaceSession.RunUntil(() => WindowManager.Instance.CanPressBackButton());
                WindowManager.Instance.HandleBackButton();
                RaceSession.RunUntil(() => RaceSession.IsOpen("PauseUI"));
                TrackGenerator firstLevel = TrackGenerator.Instance;
                RaceSession.Click("PauseUI", "ButtonRestart");
                Confirm();
                RaceSession.RunUntil(() => TrackGenerator.Instance != firstLevel && RaceSession.IsOpen("HudUI") && !WindowManager.Instance.IsLoadingScreenOpen());
                Assert.True(TrackGenerator.Instance.Spline != null, "the new level took the spline of the level it replaced");
                RaceSession.Click("HudUI", "Start_Button");
                RaceSession.Run(0.5f);
                RaceSession.Click("HudUI", "Paddle");
                RaceSession.RunUntil(() => RaceManager.Instance.RaceState == RaceManager.RACE_STATE.STARTED);

                // Quit: the garage opens and its loading screen goes.
                RaceSession.Click("HudUI", "Pause_Button");
                RaceSession.RunUntil(() => RaceSession.IsOpen("PauseUI"));
                RaceSession.Click("PauseUI", "ButtonQuit");
                Confirm();
                RaceSession.RunUntil(() => RaceSession.IsOpen("Garage_Screen") && !WindowManager.Instance.IsLoadingScreenOpen());
            }
        }
    }
}
