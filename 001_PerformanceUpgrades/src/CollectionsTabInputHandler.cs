/*
 * Handles clicks on the collections tab. When the button is enabled, a click plays a sound and
 * runs a coroutine that covers the screen, closes the top bar overlay and opens the sticker
 * screen. A Transitions busy blocker is held until both the close and the open have finished.
 * CollectionsTab uses the exposed setters to toggle the collider and the press offset.
 */
using UnityEngine;
using System.Collections;
using EB;

public class CollectionsTabInputHandler : MonoBehaviour, ControllerInputHandler
{
    private UISprite disabledFader;
    private UIButtonOffset buttonOffset;
    private BoxCollider _collectionsCollider;

    /// <summary>
    /// Reported through IsEnabled. Clicks are gated by isButtonEnabled instead.
    /// </summary>
    private bool isEnabled;
    private bool _closedTopBar = false;

    public bool isButtonEnabled = true;

    #region ControllerInputHandler

    public bool IsEnabled()
    {
        return isEnabled;
    }

    public void SetFocus(bool isFocused)
    {
    }
    
    public bool HandleInput(FocusManager.UIInput input)
    {
        // ACCEPT is reported as handled; every other input returns false.
        if (input == FocusManager.UIInput.ACCEPT)
        {
            return true;
        }
        return false;
    }

    GameObject ControllerInputHandler.gameObject
    {
        get { return base.gameObject; }
    }


    #endregion

    void Start()
    {
        // The fader is optional and is hidden at start when present.
        disabledFader = Util.FindComponent<UISprite>(gameObject, "DisabledFader");
        if (disabledFader != null)
        {
            disabledFader.isRendering = false;
        }

        buttonOffset = Util.FindComponent<UIButtonOffset>(gameObject);
        _collectionsCollider = Util.FindComponent<BoxCollider>(gameObject);

        UIEventListener.Get(gameObject).onClick += OnCollectionsClicked;
    }

    public void SetEnabled(bool isEnabled)
    {
        this.isEnabled = isEnabled;
        disabledFader.isRendering = !IsEnabled();
        buttonOffset.enabled = !IsEnabled();
        isButtonEnabled = isEnabled;
        SetEnabledOffset(isEnabled);
    }

    private void OnCollectionsClicked(GameObject go)
    {
        if (isButtonEnabled)
        {
            UIAudioManager.Instance.PlayAudio("ff7_ui_button_next");
            EB.Coroutines.Run(GoToCollections());
        }
    }

    /// <summary>
    /// Runs through EB.Coroutines rather than on this component. After each waited frame it checks
    /// this == null and, if the tab was destroyed meanwhile, releases the blocker itself.
    /// </summary>
    private IEnumerator GoToCollections()
    {
        BusyBlockerManager.Instance.AddBlocker(FastBlockerFlag.Transitions);
        
        bool waitingForFSB = true;
        // Waits for the 0.3 second cover to finish before changing any windows.
        FullScreenBlocker.Show(0.3f, () =>
        {
            waitingForFSB = false;
        });
        while(waitingForFSB)
        {
            yield return null;

            if (this == null)
            {
                BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.Transitions);
                yield break;
            }
        }
        
        EB.Collections.Stack<WindowManager.WindowInfo> stack = WindowManager.Instance.GetStack(FastWindowLayer.Screen);

        if(stack.Count > 0)
        {
            WindowManager.WindowInfo topScreen = stack[stack.Count - 1];
            // When the salvage screen is on top, its next exit transition is set to FSB_Show.
            if (topScreen.name == "SalvageCars_Screen")
            {
                var customTransitter = topScreen.window as CustomTransitionWindow;
                    
                if (customTransitter != null)
                {
                    customTransitter.SetNextTransitionName(CustomTransitionWindow.TransitionDirection.Out, "FSB_Show");
                }
            }
        }

        // close the top bar if it is open
        bool waitingForTopBarClose = false;
        WindowManager.WindowInfo topBarInfo = WindowManager.Instance.GetWindow(FastWindowLayer.Overlay, "TopBar_Overlay");

        if (topBarInfo != null)
        {
            waitingForTopBarClose = true;
            topBarInfo.AddListenerOnce(WindowManager.WindowInfo.Event.Closed, SafeAction.Wrap(this, (WindowManager.WindowInfo obj) =>
            {
                waitingForTopBarClose = false;
            }));

            WindowManager.Instance.Close(FastWindowLayer.Overlay, "TopBar_Overlay");
            _closedTopBar = true;
        }
        else
        {
            _closedTopBar = false;
        }

        if (WindowManager.Instance.IsInStack(FastWindowLayer.Screen, "StickerScreen")) // prevent opening multiple sticker screens
        {
            WindowManager.Instance.Close(FastWindowLayer.Screen, "StickerScreen");
        }

        WindowManager.WindowInfo collectionsScreenInfo = WindowManager.Instance.Open(FastWindowLayer.Screen, "StickerScreen", null, SafeAction.Wrap(this, (WindowManager.WindowInfo info) =>
        {
        }), false);

        bool waitingForCollectionsScreen = true;
        collectionsScreenInfo.AddListenerOnce(WindowManager.WindowInfo.Event.Opened, SafeAction.Wrap(this, (WindowManager.WindowInfo obj) =>
        {
            waitingForCollectionsScreen = false;
        }));

        // Waits for the top bar close, if one was started, and for the sticker screen's Opened
        // event. It then waits one more frame before releasing the blocker.
        while (waitingForTopBarClose || waitingForCollectionsScreen)
        {
            yield return null;

            if (this == null)
            {
                BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.Transitions);
                yield break;
            }
        }
        yield return null;

        BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.Transitions);
    }

    public void SetEnabledOffset(bool b)
    {
        buttonOffset.enabled = b;
    }

    /// <summary>
    /// The collider is looked up here if missing, because CollectionsTab.Awake calls this before
    /// Start has cached it.
    /// </summary>
    public void SetEnabledCollider(bool b)
    {
        if (_collectionsCollider == null)
        {
            _collectionsCollider =  Util.FindComponent<BoxCollider>(gameObject);
        }
        _collectionsCollider.enabled = b;
    }
}
