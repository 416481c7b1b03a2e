using UnityEngine;

/// <summary>
/// The sign-in choices, opened as "LoginOptions" from the splash screen and the options popup.
/// The options popup covers the switch with the full-screen blocker: this popup takes it down as it
/// opens and puts it back as it closes, for the opener's close callback to fade out.
/// </summary>
public class LoginOptionsPopup : Window
{
    private const float kBlockerFadeSeconds = 0.15f;

    public class InitInfo
    {
        public bool HideFullScreenBlockerOnOpen;
        public bool ShowFullScreenBlockerOnClose;
    }

    /// <summary>Set when the player signed out of an account here; the splash screen clears it.</summary>
    public static bool didWeLogOut;

    private InitInfo _initInfo;

    protected override void SetupWindow()
    {
        _initInfo = windowInfo.initData != null ? windowInfo.initData.data as InitInfo : null;

        SharedComponentButtonInputHandler close = EB.Util.FindComponentUnder<SharedComponentButtonInputHandler>(gameObject, "ButtonClose");
        if (close != null)
        {
            close.onClick += go => OnBackClicked();
        }

        if (_initInfo != null && _initInfo.HideFullScreenBlockerOnOpen)
        {
            FullScreenBlocker.Hide(kBlockerFadeSeconds, null);
        }

        base.SetupWindow();
    }

    protected override void TeardownWindow()
    {
        if (_initInfo != null && _initInfo.ShowFullScreenBlockerOnClose)
        {
            FullScreenBlocker.Show(kBlockerFadeSeconds);
        }

        base.TeardownWindow();
    }
}
