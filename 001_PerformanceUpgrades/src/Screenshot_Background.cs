/*
 * Captures a small, optionally blurred screenshot from the current game camera and shows it as a
 * background texture, so gameplay rendering can be switched off behind the UI. SetupWindow caches
 * components and starts a coroutine that waits until TakeScreenshot is set to true. The coroutine
 * then captures at end of frame, displays the texture, disables the capturing camera and raises
 * screenshotReady two frames later. Intro and outro broadcasts fade the texture in or out; when a
 * fade ends the panel goes static and, if a screenshot exists, the game camera is deactivated.
 * Teardown destroys the texture and reactivates the game camera.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Screenshot_Background : Window
{
    private Camera _screenshotCam;
    private UITexture _screenshotTextureHolder;
    private TweenColor _screenshotTextureColorTween;
    private EventDelegate _screenshotTextureColorTweenComplete;
    public EB.Action screenshotReady;
    private GameObject _screenshotTextureContainer;
    private UIPanel _mainPanel;

    private Texture2D _screenshot;
    private bool _takeScreenshot;
    /// <summary>
    /// Write-only; the capture coroutine waits until this is set to true, so no screenshot is taken
    /// before a caller sets it.
    /// </summary>
    public bool TakeScreenshot
    {
        set { _takeScreenshot = value; }
    }

    /// <summary>
    /// Caches the camera and texture components and registers OnColorTweenComplete on the tween's
    /// finish; SetupWindow also calls it, so the fields are set before the capture starts.
    /// </summary>
    public override void OnPreloadComplete()
    {
        base.OnPreloadComplete();
        _screenshotCam = PerformanceManager.CurrentCamera;
        _screenshotTextureContainer = EB.Util.GetObjectExactMatch(gameObject, "ScreenshotTex");
        _screenshotTextureHolder = EB.Util.FindComponent<UITexture>(_screenshotTextureContainer);
        _screenshotTextureColorTween = EB.Util.FindComponent<TweenColor>(_screenshotTextureContainer);
        _screenshotTextureColorTweenComplete = new EventDelegate(OnColorTweenComplete);
        _screenshotTextureColorTween.AddOnFinished(_screenshotTextureColorTweenComplete);
        _mainPanel = EB.Util.FindComponent<UIPanel>(gameObject);
        _mainPanel.widgetsAreStatic = false;
    }

    public override void HandleBroadcastEvent(string eventName, object parameter)
    {
        base.HandleBroadcastEvent(eventName, parameter);
        // Panel widgets are made non-static during the fade so the tweened color is redrawn;
        // OnColorTweenComplete makes them static again.
        if (eventName == "PerformanceUpgrades_Screen_Intro")
        {
            _screenshotTextureColorTween.PlayForward();
            _mainPanel.widgetsAreStatic = false;
        }
        else if (eventName == "PerformanceUpgrades_Screen_Outro")
        {
            _screenshotTextureColorTween.PlayReverse();
            _mainPanel.widgetsAreStatic = false;
        }
    }

    private void OnColorTweenComplete()
    {
        _mainPanel.widgetsAreStatic = true;
        if (_screenshot != null)
        {
            FastUtils.ActivateGameCamera(false);
        }
    }

    protected override void SetupWindow()
    {
        base.SetupWindow();
        OnPreloadComplete();
        TakeScreenshotAndDisableGameplayRendering();
    }

    protected override void TeardownWindow()
    {
        base.TeardownWindow();

        if (_screenshotTextureColorTween != null)
        {
            _screenshotTextureColorTween.RemoveOnFinished(_screenshotTextureColorTweenComplete);
        }

        // Destroys the captured texture; the game camera is then reactivated even when no
        // screenshot was taken.
        if (_screenshot != null)
        {
            GameObject.Destroy(_screenshot);
            _screenshot = null;
        }

        FastUtils.ActivateGameCamera(true);
    }
    
    private void TakeScreenshotAndDisableGameplayRendering()
    {
        StartCoroutine("WaitToTakeScreenshot");
    }

    private IEnumerator WaitToTakeScreenshot()
    {
        // wait to take screenshot
        while (_takeScreenshot == false)
        {
            yield return null;
        }

        // take screenshot of gameplay at the end of frame
        yield return new WaitForEndOfFrame();

        // Without a texture holder nothing is captured and screenshotReady is never raised.
        if (_screenshotTextureHolder != null)
        {
            // Captures at a 2:1 ratio, 512 by 256, which matches the display size set below.
            int width = 512;
            int height = width / 2;

            EB.Debug.Log("Screenshot_Background > TakeScreenshot > dimensions: {0},{1}", width, height);

            // Blur is skipped on low-memory devices.
            bool doBlur = !(PerformanceManager.Instance.IsLowMemoryDevice());
            _screenshot = EB.TextureUtils.TakeScreenshot(_screenshotCam, width, height, false, doBlur);
            if (_screenshot != null)
            {
                _screenshot.name = "end_of_race_screenshot_texture";
            }

            // Waits one more end of frame before the texture is shown.
            yield return new WaitForEndOfFrame();

            if (_screenshot != null)
            {
                // find UIRoot to size the texture
                UIRoot rootUI = EB.Util.FindComponentUpwards<UIRoot>(gameObject);

                _screenshotTextureHolder.mainTexture = _screenshot;
                if (rootUI != null)
                {
                    // Keeps the 2:1 ratio: an active height of 720 gives a 1440 by 720 texture.
                    _screenshotTextureHolder.height = rootUI.activeHeight;
                    _screenshotTextureHolder.width = rootUI.activeHeight * 2;
                }

                // set the _mainPanel singleFrameUpdate flag to true now we've set the panel width and height correctly
                _mainPanel.singleFrameUpdate = true;
                _screenshotTextureContainer.SetActive(true);
                if (_screenshotCam != null)
                {
                    // The capturing camera is switched off, since the still image now stands in
                    // for it.
                    _screenshotCam.enabled = false;
                }
            }
            else
            {
                EB.Debug.LogError("Results_Screen > TakeScreenshot > failed to capture screen.");
                _screenshotTextureContainer.SetActive(false);
            }
            // Two nested NextFrame calls delay screenshotReady by two frames; it is raised on the
            // failure path too, where the container is hidden.
            EB.Coroutines.NextFrame(EB.SafeAction.Wrap(this, () =>
            {
                EB.Coroutines.NextFrame(EB.SafeAction.Wrap(this, () =>
                {
                    if (screenshotReady != null)
                    {
                        screenshotReady();
                    }
                }));
            }));
        }
    }
}
