/*
 * A tutorial popup window built from the TutorialOverlayInfo passed as the window's init data.
 * WindowReady runs InitializeOverlay, which hides the parts the tutorial type doesn't use, fills
 * the body label, wires the close button and starts CompleteInitialization. That coroutine waits
 * frames for layout, aligns labels, updates anchors, waits for the title texture, optionally sends
 * telemetry, and only then calls base.WindowReady. Textures taken from the pool are recorded in
 * _loadedTextures and released on a close-button click or at teardown. Size changes of the label
 * container resize the background.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using EB;
using Time = UnityEngine.Time;

public class Tutorial_Overlay : Window
{
    /// <summary>
    /// TITLE shows the title texture. The three BOTTOM values show the bottom instruction and
    /// divider; LEFT and RIGHT hide the opposite tap group, while plain TURN keeps both.
    /// </summary>
    public enum TutorialType
    {
        NONE = 0,
        TITLE,
        BOTTOM_INSTRUCTION_TURN,
        BOTTOM_INSTRUCTION_TURN_LEFT,
        BOTTOM_INSTRUCTION_TURN_RIGHT,
    }

    /// <summary>
    /// InitializeOverlay casts the window init data to this type and dereferences it at once, so
    /// the init data must be one of these.
    /// </summary>
    public class TutorialOverlayInfo
    {
        public bool useCloseButton;
        public string title = string.Empty;
        public string body = string.Empty;
        /// <summary>
        /// When nonzero, added to the local y position of the "Center" object.
        /// </summary>
        public int VertOffset;
        public TutorialType tutorialType;
        /// <summary>
        /// Invoked when the intro transition completes.
        /// </summary>
        public EB.Action popupOpen;
    }

    protected TutorialOverlayInfo _initInfo;
    private EBGWidgetContainer _labelContainer;
    private TutorialType _tutorialType;
    private GameObject _alignLabels;

    private UITexture _titleTexture;
    /// <summary>
    /// Gate for CompleteInitialization. Non-title types set it at once; otherwise the header
    /// texture callback sets it, whether or not the load returned a texture.
    /// </summary>
    private bool _titleTextureLoaded;

    /// <summary>
    /// Returned by GetPressedButtonIndex when the closing data carries no value.
    /// </summary>
    public static readonly int CloseButtonIndex = -1;

    #region List of Prefixes for Telemetry to remove
    /// <summary>
    /// Checked in order and only the first match is stripped. The longer prefixes come first, so
    /// "ID_TUTORIAL_TITLE_X" becomes "X" rather than "TITLE_X".
    /// </summary>
    readonly string[] RemovePrefixesForTelemetry = new string[]
            {
                "ID_TUTORIAL_TITLE_",
                "ID_TUTORIAL_MESSAGE_",
                "ID_TUTORIAL_"             // Will probably miss some, but will catch any unknown prefixes like ID_TUTORIAL_OPEN_INVENTORY_
            };
    #endregion

    // Track textures loaded for this window so they can be released on close
    List<string> _loadedTextures = new List<string>();

    protected override void WindowReady()
    {
        InitializeOverlay();
    }

    public void InitializeOverlay()
    {
        TutorialOverlayInfo info = windowInfo.initData.data as TutorialOverlayInfo;
        _initInfo = info;

        // The type read here drives which parts of the prefab are hidden below.
        _tutorialType = _initInfo.tutorialType;

        GameObject centerObj = Util.GetObjectExactMatch(gameObject, "Center");
        GameObject titleObj = Util.GetObjectExactMatch(gameObject, "TitleTexture");
        GameObject bodyObj = Util.GetObjectExactMatch(gameObject, "LabelBody");
        GameObject titleEmptyWidget = Util.GetObjectExactMatch(gameObject, "EmptyWidget");
        GameObject bottomTutorialObj = Util.GetObjectExactMatch(gameObject, "BottomInstruction");
        GameObject dividerObj = Util.GetObjectExactMatch(gameObject, "Divider");
        GameObject leftTapGroup = Util.GetObjectExactMatch(dividerObj, "LeftTapGroup");
        GameObject rightTapGroup = Util.GetObjectExactMatch(dividerObj, "RightTapGroup");
        _titleTexture = Util.FindComponent<UITexture>(titleObj);

        LoadHeaderTexture();
        LoadBottomTexture();

        // Non-title types mark the title as loaded so the coroutine does not wait for a texture it
        // will not show.
        if (_tutorialType != TutorialType.TITLE)
        {
            titleObj.SetActive(false);
            titleEmptyWidget.SetActive(false);
            _titleTextureLoaded = true;
        }
        else
        {
            LoadHeaderTexture();
        }

        if (_tutorialType != TutorialType.BOTTOM_INSTRUCTION_TURN &&
            _tutorialType != TutorialType.BOTTOM_INSTRUCTION_TURN_LEFT &&
            _tutorialType != TutorialType.BOTTOM_INSTRUCTION_TURN_RIGHT)
        {
            bottomTutorialObj.SetActive(false);
            titleEmptyWidget.SetActive(false);
            dividerObj.SetActive(false);
        }
        else // set up bottom turn tutorials
        {
            if (_tutorialType == TutorialType.BOTTOM_INSTRUCTION_TURN_LEFT)
            {
                rightTapGroup.SetActive(false);
            }
            else if (_tutorialType == TutorialType.BOTTOM_INSTRUCTION_TURN_RIGHT)
            {
                leftTapGroup.SetActive(false);
            }
        }


        // Set up label
        if (string.IsNullOrEmpty(info.body))
        {
            bodyObj.SetActive(false);
        }
        else
        {
            string bodyText = Localizer.GetString(info.body);
            // The bracketed prefix is NGUI colour markup applied to the localized body text.
            UIUtils.SetLabelContents(bodyObj, "LabelBody", "[D7D4CB]" + bodyText, true);
        }

        _alignLabels = Util.GetObjectExactMatch(gameObject, "AlignLabels");
        List<GameObject> buttons = new List<GameObject>();

        foreach (Transform child in _alignLabels.transform)
        {
            GameObject childObj = child.gameObject;
            if (childObj.name.StartsWith("Button"))
            {
                buttons.Add(childObj);
            }
        }

        // Buttons in button1..button2 order
        buttons.Sort((x, y) =>
        {
            return x.name.CompareTo(y.name);
        });

        _labelContainer = Util.FindComponent<EBGWidgetContainer>(_alignLabels);
        // This subscription is removed in TeardownWindow.
        _labelContainer.onChange += OnLabelDimensionsChanged;

        // Set up close button if necessary
        GameObject closeButton = Util.GetObjectExactMatch(gameObject, "CloseButton");
        // The click releases the pooled textures before closing. Other closing paths release them
        // at teardown.
        if (info.useCloseButton)
        {
            closeButton.SetActive(true);
            // The click listener goes on the object that carries the BoxCollider, which is the one
            // that receives clicks.
            GameObject child = Util.FindComponent<BoxCollider>(closeButton).gameObject;
            UIEventListener.Get(child).onClick += (GameObject go) =>
            {
                foreach (string texName in _loadedTextures)
                {
                    TexturePoolManager.Instance.ReleaseTexture(texName);
                }
                // Clearing the list keeps TeardownWindow from releasing the same names a second
                // time.
                _loadedTextures.Clear();

                CloseWindow();
            };
        }
        else
        {
            closeButton.SetActive(false);
        }

        if ((_initInfo.VertOffset != 0) &&
            (centerObj != null))
        {
            centerObj.transform.localPosition += new Vector3(0.0f, _initInfo.VertOffset, 0.0f);
        }

        // Completion is deferred to the coroutine, so the window only reports ready through
        // base.WindowReady at its end.
        StartCoroutine(CompleteInitialization());
    }

    private IEnumerator CompleteInitialization()
    {
        // Wait for reposition
        yield return null;
        // Two frames let layout settle before the labels are aligned, and one more follows the
        // reposition before anchors are updated.
        yield return null;

        // Align button labels
        AlignUIElements labelAlignment = Util.FindComponent<AlignUIElements>(_alignLabels);
        if (labelAlignment != null)
        {
            labelAlignment.Reposition();
        }

        yield return null;

        // Update anchors of all widgets
        UIWidget[] widgets = Util.FindAllComponents<UIWidget>(gameObject);
        foreach (UIWidget widget in widgets)
        {
            widget.UpdateAnchors();
        }

        // Wait for texture
        while (!_titleTextureLoaded)
        {
            yield return null;
        }

        // Generate usage telemetry on whether tutorial overlays are being seen and are being dismissed
        if (Tuning.Instance != null && Tuning.Instance.TutorialOverlayTelemetryEnabled && TutorialManager.Instance != null && !TutorialManager.Instance.AllSequentialTutorialsCompleted)
        {
            Hashtable data = new Hashtable();
            data.Add("t", Time.realtimeSinceStartup.ToString("0.00"));

            if (_initInfo != null && _initInfo.title != null)
            {
                string shortenedTxt = ShortenStringIDForTelemetry(_initInfo.title);
                // An ID made only of a prefix shortens to an empty string and is left out.
                if (shortenedTxt.Length > 0) data.Add("ti", shortenedTxt);
            }

            if (_initInfo != null && _initInfo.body != null)
            {
                string shortenedTxt = ShortenStringIDForTelemetry(_initInfo.body);
                if (shortenedTxt.Length > 0) data.Add("bd", shortenedTxt);
            }

            Telemetry.Event("TutorialOverlay", 1, data); //alert if this kpi not increasing with marketplace version
        }

        base.WindowReady();
    }

    /// <summary>
    /// string.Replace removes every occurrence of the matched prefix, not only the leading one.
    /// </summary>
    private string ShortenStringIDForTelemetry(string txt)
    {
        for (int i = 0; i < RemovePrefixesForTelemetry.Length; i++)
        {
            string prefix = RemovePrefixesForTelemetry[i];
            if (txt.StartsWith(prefix))
            {
                txt = txt.Replace(prefix, string.Empty);
                break;
            }
        }
        return txt;
    }

    protected override void OnIntroTransitionBegin()
    {
        base.OnIntroTransitionBegin();
    }

    protected override void OnOutroTransitionBegin()
    {
        base.OnOutroTransitionBegin();
    }

    private void OnLabelDimensionsChanged()
    {
        // The background is the container width plus 40; a 300-wide container gives a 340-wide
        // background.
        const int Pad = 40;
        int width = _labelContainer.width + Pad;

        GameObject background = Util.GetObjectExactMatch(gameObject, "Background");
        UIWidget backgroundWidget = Util.FindComponent<UIWidget>(background);
        backgroundWidget.width = width;
    }

    private void LoadHeaderTexture()
    {
        // Falls back to the SD texture when no resolution manager exists.
        bool HD = UIResolutionManager.Instance != null ? UIResolutionManager.Instance.CurrentResolution == UIResolutionManager.Resolution.HD : false;
        string textureName = "Bundles/UITextures/Tutorial/FFL_app_logo_ENG_" + (HD ? "HD" : "SD");

        TexturePoolManager.Instance.LoadTexture(textureName, this, EB.SafeAction.Wrap<Texture2D>(this, (obj) =>
        {
            // Set before the null check, so a failed load still releases the wait in
            // CompleteInitialization.
            _titleTextureLoaded = true;
            if (obj != null && _titleTexture != null)
            {
                // Only successful loads are recorded, so only those are released later.
                _loadedTextures.Add(textureName);

                _titleTexture.mainTexture = obj;
            }
        }));
    }

    private void LoadBottomTexture()
    {
        bool HD = UIResolutionManager.Instance != null ? UIResolutionManager.Instance.CurrentResolution == UIResolutionManager.Resolution.HD : false;
        string textureName = "Bundles/UITextures/Tutorial/tutorial_finger_" + (HD ? "HD" : "SD");

        TexturePoolManager.Instance.LoadTexture(textureName, this, EB.SafeAction.Wrap<Texture2D>(this, (obj) =>
        {
            if (obj != null)
            {
                _loadedTextures.Add(textureName);

                // The pointer textures are looked up inside the callback, once the texture has
                // arrived.
                UITexture leftTex = Util.GetObjectExactMatch(gameObject, "LeftPointer").GetComponent<UITexture>();
                UITexture rightTex = Util.GetObjectExactMatch(gameObject, "RightPointer").GetComponent<UITexture>();

                leftTex.mainTexture = obj;
                rightTex.mainTexture = obj;
            }
        }));
    }

    public static int GetPressedButtonIndex(WindowManager.WindowInfo closingInfo)
    {
        if (closingInfo == null || closingInfo.closingData == null || closingInfo.closingData.data == null)
            return CloseButtonIndex;

        // This is an unboxing cast, so the closing data must hold a boxed int.
        return (int)(closingInfo.closingData.data);
    }

    protected override void TeardownWindow()
    {
        // The base teardown runs first; then the label subscription is removed and every recorded
        // texture is returned to the pool.
        base.TeardownWindow();

        if (_labelContainer != null)
        {
            _labelContainer.onChange -= OnLabelDimensionsChanged;
        }

        foreach (string texName in _loadedTextures)
        {
            TexturePoolManager.Instance.ReleaseTexture(texName);
        }
        _loadedTextures.Clear();
    }

    protected override void OnIntroTransitionComplete()
    {
        base.OnIntroTransitionComplete();

        // Runs only after the intro transition finishes, so popupOpen sees the popup fully shown.
        if (_initInfo != null && _initInfo.popupOpen != null)
        {
            _initInfo.popupOpen();
        }
    }
}
