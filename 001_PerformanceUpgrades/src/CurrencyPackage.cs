/*
 * Fills one store card from an IAP item. SetData copies the title, quantity, banner, bonus and
 * description into named children, passes the item to the child PackagePurchaseBar, and points the
 * background UITextureRef at the item image so that IsItemReady can report when it has loaded. The
 * banner height from metadata decides whether the bonus and description show or a small spacer
 * takes their place. When the purchase bar reports expiry, the card hides itself and then calls
 * the action its owner gave it. A click opens a details popup only if the item or the shared bonus
 * list has redeemers.
 */
using System;
using System.Collections.Generic;
using EB;
using EB.Sparx;
using UnityEngine;

public class CurrencyPackage : MonoBehaviour
{
    const int kMinHeightToDisplayBonus = 196;
	
	private EB.IAP.Item mPayoutItem;
    private UITextureRef mUITextureRef;
    private UILabel mTimerLabel;
    
    private int mBannerHeight = 0;
    
    private EB.Action mExpirationAction = null;
    private List<RedeemerItem> mBonusItems;
    
    /// <summary>
    /// True only after SetData has run and the background texture reference reports that it is
    /// ready.
    /// </summary>
    public bool IsItemReady()
    {
        if (mPayoutItem == null || mUITextureRef == null)
            return false;

        return mUITextureRef.IsReady();
    }

	public void SetData(EB.IAP.Item item, List<RedeemerItem> bonusItems, EB.Action expirationAction = null)
	{
		mPayoutItem = item;
        mExpirationAction = expirationAction;
        mBonusItems = bonusItems;

        //extract metadata
        mBannerHeight = Dot.Integer("background_texture_height", item.metadata, 256);
        Color saleBannerColor = Dot.Colour("banner_color", item.metadata, Color.red);
        string saleBannerText = Dot.String("banner_text", item.locStrings, String.Empty);

		UIUtils.SetLabelContents(this.gameObject, "ProductNameLabel", item.localizedTitle);
        UIUtils.SetLabelContents(this.gameObject, "PayoutValueLabel", Localizer.Format("ID_UI_CURRENCY_HARD_QUANTITY", item.value));

        GameObject confettiContainer = Util.GetObjectExactMatch(this.gameObject, "SaleBanner");
        if (confettiContainer != null)
        {
            // An empty banner text hides the whole banner container rather than showing a blank
            // coloured ribbon.
            if (!String.IsNullOrEmpty(saleBannerText))
            {
                UIUtils.SetLabelContents(confettiContainer, "BannerLabel", saleBannerText);
                //set banner colour
                GameObject confetti = Util.GetObjectExactMatch(confettiContainer, "BannerArt");
                UIUtils.ApplyTints(confetti, String.Empty, saleBannerColor);
            }
            else
            {
                NGUITools.SetActive(confettiContainer, false);
            }
        }
        else
        {
            EB.Debug.LogError("Couldn't find a child named BannerContainer!");
        }
        
        PackagePurchaseBar purchaseBar = Util.FindComponentUnder<PackagePurchaseBar>(this.gameObject, "PackagePurchaseBar");
        // The bar calls ExpirationHandler once its countdown reaches zero.
        purchaseBar.SetData(mPayoutItem, SafeAction.Wrap(this, ExpirationHandler));


        //display info container if we meet the required height
        bool displayInfo = (mBannerHeight >= kMinHeightToDisplayBonus);
        
        GameObject smallBannerBuffer = Util.GetObjectExactMatch(this.gameObject, "SmallBannerBuffer");
        if (smallBannerBuffer != null)
        {
            //only display the buffer if the desired one won't fit
            NGUITools.SetActive(smallBannerBuffer, !displayInfo);
        }

        //Bonus
        GameObject bonusObj = Util.GetObjectExactMatch(this.gameObject, "PayoutBonusLabel");
        if (bonusObj != null)
        {
            NGUITools.SetActive(bonusObj, displayInfo);
            // A zero bonus clears the label text instead of showing a zero amount.
            if (item.bonusCurrency > 0)
            {
                UIUtils.SetLabelContents(bonusObj, "PayoutBonusLabel", Localizer.Format("ID_UI_STORE_BONUS_VALUE", item.bonusCurrency));
            }
            else
            {
                UIUtils.SetLabelContents(bonusObj, "PayoutBonusLabel", string.Empty);
            }
        }

        //Desc
        GameObject descObj = Util.GetObjectExactMatch(this.gameObject, "ProductDescLabel");
        if (descObj != null)
        {
            NGUITools.SetActive(descObj, displayInfo);
            UIUtils.SetLabelContents(descObj, "ProductDescLabel", item.localizedDesc);
        }

		//more info
        GameObject moreInfoContainer = Util.GetObjectExactMatch(this.gameObject, "MoreInfoContainer");
        if (moreInfoContainer != null)
        {
            NGUITools.SetActive(moreInfoContainer, HasRedeemers());
        }

        GameObject bgObj = Util.GetObjectExactMatch(this.gameObject, "BackgroundTexture");
        mUITextureRef = Util.FindComponent<UITextureRef>(bgObj);
        mUITextureRef.baseTexturePath = item.image;
        mUITextureRef.height = mBannerHeight;

        // The listener is attached only if redeemers exist at setup time. Assigning onClick with =
        // replaces any earlier handler on that collider.
        if (HasRedeemers())
        {
            GameObject button = Util.GetObjectExactMatch(this.gameObject, "InputHandler");
            GameObject buttonCollider = Util.FindComponent<BoxCollider>(button).gameObject;
            UIEventListener.Get(buttonCollider).onClick = (GameObject go) =>
            {
                HandleClick();
            };
        }
	}

    /// <summary>
    /// Requires a non-null redeemers list on the item. When one exists, the result is true if it
    /// has entries or the shared bonus list is non-empty, so bonus items alone count only when the
    /// item's list exists.
    /// </summary>
    private bool HasRedeemers()
    {
        if (mPayoutItem != null && mPayoutItem.redeemers != null)
        {
            return (mPayoutItem.redeemers.Count > 0 || (mBonusItems != null && mBonusItems.Count > 0));
        }
        return false;
    }

    private void HandleClick()
    {
        WindowManager.WindowInitInfo init = new WindowManager.WindowInitInfo();
        PackageDetails_Popup.ItemData popupData = new PackageDetails_Popup.ItemData(mPayoutItem, mBonusItems);
        init.data = popupData;
        WindowManager.Instance.Open(FastWindowLayer.OverPopup, "PackageDetails_Popup", init);
    }

    /// <summary>
    /// Hides the card first, then lets the owner react; the store screen, for example, repositions
    /// its table.
    /// </summary>
    private void ExpirationHandler()
    {
        //hide package when its expirationHandler is called
        NGUITools.SetActive(this.gameObject, false);

        if (mExpirationAction != null)
        {
            mExpirationAction();
        }
    }
}
