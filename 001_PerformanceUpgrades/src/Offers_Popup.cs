using EB.Sparx;
using UnityEngine;

/// <summary>
/// The offer the garage shows on entry (the first one marked for display): its title and
/// description, and a close button. The currency store closes it on its way into a purchase.
/// </summary>
public class Offers_Popup : Window
{
    public static void Show(Offer offer)
    {
        WindowManager.Instance.Open(FastWindowLayer.Popup, "Offers_Popup", new WindowManager.WindowInitInfo { data = offer });
    }

    protected override void SetupWindow()
    {
        Offer offer = windowInfo.initData.data as Offer;
        EB.UIUtils.SetLabelContents(gameObject, "Label_Title", offer.OfferTitle, true);
        EB.UIUtils.SetLabelContents(gameObject, "Label_Description", offer.OfferDesc, true);
        UIEventListener.Get(EB.Util.GetObjectExactMatch(gameObject, "CloseButton")).onClick += EB.SafeAction.Wrap<GameObject>(this, delegate(GameObject go)
        {
            CloseWindow();
        });
        base.SetupWindow();
    }
}
