using UnityEngine;

/// <summary>
/// Asks the player to rate the game. Show is called each time the main menu or the garage is set
/// up; the popup opens once a session, on the VisitsBeforeAsking-th of those visits. Any of its
/// buttons ("ButtonRate", "ButtonLater") closes it; the game has no store page to send the player to.
/// </summary>
public class RateMyAppPopup : Window
{
    const string WindowName = "RateMyAppPopup";
    const int VisitsBeforeAsking = 10;

    static int _visits;
    static Setup _session;

    public static void Show()
    {
        // Counted from the game's start (its boot object), not across starts in one process.
        if (_session != Setup.Instance)
        {
            _session = Setup.Instance;
            _visits = 0;
        }
        _visits++;
        if (_visits == VisitsBeforeAsking && WindowManager.Instance != null)
        {
            WindowManager.Instance.Open(FastWindowLayer.Popup, WindowName);
        }
    }

    protected override void SetupWindow()
    {
        foreach (string buttonName in new string[] { "ButtonRate", "ButtonLater" })
        {
            Transform button = transform.Find(buttonName);
            BoxCollider box = button != null ? button.GetComponentInChildren<BoxCollider>() : null;
            if (box != null)
            {
                UIEventListener.Get(box.gameObject).onClick += delegate(GameObject go) { CloseWindow(); };
            }
        }
        base.SetupWindow();
    }
}
