/*
 * Shows a BasicMessage received as window init data: title, subject and body labels, an optional
 * image, an optional call-to-action button and an optional list of gift items with a claim button.
 * Awake caches the body panel and its aligner before SetupWindow runs. SetupWindow fills the
 * labels, starts the image load, sets up the call to action and the gifts, and uses their results
 * to choose the body panel's clip region. When the image is ready, OnTextureLoaded resizes it to
 * the texture's aspect ratio and repositions the body.
 */
using EB;
using EB.Sparx;
using UnityEngine;

public class BasicMessagePopup : Window
{
    BasicMessage _message;

    UIPanel _scrollViewPanel;
    DynamicScrollView _dynamicScrollView;

    UITextureRef _tex;

    /// <summary>
    /// Three alternative clip regions for the body panel; SetupWindow uses one of them, chosen by
    /// which optional sections are shown.
    /// </summary>
    public Vector4 hasGiftClip;
    public Vector4 hasCtaClip;
    public Vector4 defaultClip;

    AlignUIElements _bodyAlign;
    UIPanel _bodyPanel;

    void Awake()
    {
        var scroll = Util.GetObjectExactMatch(this.gameObject, "BodyAlign");
        _bodyAlign = Util.FindComponent<AlignUIElements>(scroll);

        var body = Util.GetObjectExactMatch(this.gameObject, "Body");
        _bodyPanel = Util.FindComponent<UIPanel>(body);
    }

    protected override void SetupWindow()
    {
        // Missing init data closes the popup before anything reads _message.
        if (windowInfo.initData == null)
        {
            UnityEngine.Debug.LogError("BasicMessagePopup is missing data!");
            CloseWindow();
            return;
        }

        _message = windowInfo.initData.data as BasicMessage;

        UIUtils.SetLabelContents(this.gameObject, "TitleLabel", _message.Title);

        UIUtils.SetLabelContents(this.gameObject, "SubjectLabel", _message.Subject);

        UIUtils.SetLabelContents(this.gameObject, "BodyLabel", _message.Body);

        _tex = Util.FindComponent<UITextureRef>(this.gameObject, "Texture");
        if (_tex != null)
        {
            // An empty image path hides the texture object, and OnTextureLoaded is never hooked in
            // that case.
            if (!string.IsNullOrEmpty(_message.Image))
            {
                _tex.onReadyCallback = OnTextureLoaded;
                _tex.baseTexturePath = _message.Image;
            }
            else
            {
                _tex.gameObject.SetActive(false);
            }
        }

        GameObject closeButton = Util.GetObjectExactMatch(this.gameObject, "CloseButton");
        GameObject c = Util.FindComponent<BoxCollider>(closeButton).gameObject;
        UIEventListener.Get(c).onClick += delegate(GameObject go) {
            CloseWindow();
        };

        // Calls a function to setup the call-to-action. Returns whether or not we have a valid CTA.
        bool hasCta = SetupCallToAction();

        // Calls a function to setup the gifts. Returns whether or not we have valid gifts.
        bool hasGifts = SetupGifts();

        // Sets up the clip for the body panel
        if (_bodyPanel != null)
        {
            // Gifts take priority over the call to action. For example, a message with both gets
            // hasGiftClip, one with only a CTA gets hasCtaClip, and one with neither gets
            // defaultClip. Without a body panel the clip is left untouched.
            Vector4 clipRegion = Vector4.zero;
            if (hasGifts)
            {
                clipRegion = hasGiftClip;
            }
            else if (hasCta)
            {
                clipRegion = hasCtaClip;
            }
            else
            {
                clipRegion = defaultClip;
            }

            _bodyPanel.baseClipRegion = clipRegion;
        }

        base.SetupWindow();
    }

    protected override void OnIntroTransitionComplete()
    {
        // On slow devices the Popup layer is switched off once this popup is fully shown and
        // switched back on when its outro begins.
        if (PerformanceManager.Instance.SlowDevice)
        {
            WindowManager.Instance.SetLayerEnabled(FastWindowLayer.Popup, false, windowInfo.name);
        }

        base.OnIntroTransitionComplete();
    }

    protected override void OnOutroTransitionBegin()
    {
        if (PerformanceManager.Instance.SlowDevice)
        {
            WindowManager.Instance.SetLayerEnabled(FastWindowLayer.Popup, true, windowInfo.name);
        }

        base.OnOutroTransitionBegin();
    }

    private bool SetupCallToAction()
    {
        GameObject callToAction = Util.GetObjectExactMatch(this.gameObject, "CallToAction");
        // The section is shown only when the CTA text is non-empty and URLManager accepts it;
        // otherwise it is hidden and false is returned.
        if (_message != null && !string.IsNullOrEmpty(_message.CallToAction) && Hub.Instance.URLManager.IsValid(_message.CallToAction))
        {
            NGUITools.SetActive(callToAction, true);

            UIUtils.SetLabelContents(callToAction, "PrimaryButtonLabel", _message.CallToActionButton);
            UIUtils.SetLabelContents(callToAction, "CallToActionLabel", _message.CallToActionLabel);

            GameObject a = Util.FindComponent<BoxCollider>(callToAction).gameObject;
            // A click closes Chat_Popup and this window before handing the URL to URLManager.
            UIEventListener.Get(a).onClick += delegate(GameObject go) {
                //Close chat window and popup
                WindowManager.Instance.Close(FastWindowLayer.Popup, "Chat_Popup");
                CloseWindow();

                //Determine callback url
                Hub.Instance.URLManager.HandleUrl(_message.CallToAction);
            };

            return true;
        }

        NGUITools.SetActive(callToAction, false);

        return false;
    }

    // Called to setup gifts
    private bool SetupGifts()
    {
        //Setup gift panel
        GameObject gifts = Util.GetObjectExactMatch(this.gameObject, "Gifts");

        //Setup gift UI
        if (_message.Gift != null && _message.Gift.IsValid)
        {
            InitializeScrollView();
            UpdateClaimButton();
            return true;
        }

        NGUITools.SetActive(gifts, false);

        return false;
    }

    private void UpdateClaimButton()
    {
        bool canClaim = !_message.Gift.Claimed;

        GameObject doneButton = Util.GetObjectExactMatch(this.gameObject, "ClaimButton");

        SharedComponentButtonInputHandler d = Util.FindComponent<SharedComponentButtonInputHandler>(doneButton);
        if (d != null)
        {
            d.SetEnabled(canClaim);
        }

        if (canClaim)
        {
            GameObject f = Util.FindComponent<BoxCollider>(doneButton).gameObject;
            // Assigned with = rather than +=, so repeated calls to this method never attach
            // ClaimGifts twice.
            UIEventListener.Get(f).onClick = delegate(GameObject go) {
                ClaimGifts();
            };

            UIUtils.SetLabelContents(doneButton, "PrimaryButtonLabel", "ID_UI_COMMON_CLAIM");
        }
        else
        {
            // The claimed state writes its text to DisabledButtonLabel rather than
            // PrimaryButtonLabel.
            UIUtils.SetLabelContents(doneButton, "DisabledButtonLabel", "ID_UI_COMMON_CLAIMED");
        }
    }

    void InitializeScrollView()
    {
        // setup ref to component and panel
        GameObject gridContent = Util.GetObjectExactMatch(this.gameObject, "DynamicScrollView");
        _dynamicScrollView = Util.FindComponent<DynamicScrollView>(gridContent);
        _scrollViewPanel = Util.FindComponent<UIPanel>(gridContent);

        // initialize settings
        _dynamicScrollView.itemData = GetItemData();
        _dynamicScrollView.assignItemData = SafeAction.Wrap<GameObjectItemPool.Item>(this, HandleDataAssignment);
        _dynamicScrollView.Initialize();
    }

    private void HandleDataAssignment(GameObjectItemPool.Item item)
    {
        var detail = Util.FindComponent<PackageDetail>(item.gameObject);
        var data = item.data as PackageDetail.ItemData;
        detail.SetData(data, true);
    }

    // create model data for scroll view
    System.Collections.Generic.List<PackageDetail.ItemData> GetItemData()
    {
        System.Collections.Generic.List<PackageDetail.ItemData> items = new System.Collections.Generic.List<PackageDetail.ItemData>();

        // A null gift or item list yields an empty list with a warning. Redeemers that fail
        // VerifyRedeemer are skipped, so the list can be shorter than Gift.Items.
        if (_message.Gift == null || _message.Gift.Items == null)
        {
            EB.Debug.LogWarning("No valid redeemers");
            return items;
        }

        var redeemers = _message.Gift.Items;
        for (int i = 0; i < redeemers.Count; i++)
        {
            RedeemerItem redeemer = redeemers[i];
            if ( !PackageDetail.VerifyRedeemer(redeemer) ) continue;

            var data = new PackageDetail.ItemData(redeemer);
            items.Add(data);
        }

        return items;
    }

    private void ClaimGifts()
    {
        // The claim runs as a blocking server transaction; its callback refreshes the claim button
        // and then closes the window.
        Hub.Instance.MessageManager.ClaimGift(_message.Gift, BlockingUiAction.Wrap<bool>(this, FastBlockerFlag.ServerTransaction, delegate(bool err) {
            EB.Debug.Log("Gifts claimed!");
            UpdateClaimButton();
            CloseWindow();
        }));
    }

    private void OnTextureLoaded()
    {
        if (_tex != null && _tex.mainTexture != null)
        {
            // Height is the widget width divided by the texture's aspect ratio: a 1024x512 texture
            // has ratio 2, so a 600-wide widget becomes 300 high.
            float ratio = (float)_tex.mainTexture.width / (float)_tex.mainTexture.height;
            float newHeight = ((float)_tex.width) / ratio;

            EB.Debug.Log("Texure Dimensions {0} x {1}. TextureRef dimensions {2} x {3}. Setting newHeight to {4}", _tex.mainTexture.width, _tex.mainTexture.height, _tex.width, _tex.height, (int)newHeight);
            _tex.height = Mathf.RoundToInt(newHeight);
        }

        // Realigns the body whether or not a texture arrived, so the layout follows the image's
        // new height.
        if (_bodyAlign != null)
        {
            _bodyAlign.Reposition();
        }
    }
}
