/*
 * Shows a title, a body, an optional close button and one labelled button per entry, all passed in
 * as InitInfo through the window's init data. Open builds that InitInfo, opens the prefab and
 * layer chosen by the static Config, and reports the chosen button to the caller. Clicking button
 * i closes with i as closing data, and any other close yields CloseButtonIndex (-1). WindowReady
 * fills the UI, and CompleteInitialization waits frames for layout before calling the base
 * WindowReady.
 */
using System.Collections.Generic;// For List<T> for now.
using UnityEngine;
using System.Collections;// For IEnumerator
using EB.Sparx;
using System.Linq;

/// <summary>
/// A stock popup loaded with information passed via initData
/// </summary>
public class Generic_Popup : Window
{
    /// <summary>
    /// The order of buttonData decides which prefab button each label goes to. popupOpen runs once
    /// the intro transition completes.
    /// </summary>
    public class InitInfo
    {
		public class ButtonData
		{
			public string buttonLabel;
		}

        public string title;
        public string body;
        public bool closeButton;
		public List<ButtonData> buttonData;
		public EB.Action popupOpen;
    }

    protected InitInfo _initInfo;

    EBGWidgetContainer _buttonContainer;
    TweenAlpha _scrimTween;
    GameObject _alignButtons;

	/// <summary>
	/// Static getters, so other code can change the prefab name and layer that Open uses.
	/// </summary>
	public class ConfigData
	{
		public EB.Function<string> PrefabNameGetter = delegate { return "Generic_Popup"; };
		public EB.Function<WindowManager.WindowLayer> LayerGetter = delegate { return FastWindowLayer.OverPopup; };
	}
	public static ConfigData Config = new ConfigData();

	public static readonly int CloseButtonIndex = -1;
	/// <summary>
	/// Reads the int stored in the closing data. A close with no data, such as through the close
	/// button, maps to -1.
	/// </summary>
	public static int GetPressedButtonIndex(WindowManager.WindowInfo closingInfo)
	{
		if (closingInfo == null || closingInfo.closingData == null || closingInfo.closingData.data == null)
		{
			return CloseButtonIndex;
		}
		return (int)closingInfo.closingData.data;
	}
	public static WindowManager.WindowInfo Open(string title, string body, bool showCloseButton, string[] buttonLabels, EB.Action<int> callback = null)
	{
		InitInfo initInfo = new InitInfo();
		initInfo.title = title;
		initInfo.body = body;
		initInfo.closeButton = showCloseButton;
		initInfo.buttonData = new List<InitInfo.ButtonData>();
		if (buttonLabels != null)
		{
			for (int i = 0; i < buttonLabels.Length; i++)
			{
				InitInfo.ButtonData buttonData = new InitInfo.ButtonData();
				buttonData.buttonLabel = buttonLabels[i];
				initInfo.buttonData.Add(buttonData);
			}
		}

		WindowManager.WindowInitInfo windowInitInfo = new WindowManager.WindowInitInfo();
		windowInitInfo.sourceName = "Generic_Popup.Open";
		windowInitInfo.data = initInfo;
		// The callback, if one is given, receives the pressed index when the window closes.
		WindowManager.WindowInfo windowInfo = WindowManager.Instance.Open(Config.LayerGetter(), Config.PrefabNameGetter(), windowInitInfo, (WindowManager.WindowInfo result) => {
			if (callback != null)
			{
				int buttonIndex = GetPressedButtonIndex(result);
				callback(buttonIndex);
			}
		});
		return windowInfo;
	}

	protected override void WindowReady()
	{
		InitInfo info = windowInfo.initData.data as InitInfo;
		_initInfo = info;
		EB.UIUtils.SetLabelContents(this.gameObject, "LabelTitle", info.title);
		EB.UIUtils.SetLabelContents(this.gameObject, "LabelBody", info.body);
		GameObject labelBody = EB.Util.GetObjectExactMatch(this.gameObject, "LabelBody");
		if (labelBody != null)
		{
			UILabel bodyLabel = EB.Util.FindComponent<UILabel>(labelBody);
			if (bodyLabel != null)
			{
				// Prefixes an NGUI color tag to the text the label already holds.
				bodyLabel.text = "[9A9797]" + bodyLabel.text;
			}
		}

		_alignButtons = EB.Util.GetObjectExactMatch(this.gameObject, "AlignButtons");

		List<GameObject> buttons = new List<GameObject>();
		foreach (Transform child in _alignButtons.transform)
		{
			GameObject childObject = child.gameObject;
			if (childObject.name.StartsWith("Button"))
			{
				buttons.Add(childObject);
			}
		}
		// Sorted by name with string.CompareTo, so "Button10" would sort before "Button2".
		buttons.Sort((GameObject x, GameObject y) => { return x.name.CompareTo(y.name); });

		int i;
		// Label i goes to the i-th sorted button. There must be at least as many Button children
		// as labels, or buttons[i] throws.
		for (i = 0; i < info.buttonData.Count; ++i)
		{
			buttons[i].SetActive(true);
			SharedComponentButtonInputHandler inputHandler = EB.Util.FindComponent<SharedComponentButtonInputHandler>(buttons[i]);
			if (inputHandler != null)
			{
				inputHandler.SetLabelContents(info.buttonData[i].buttonLabel);
				inputHandler.SetDisabledLabelContents(info.buttonData[i].buttonLabel);
				inputHandler.SetEnabled(true);
			}
			GameObject inputObject = EB.Util.FindComponent<BoxCollider>(buttons[i]).gameObject;
			// Copied on each iteration so each click handler closes with its own index, not the
			// loop's final i.
			int closeButtonIndex = i;
			UIEventListener.Get(inputObject).onClick += (EB.Action<GameObject>)delegate (GameObject go)
			{
				var closingData = new WindowManager.WindowInitInfo();
				closingData.sourceName = windowInfo.name;
				closingData.data = closeButtonIndex;
				CloseWindow(closingData);
			};
		}
		// Prefab buttons beyond the label count are hidden.
		for (; i < buttons.Count; ++i)
		{
			buttons[i].SetActive(false);
		}

		_buttonContainer = EB.Util.FindComponent<EBGWidgetContainer>(_alignButtons);
		_buttonContainer.onChange += (EBGWidgetContainer.OnDimensionsChanged)OnButtonsDimensionsChanged;

		GameObject closeButton = EB.Util.GetObjectExactMatch(this.gameObject, "CloseButton");
		if (info.closeButton)
		{
			closeButton.SetActive(true);
			GameObject button = EB.Util.FindComponent<BoxCollider>(closeButton).gameObject;
			UIEventListener.Get(button).onClick += (EB.Action<GameObject>)delegate (GameObject go)
			{
				UIAudioManager.Instance.PlayAudio("ff7_ui_button_back");
				
				CloseWindow();
			};
		}
		else
		{
			closeButton.SetActive(false);
		}

		OnOpenTelemetry();

		GameObject scrimObject = EB.Util.GetObjectExactMatch(this.gameObject, "Scrim");
		_scrimTween = EB.Util.FindComponent<TweenAlpha>(scrimObject);
		// The scrim starts at the tween's from alpha. The intro plays the tween forward and the
		// outro plays it in reverse.
		EB.Util.FindComponent<UIWidget>(scrimObject).alpha = _scrimTween.from;
		StartCoroutine(CompleteInitialization());
	}

	protected override void OnIntroTransitionBegin()
	{
		base.OnIntroTransitionBegin();
		_scrimTween.PlayForward();
	}
	protected override void OnOutroTransitionBegin()
	{
		base.OnOutroTransitionBegin();
		_scrimTween.PlayReverse();
	}

	protected override void TeardownWindow()
	{
		// Close telemetry is sent before base teardown and reads the pressed index from this
		// window's closing data.
		OnCloseTelemetry();

		base.TeardownWindow();
		if (_buttonContainer != null)
		{
			// Detaches the handler added in WindowReady.
			_buttonContainer.onChange -= (EBGWidgetContainer.OnDimensionsChanged)OnButtonsDimensionsChanged;
		}
	}

	protected override void OnIntroTransitionComplete()
	{
		base.OnIntroTransitionComplete();
		if (_initInfo != null && _initInfo.popupOpen != null)
		{
			_initInfo.popupOpen();
		}
	}

	IEnumerator CompleteInitialization()
	{
		// Wait for the UI system to initialize the container widths.
		yield return null;
		// Two frames pass, then Reposition runs, then one more frame passes, then every widget
		// under the window updates its anchors. Only after all of that does the base WindowReady
		// run.
		yield return null;

		AlignUIElements buttonAlignment = EB.Util.FindComponent<AlignUIElements>(_alignButtons);
		if (buttonAlignment != null)
		{
			buttonAlignment.Reposition();
		}

		// Wait another frame for the UI system to notice the widget change.
		yield return null;

		EBGWidgetContainer container = EB.Util.FindComponent<EBGWidgetContainer>(_alignButtons);
		UISprite backgroundInner = EB.Util.FindComponentUnder<UISprite>(gameObject, "BackgroundInner");

		// Now fix anchors which weren't setup when originally instantiated.
		UIWidget[] widgets = EB.Util.FindAllComponents<UIWidget>(gameObject);
		foreach (UIWidget widget in widgets)
		{
			widget.UpdateAnchors();
		}

		base.WindowReady();
	}

	void OnButtonsDimensionsChanged()
	{
		var buttonsPaddingWidth = 40;// 20 is not enough...
		var paddedButtonsWidth = _buttonContainer.width + buttonsPaddingWidth;

		GameObject background = EB.Util.GetObjectExactMatch(gameObject, "Background");
		UIWidget backgroundWidget = EB.Util.FindComponent<UIWidget>(background);
	}

    private bool ShouldSendTelemetry()
    {
        // Init info, the tutorial manager and tuning must all exist. Telemetry stops once every
        // sequential tutorial is completed.
        return _initInfo != null && TutorialManager.Instance != null && !TutorialManager.Instance.AllSequentialTutorialsCompleted && Tuning.Instance != null && Tuning.Instance.PopupTelemetryEnabled;
    }


    private void OnOpenTelemetry()
    {
        if (ShouldSendTelemetry())
        {
            string eventName = "PopupOpen";
            int amount = 1;
            // Key n holds the popup title and t the seconds since startup; close events also add
            // btn with the pressed index.
            Hashtable dict = new Hashtable();
            dict.Add("n", _initInfo.title);
            dict.Add("t", Time.realtimeSinceStartup);
            Telemetry.Event(eventName, amount, dict);
        }
    }

    private void OnCloseTelemetry()
    {
        if (ShouldSendTelemetry())
        {
			int buttonIndex = GetPressedButtonIndex(windowInfo);
            string eventName = "PopupClose";
            int amount = 1;
            Hashtable dict = new Hashtable();
            dict.Add("n", _initInfo.title);
            dict.Add("btn", buttonIndex);
            dict.Add("t", Time.realtimeSinceStartup);
            Telemetry.Event(eventName, amount, dict);
        }
    }

}
