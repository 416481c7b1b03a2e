/*
 * Shows the spinner and loading label, and decides whether a random localized tip appears. Tips
 * are suppressed when the window's init data is the boolean false. Otherwise they appear only once
 * a first loading screen has been displayed and a non-empty tip exists.
 */
using UnityEngine;

public class FrontEndLoading_Context : LoadingScreen_Context
{
    private UISprite _bg;
    private UILabel _loadingLabel;
    private UILabel _tipLabel;
    private GameObject _loadingTips;
    private GameObject _loadingSpin;

    public override void SetupContext()
    {
        _loadingLabel = EB.Util.GetObjectExactMatch(gameObject, "Label_Loading").GetComponent<UILabel>();
        _loadingSpin = EB.Util.GetObjectExactMatch(gameObject, "LoadingSpin");
        _loadingTips = EB.Util.GetObjectExactMatch(gameObject, "LoadingTips");
        _tipLabel = EB.Util.GetObjectExactMatch(_loadingTips, "Label_Tip").GetComponent<UILabel>();

        base.SetupContext();
    }
    
    public override void Show()
    {
        NGUITools.SetActive(_loadingLabel.gameObject, true);
        NGUITools.SetActive(_loadingSpin, true);

        bool shouldShowTips = true;

        string tipText = LoadingTipDB.GetRandomLocalizedTip();
        // Init data that is explicitly false turns tips off, whatever the tip or first-screen
        // state.
        if ((WindowInfo.initData != null) && ((bool)WindowInfo.initData.data == false))
        {
            shouldShowTips = false;
        }
        else
        {
            // Tips stay hidden on the very first loading screen, because
            // FirstLoadingScreenDisplayed is set by the splash and FTE contexts.
            shouldShowTips = ((string.IsNullOrEmpty(tipText) == false) && Setup.Instance.FirstLoadingScreenDisplayed);
        }
        
        _loadingTips.SetActive(shouldShowTips);

        if (shouldShowTips)
            _tipLabel.text = tipText;

        base.Show();
    }
}
