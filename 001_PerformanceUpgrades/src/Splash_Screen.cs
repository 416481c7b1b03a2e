/*
 * Turns the game camera off during setup and back on when ready, then fades in a black blocker
 * over 0.3 seconds; once it is shown, closes this window and fires the splash-clicked sequence
 * event.
 */
using EB;
using UnityEngine;

public class Splash_Screen : Window
{
    public Splash_Screen()
    {
    }

    protected override void SetupWindow()
    {
        base.SetupWindow();
		FastUtils.ActivateGameCamera(false);
    }

    protected override void WindowReady()
    {
        base.WindowReady();
        FastUtils.ActivateGameCamera(true);
		FullScreenBlocker.SetColor(Color.black);
		FullScreenBlocker.Show(0.3f, SafeAction.Wrap(this, OpenMainMenu));
    }
	
	private void OpenMainMenu()
	{
        WindowManager.Instance.Close(FastWindowLayer.Screen, "Splash_Screen");

        EB.Sequence.Component.Activate(gameObject, "OnSplashScreenClicked", typeof(SequenceEvent_GameEvent));
	}

    protected override void TeardownWindow()
    {
        base.TeardownWindow();
		// Hides the black blocker shown in WindowReady, over 0.1 seconds.
		FullScreenBlocker.Hide(0.1f);
    }
}
