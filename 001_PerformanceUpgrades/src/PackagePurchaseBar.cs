/*
 * Purchase strip of a store card. SetData writes the price and optional sales text, shows the
 * clock only for expiring items, picks a background sprite from metadata, and wires the buy button
 * to start the purchase under a busy blocker. Update then drives the countdown label and fires the
 * expiry action once. When Stretch is set, a coroutine re-lays out the anchors after one frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EB;
using Time = UnityEngine.Time;
using EB.Sparx;
using UnityEngine;

public class PackagePurchaseBar : MonoBehaviour
{
    private const float kUpdateDelay = 1f;
    private EB.IAP.Item mItem;
    private UILabel mTimerLabel;
    private UIPanel mParentPanel;
    /// <summary>
    /// Counts down to the next label refresh. Because it starts at zero, the first Update writes
    /// the label immediately.
    /// </summary>
    private float mLastUpdateTime;
    /// <summary>
    /// Read inside SetData, so it must be set before SetData is called.
    /// </summary>
    public bool Stretch;
    
    private GameObject mBackgroundSpriteObject;
    private bool mExpired;
    private EB.Action mOnExpire;

    public void SetData(EB.IAP.Item item, EB.Action onExpire = null)
    {
        mItem = item;
        mOnExpire = onExpire;
        // An item already at zero seconds is marked expired here, so Update never calls onExpire
        // for it.
        mExpired = item.SecondsRemaining <= 0;

        UIUtils.SetLabelContents(this.gameObject, "ProductCostLabel", item.localizedCost);
        UIUtils.SetLabelContents(this.gameObject, "CostTextLabel", "ID_UI_GACHA_COST");
        
        //extra long label
        string extraText = Dot.String("bottom_bar_text", item.locStrings, string.Empty);
        if (!String.IsNullOrEmpty(extraText))
        {
            UIUtils.SetLabelContents(this.gameObject, "SalesDescriptionLabel", extraText);
        }
        else
        {
            GameObject label = Util.GetObjectExactMatch(this.gameObject, "SalesDescriptionLabel");
            NGUITools.SetActive(label, false);
        }

        GameObject regularPriceLabel = Util.GetObjectExactMatch(this.gameObject, "RegularPriceLabel");
        NGUITools.SetActive(regularPriceLabel, false);
        
        GameObject timerLabelObj = Util.GetObjectExactMatch(this.gameObject, "TimerLabel");
        mTimerLabel = Util.FindComponent<UILabel>(timerLabelObj);

        GameObject clockContainer = Util.GetObjectExactMatch(this.gameObject, "ClockContainer");
        // Toggles the clock container's children, not the container itself, depending on whether
        // the item expires.
        NGUITools.SetActiveChildren(clockContainer, item.Expires);

        GameObject button = Util.FindComponentUnder<BoxCollider>(this.gameObject, "BuyButton").gameObject;
        UIEventListener.Get(button).onClick = SafeAction.Wrap(this, 
                                                                (GameObject obj) =>
                                                                {
                                                                    BuyItemCallback();
                                                                });

        mParentPanel = Util.FindComponentUpwards<UIPanel>(this.gameObject);

        mBackgroundSpriteObject = Util.GetObjectExactMatch(this.gameObject, "BackgroundSprite");

        //setup background sprite
        SetBGSprite();

        UIStretch stretch = Util.FindComponent<UIStretch>(this.gameObject);
        if (stretch != null)
        {
            stretch.enabled = Stretch;
        }

        if (Stretch)
        {
            Coroutines.Run(RepositionElements());
        }

    }

    /// <summary>
    /// Rewrites the timer at most once per kUpdateDelay seconds; at 60 fps that is about every 60
    /// frames. When the remaining time reaches zero it sets mExpired first, so onExpire runs only
    /// once.
    /// </summary>
    private void Update()
    {
        if (mItem != null && mItem.Expires && !mExpired)
        {
            if (mItem.SecondsRemaining > 0)
            {
                mLastUpdateTime -= Time.deltaTime;
                if (mLastUpdateTime <= 0.0f)
                {
                    mTimerLabel.text = Localizer.FormatTime(mItem.SecondsRemaining);
                    mLastUpdateTime = kUpdateDelay;
                }
            }
            else
            {
                mExpired = true;
                if (mOnExpire != null)
                {
                    mOnExpire();
                }
            }
        }
    }

    /// <summary>
    /// Adds the ServerTransaction blocker after starting the purchase. The store screen removes it
    /// when a success, failure or cancel event comes back.
    /// </summary>
    private void BuyItemCallback()
    {
        UIAudioManager.Instance.PlayAudio("ff7_ui_button_next", AudioEmitter.PlayMode.UILibrary);
        if (mItem != null)
        {
            Hub.Instance.PaymentsManager.PurchaseOffer(mItem);
            BusyBlockerManager.Instance.AddBlocker(FastBlockerFlag.ServerTransaction);
        }
    }

    /// <summary>
    /// Refreshes the panel and the outline anchors, waits one frame, then enables both side anchors
    /// and repositions the left container.
    /// </summary>
    private IEnumerator RepositionElements()
    {
        mParentPanel.Refresh();

        GameObject saleTextAlign = Util.GetObjectExactMatch(this.gameObject, "LeftSideContainer");
        AlignUIElements align = Util.FindComponent<AlignUIElements>(saleTextAlign);

        UIWidget outline = Util.FindComponentUnder<UIWidget>(this.gameObject, "OutlineSprite");
        if (outline != null)
        {
            outline.UpdateAnchors();
        }

        yield return null;

        UIAnchor anchor = Util.FindComponentUnder<UIAnchor>(this.gameObject, "LeftAnchor");
        NGUITools.SetActive(anchor.gameObject, true);
        
        anchor = Util.FindComponentUnder<UIAnchor>(this.gameObject, "RightAnchor");
        NGUITools.SetActive(anchor.gameObject, true);
        align.Reposition();
    }

    private void SetBGSprite()
    {
        UISprite sprite = Util.FindComponent<UISprite>(mBackgroundSpriteObject);

        //Grab Bottom Bar Colour from metadata and match it to a name.
        string bottomBarColour = Dot.String("bottom_bar_color", mItem.metadata, string.Empty);
        // Example: "gold" gives Card_BG_Stage_3. An empty or unknown colour falls back to stage 1,
        // the same as bronze.
        switch (bottomBarColour)
        {
            case "bronze":
                sprite.spriteName = "Card_BG_Stage_1";
                break;
            case "silver":
                sprite.spriteName = "Card_BG_Stage_2";
                break;
            case "gold":
                sprite.spriteName = "Card_BG_Stage_3";
                break;
            case "platinum":
                sprite.spriteName = "Card_BG_Stage_4";
                break;
            case "diamond":
                sprite.spriteName = "Card_BG_Stage_5";
                break;
            default:
                sprite.spriteName = "Card_BG_Stage_1";
                break;
        }
    }

}
