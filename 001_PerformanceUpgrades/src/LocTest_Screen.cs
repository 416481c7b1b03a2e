/*
 * Provides a localization check screen. Awake caches three parameter inputs, a font-size input and
 * the string container with its aligner. SetupWindow hides the game camera and wires the close,
 * font-size and font-choice buttons. It then fills the formatted lines once from the current input
 * values. The submit methods reformat the one-, two- and three-parameter strings, and each font or
 * size change is applied to every label under the container and followed by a reposition.
 * TeardownWindow turns the game camera back on.
 */
using UnityEngine;

public class LocTest_Screen : Window
{
    /// <summary>
    /// Five font choices, each applied by its own button to all labels in the string container.
    /// </summary>
    public FontSelector TitleFont;
    public FontSelector BodyFont;
    public FontSelector HudAntique;
    public FontSelector HudDinAll;
    public FontSelector HudDinNumbers;

    private UIInput param0;
    private UIInput param1;
    private UIInput param2;
    private UIInput fontSizeInput;
    private GameObject stringContainer;
    private AlignUIElements align;
    
    /// <summary>
    /// Caches the inputs and the aligner that SetupWindow and the submit methods later read. This
    /// happens without null checks, so each named child must exist.
    /// </summary>
    void Awake()
    {
        GameObject go = EB.Util.GetObjectExactMatch(gameObject, "Parameter0");
        param0 = EB.Util.FindComponent<UIInput>(go);

        go = EB.Util.GetObjectExactMatch(gameObject, "Parameter1");
        param1 = EB.Util.FindComponent<UIInput>(go);

        go = EB.Util.GetObjectExactMatch(gameObject, "Parameter2");
        param2 = EB.Util.FindComponent<UIInput>(go);

        go = EB.Util.GetObjectExactMatch(gameObject, "FontSize");
        fontSizeInput = EB.Util.FindComponent<UIInput>(go);

        stringContainer = EB.Util.GetObjectExactMatch(gameObject, "StringContainer");
        align = EB.Util.FindComponent<AlignUIElements>(stringContainer);
    }

    protected override void SetupWindow()
    {
        FastUtils.ActivateGameCamera(false);

        GameObject go = EB.Util.GetObjectExactMatch(gameObject, "CloseButton");
        // Clicks are registered on the object that carries the BoxCollider found from the named
        // object, not necessarily on the named object itself.
        go = EB.Util.FindComponent<BoxCollider>(go).gameObject;
        UIEventListener.Get(go).onClick += delegate(GameObject obj)
        {
            CloseWindow();
        };

        go = EB.Util.GetObjectExactMatch(gameObject, "FontSizeButton");
        go = EB.Util.FindComponent<BoxCollider>(go).gameObject;
        UIEventListener.Get(go).onClick += delegate(GameObject obj)
        {
            SetFontSize();
        };

        go = EB.Util.GetObjectExactMatch(gameObject, "TitleFontButton");
        go = EB.Util.FindComponent<BoxCollider>(go).gameObject;
        // Labels are fetched again on every click, so labels added to the container after setup
        // also get the font.
        UIEventListener.Get(go).onClick += delegate(GameObject obj)
        {
            UILabel[] labels = EB.Util.FindAllComponents<UILabel>(stringContainer);
            foreach (UILabel label in labels)
                label.selectorFont = TitleFont;
            align.Reposition();
        };

        go = EB.Util.GetObjectExactMatch(gameObject, "BodyFontButton");
        go = EB.Util.FindComponent<BoxCollider>(go).gameObject;
        UIEventListener.Get(go).onClick += delegate(GameObject obj)
        {
            UILabel[] labels = EB.Util.FindAllComponents<UILabel>(stringContainer);
            foreach (UILabel label in labels)
                label.selectorFont = BodyFont;
            align.Reposition();
        };

        go = EB.Util.GetObjectExactMatch(gameObject, "HudAntiqueButton");
        go = EB.Util.FindComponent<BoxCollider>(go).gameObject;
        UIEventListener.Get(go).onClick += delegate(GameObject obj)
        {
            UILabel[] labels = EB.Util.FindAllComponents<UILabel>(stringContainer);
            foreach (UILabel label in labels)
                label.selectorFont = HudAntique;
            align.Reposition();
        };

        go = EB.Util.GetObjectExactMatch(gameObject, "HudDinAll");
        go = EB.Util.FindComponent<BoxCollider>(go).gameObject;
        UIEventListener.Get(go).onClick += delegate(GameObject obj)
        {
            UILabel[] labels = EB.Util.FindAllComponents<UILabel>(stringContainer);
            foreach (UILabel label in labels)
                label.selectorFont = HudDinAll;
            align.Reposition();
        };

        go = EB.Util.GetObjectExactMatch(gameObject, "HudDinNumbers");
        go = EB.Util.FindComponent<BoxCollider>(go).gameObject;
        UIEventListener.Get(go).onClick += delegate(GameObject obj)
        {
            UILabel[] labels = EB.Util.FindAllComponents<UILabel>(stringContainer);
            foreach (UILabel label in labels)
                label.selectorFont = HudDinNumbers;
            align.Reposition();
        };

        // Fills all three parameter lines with the inputs' starting values when the window opens.
        OnParam0Submit();
    }

    protected override void TeardownWindow()
    {
        FastUtils.ActivateGameCamera(true);
    }

    /// <summary>
    /// Param0 feeds all three strings, so all of them are rebuilt. OnParam1Submit rebuilds two and
    /// OnParam2Submit rebuilds one, matching which strings use each input.
    /// </summary>
    public void OnParam0Submit()
    {
        string s = EB.Localizer.Format("ID_CANARY_PARAMETERS1", param0.value);
        // The trailing true argument is passed to SetLabelContents for each formatted line.
        EB.UIUtils.SetLabelContents(gameObject, "Parameters1", s, true);

        s = EB.Localizer.Format("ID_CANARY_PARAMETERS2", param0.value, param1.value);
        EB.UIUtils.SetLabelContents(gameObject, "Parameters2", s, true);

        s = EB.Localizer.Format("ID_CANARY_PARAMETERS3", param0.value, param1.value, param2.value);
        EB.UIUtils.SetLabelContents(gameObject, "Parameters3", s, true);

        // Repositions after the text changes, because line widths may have changed.
        align.Reposition();
    }

    public void OnParam1Submit()
    {
        string s = EB.Localizer.Format("ID_CANARY_PARAMETERS2", param0.value, param1.value);
        EB.UIUtils.SetLabelContents(gameObject, "Parameters2", s, true);

        s = EB.Localizer.Format("ID_CANARY_PARAMETERS3", param0.value, param1.value, param2.value);
        EB.UIUtils.SetLabelContents(gameObject, "Parameters3", s, true);

        align.Reposition();
    }

    public void OnParam2Submit()
    {
        string s = EB.Localizer.Format("ID_CANARY_PARAMETERS3", param0.value, param1.value, param2.value);
        EB.UIUtils.SetLabelContents(gameObject, "Parameters3", s, true);

        align.Reposition();
    }

    void SetFontSize()
    {
        string s = fontSizeInput.value;
        int newSize = 0;
        // The parse result is ignored. Text that is not a number leaves newSize at 0, and that 0
        // is applied to every label.
        int.TryParse(s, out newSize);

        UILabel[] labels = EB.Util.FindAllComponents<UILabel>(stringContainer);
        foreach (UILabel label in labels)
            label.fontSize = newSize;

        align.Reposition();
    }
}
