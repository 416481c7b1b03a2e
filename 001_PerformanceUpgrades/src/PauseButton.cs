using UnityEngine;

/// <summary>
/// The HUD's pause button. A hit pauses the race (every pausable, and time) and opens the pause
/// menu, PauseUI, over the HUD on the screen layer; a hit while paused (the menu's resume presses
/// it) closes the menu, unmutes the sound the menu muted and carries on.
/// </summary>
public class PauseButton : MonoBehaviour
{
    public bool isPaused { get; private set; }

    private void Awake()
    {
        BoxCollider box = EB.Util.FindComponent<BoxCollider>(gameObject);
        if (box != null)
        {
            UIEventListener.Get(box.gameObject).onClick += go => ButtonHit();
        }
    }

    public void ButtonHit()
    {
        if (!isPaused)
        {
            isPaused = true;
            PauseManager.PauseAll();
            Time.timeScale = 0f;
            WindowManager.Instance.Open(FastWindowLayer.Screen, "PauseUI");
        }
        else
        {
            isPaused = false;
            WindowManager.Instance.Close(FastWindowLayer.Screen, "PauseUI");
            AudioControl.Mute(false);
            Time.timeScale = 1f;
            PauseManager.ResumeAll();
        }
    }
}
