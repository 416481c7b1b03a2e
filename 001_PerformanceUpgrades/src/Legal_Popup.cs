/*
 * Builds the scrolling legal-notice popup by stacking one cloned text label per LEGAL_TYPE entry,
 * plus any matching icons, down the panel. SetupWindow reads a comma-separated exclusion list from
 * Tuning and hides every entry whose mapped manufacturer names are all excluded. It then walks the
 * enum in declaration order while moving a shared vertical cursor, newPos, downward past each
 * shown label and icon. After the layout it wires the close button, resets the scroll view and
 * starts a coroutine that repositions the input handler once the widget container has been rebuilt
 * over later frames.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EB;

public class Legal_Popup : Window 
{
    /// <summary>
    /// Members are laid out in declaration order, so this order is the top-to-bottom order on
    /// screen.
    /// </summary>
    enum LEGAL_TYPE
    {
        ACURA,
        BMW,
        DODGE,
        FORD,
        GM,
        HONDA,
        HYUNDAI,
        MASERATI,
        MERCEDES,
        NISSAN,
        RUF,
        SUBARU,
        WMOTORS,
        REV
    };

    /// <summary>
    /// Gap added below an icon row, on top of the icon's height.
    /// </summary>
    private const float LEGAL_ITEM_SPACING = 95.0f;
    /// <summary>
    /// Gap added below a text label, on top of the label's height, before the next icon or label.
    /// </summary>
    private const float TEXT_ICON_SPACING = 40.0f;

    /// <summary>
    /// Keys are lowercase so they match the lowercased exclusion list; an entry with several names
    /// stays visible while at least one of them is not excluded. A member with no key here is
    /// always shown.
    /// </summary>
    private readonly Dictionary<LEGAL_TYPE, List<string>> LEGAL_TO_MANUFACTURER = new Dictionary<LEGAL_TYPE, List<string>>() {
        { LEGAL_TYPE.ACURA, new List<string>() { "acura" } },
        { LEGAL_TYPE.BMW, new List<string>() { "bmw" } },
        { LEGAL_TYPE.DODGE, new List<string>() { "dodge" } },
        { LEGAL_TYPE.FORD, new List<string>() { "ford", "shelby" } },
        { LEGAL_TYPE.GM, new List<string>() { "pontiac", "cadillac", "chevrolet" } },
        { LEGAL_TYPE.HONDA, new List<string>() { "honda" } },
        { LEGAL_TYPE.HYUNDAI, new List<string>() { "hyundai" } },
        { LEGAL_TYPE.MASERATI, new List<string>() { "maserati" } },
        { LEGAL_TYPE.MERCEDES, new List<string>() { "mercedes" } },
        { LEGAL_TYPE.NISSAN, new List<string>() { "nissan" } },
        { LEGAL_TYPE.RUF, new List<string>() { "ruf" } },
        { LEGAL_TYPE.SUBARU, new List<string>() { "subaru" } },
        { LEGAL_TYPE.WMOTORS, new List<string>() { "wmotors" } },
    };

    // Prefabs
    public GameObject labelReciever;
    /// <summary>
    /// Icon widgets already present in the window; they are moved into place or hidden, never
    /// cloned.
    /// </summary>
    public UITextureRef ford;
    public UITextureRef BMW;
    public UITextureRef Honda;
    public UITextureRef Dodge;
    public UITextureRef Srt_Dodge;
    public UITextureRef Nissan;
    public UITextureRef Subaru;
    public UITextureRef WMotors;
    public UITextureRef Maserati;
    public UITextureRef Ruf;
    public UITextureRef Mercedes;
    public UITextureRef Amg;

    private UIPanel _panel;
    private UIScrollView _scroll;

    /// <summary>
    /// Caches the panel, whose clip width sets the offsets of paired icons, and the scroll view
    /// that SetupWindow resets after layout.
    /// </summary>
    void Awake()
    {
        _panel = EB.Util.FindComponent<UIPanel>(gameObject);
        _scroll = EB.Util.FindComponent<UIScrollView>(gameObject, "ScrollablePanel");
    }

	protected override void SetupWindow()
	{
        // Example: "Foo,,Bar" splits into "Foo", "", "Bar"; the empty piece is skipped and the
        // rest become "foo" and "bar", so comparison ignores case.
        string[] excludeManufacturers = Tuning.Instance.ExcludeManufacturers.Split(',');
        List<string> exclude = new List<string>();
        foreach (string man in excludeManufacturers)
        {
            if (!string.IsNullOrEmpty(man))
            {
                exclude.Add(man.ToLower());
            }
        }
        
        // Initialize first legal label position
        Vector3 newPos = labelReciever.transform.localPosition - new Vector3(0, 30, 0);

        // A label is cloned for every member, shown or not, so each one also gets its collider
        // sized by SetBounds.
        foreach (LEGAL_TYPE legal in System.Enum.GetValues(typeof(LEGAL_TYPE)))
        {
            // Hidden only when every mapped name is excluded; the break stops at the first name
            // that is still allowed.
            bool showLegal = false;

            List<string> manufacturerList = new List<string>();
            if (LEGAL_TO_MANUFACTURER.ContainsKey(legal))
            {
                manufacturerList = LEGAL_TO_MANUFACTURER[legal];
                foreach (string manufacturer in manufacturerList)
                {
                    if (!exclude.Contains(manufacturer))
                    {
                        showLegal = true;
                        break;
                    }
                }
            }
            else
            {
                // Always showing REV
                showLegal = true;
            }

            // Duplicate and position label
            GameObject label = (GameObject)(Instantiate(labelReciever));
            // The clone takes the template's parent and scale so it lives in the same scrolled
            // space, and it is active only when its entry is shown.
            if (label != null)
            {
                label.transform.parent = labelReciever.transform.parent;
                label.transform.localScale = labelReciever.transform.localScale;
                NGUITools.SetActive(label, showLegal);
            }
            // The text key is "ID_LEGAL_" followed by the enum member name.
            UILabel legalText = EB.Util.FindComponent<UILabel>(label);
            
            // Move the label and set up the label text accordingly
            if (showLegal)
            {
                if (legalText != null)
                {
                    legalText.text = "ID_LEGAL_" + legal;
                }
                // The label goes at the cursor, and the cursor then drops by the label height plus
                // 40 so the icon or next label sits below it.
                label.transform.localPosition = newPos;
                newPos -= new Vector3(0, legalText.height + TEXT_ICON_SPACING, 0);
            }

            // Position and display manufacturer icon if necessary
            switch (legal)
            {
                // Single-icon cases share one pattern: hide the icon when the entry is hidden,
                // else place it at the cursor and drop the cursor by its height plus 95.
                case LEGAL_TYPE.BMW:
                    if (!showLegal)
                    {
                        NGUITools.SetActive(BMW.gameObject, false);
                    }
                    else
                    {
                        BMW.transform.localPosition = newPos;
                        newPos -= new Vector3(0, BMW.height + LEGAL_ITEM_SPACING, 0);
                    }
                    break;
                case LEGAL_TYPE.DODGE:
                    if (!showLegal)
                    {
                        NGUITools.SetActive(Dodge.gameObject, false);
                        NGUITools.SetActive(Srt_Dodge.gameObject, false);
                    }
                    else
                    {
                        // Paired icons sit a quarter of the clip width either side of the cursor;
                        // a clip width of 800 gives panelX 200, so the first icon lands at x+200
                        // and the second at x-200. The row is as tall as the taller icon.
                        float panelX = _panel.baseClipRegion.z / 4f;
                        Dodge.transform.localPosition = newPos - new Vector3(-panelX, 0, 0);
                        Srt_Dodge.transform.localPosition = newPos - new Vector3(panelX, 0, 0);
                        newPos -= new Vector3(0, Mathf.Max(Dodge.height, Srt_Dodge.height) + LEGAL_ITEM_SPACING, 0);
                    }
                    break;
                case LEGAL_TYPE.FORD:
                    if (!showLegal)
                    {
                        NGUITools.SetActive(ford.gameObject, false);
                    }
                    else
                    {
                        ford.transform.localPosition = newPos;
                        newPos -= new Vector3(0, ford.height + LEGAL_ITEM_SPACING, 0);
                    }
                    break;
                case LEGAL_TYPE.HONDA:
                    if (!showLegal)
                    {
                        NGUITools.SetActive(Honda.gameObject, false);
                    }
                    else
                    {
                        Honda.transform.localPosition = newPos;
                        newPos -= new Vector3(0, Honda.height + LEGAL_ITEM_SPACING, 0);
                    }
                    break;
                case LEGAL_TYPE.MASERATI:
                    if (!showLegal)
                    {
                        NGUITools.SetActive(Maserati.gameObject, false);
                    }
                    else
                    {
                        Maserati.transform.localPosition = newPos;
                        newPos -= new Vector3(0, Maserati.height + LEGAL_ITEM_SPACING, 0);
                    }
                    break;
                case LEGAL_TYPE.MERCEDES:
                    if (!showLegal)
                    {
                        NGUITools.SetActive(Mercedes.gameObject, false);
                        NGUITools.SetActive(Amg.gameObject, false);
                    }
                    else
                    {
                        // Same side-by-side layout as the other paired case.
                        float panelX = _panel.baseClipRegion.z / 4f;
                        Mercedes.transform.localPosition = newPos - new Vector3(-panelX, 0, 0);
                        Amg.transform.localPosition = newPos - new Vector3(panelX, 0, 0);
                        newPos -= new Vector3(0, Mathf.Max(Mercedes.height, Amg.height) + LEGAL_ITEM_SPACING, 0);
                    }
                    break;
                case LEGAL_TYPE.NISSAN:
                    if (!showLegal)
                    {
                        NGUITools.SetActive(Nissan.gameObject, false);
                    }
                    else
                    {
                        Nissan.transform.localPosition = newPos;
                        newPos -= new Vector3(0, Nissan.height + LEGAL_ITEM_SPACING, 0);
                    }
                    break;
                case LEGAL_TYPE.RUF:
                    if (!showLegal)
                    {
                        NGUITools.SetActive(Ruf.gameObject, false);
                    }
                    else
                    {
                        Ruf.transform.localPosition = newPos;
                        newPos -= new Vector3(0, Ruf.height + LEGAL_ITEM_SPACING, 0);
                    }
                    break;
                case LEGAL_TYPE.SUBARU:
                    if (!showLegal)
                    {
                        NGUITools.SetActive(Subaru.gameObject, false);
                    }
                    else
                    {
                        Subaru.transform.localPosition = newPos;
                        newPos -= new Vector3(0, Subaru.height + LEGAL_ITEM_SPACING, 0);
                    }
                    break;
                case LEGAL_TYPE.WMOTORS:
                    if (!showLegal)
                    {
                        NGUITools.SetActive(WMotors.gameObject, false);
                    }
                    else
                    {
                        WMotors.transform.localPosition = newPos;
                        newPos -= new Vector3(0, WMotors.height + LEGAL_ITEM_SPACING, 0);
                    }
                    break;
                default:
                    // Members without their own icon case land here; the cursor moves down 135
                    // whether or not the entry is shown.
                    newPos -= new Vector3(0, 135, 0);
                    break;
            }

            // Fits the clone's BoxCollider to its widget bounds after its text has been set.
            SetBounds(label);
        }
		
		// assign close button
		GameObject closeButton = EB.Util.GetObjectExactMatch(gameObject, "CloseButton");
		// The click handler is on the object that carries the close button's BoxCollider.
		GameObject go = EB.Util.FindComponent<BoxCollider>(closeButton).gameObject;
		UIEventListener.Get(go).onClick += SafeAction.Wrap<GameObject>(this, delegate(GameObject x) {
			OnBackClicked();
		});

        // Runs after every item has been placed, so the scroll view starts from the finished
        // layout.
        _scroll.ResetPosition();
        StartCoroutine(SetupInputHandler());
	}
	

    /// <summary>
    /// Lifts the full-screen blocker over 0.15 seconds and only then lets the base class finish the
    /// intro.
    /// </summary>
    protected override void OnIntroTransitionComplete()
    {
        FullScreenBlocker.Hide(0.15f, SafeAction.Wrap(this, () => {
                base.OnIntroTransitionComplete();
            }));
    }
	
	/// <summary>
	/// Plays the back sound and covers the screen with the blocker over 0.15 seconds before the
	/// base class handles the back action.
	/// </summary>
	public override void OnBackClicked()
	{
		UIAudioManager.Instance.PlayAudio("ff7_ui_button_back");
		FullScreenBlocker.Show(0.15f, SafeAction.Wrap(this, () => {
                base.OnBackClicked();
            }));
	}

    /// <summary>
    /// Sizes the object's BoxCollider to the bounds of its widgets, relative to the object, with
    /// zero depth.
    /// </summary>
    private void SetBounds(GameObject obj)
    {
        BoxCollider box = obj.GetComponent<BoxCollider>();
        Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(obj.transform);
        box.center = new Vector3(bounds.center.x, bounds.center.y, 0);
        box.size = new Vector3(bounds.size.x, bounds.size.y, 0);
    }

    /// <summary>
    /// Each "yield return 1" waits one frame, so the widget cache is rebuilt, then sized, then read
    /// on separate frames.
    /// </summary>
    IEnumerator SetupInputHandler()
    {
        // Move InputHandler to bottom of EBG
        yield return 1;

        EBGWidgetContainer container = EB.Util.FindComponent<EBGWidgetContainer>(gameObject);
        container.RebuildWidgetCache();

        yield return 1;

        container.CalculateSize();

        yield return 1;

        GameObject inputHandler = EB.Util.GetObjectExactMatch(gameObject, "InputHandler");
        Vector3 pos = inputHandler.transform.localPosition;
        UIWidget inputWidget = EB.Util.FindComponent<UIWidget>(inputHandler);

        // Centres the handler vertically on its own height using integer division: a height of
        // 1001 puts it at y -500.
        pos.y = -inputWidget.height / 2;
        inputHandler.transform.localPosition = pos;
    }
}
