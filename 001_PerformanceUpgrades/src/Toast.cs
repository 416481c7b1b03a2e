/*
 * Base toast driven by Toaster_Overlay. Init finds the guide widget and its top recommendation,
 * and Show toggles the toast's GameObject and badge. A press handler nudges the foreground sprite
 * down while it is held. Subclasses override Init, Show and UpdateToast and use the protected
 * recommendation, widget and flags.
 */
using UnityEngine;
using EB.Sparx;
using System;
using UserGuide;


public class Toast : MonoBehaviour
{
    // Variables
    public EB.Action OnToastChanged = null;

    protected bool _canShow = false;
    protected bool _buttonEnabled = false;

    protected UserGuide.Recommendation _currentRecommendation = null;
    protected UserGuideDisplayWidget _guideDisplay = null;
    /// <summary>
    /// Starts true so the first Show(false) made by Toaster_Overlay.Init actually deactivates the
    /// object.
    /// </summary>
    protected bool _showing = true;
    private GameObject _foreground = null;

    private Vector3 _spriteClickOffset = new Vector3(0, -1, 0);

    // Methods
    public virtual void Init()
    {
        _guideDisplay = EB.Util.FindComponent<UserGuideDisplayWidget>(gameObject);
        if (_guideDisplay != null)
        {
            _currentRecommendation = _guideDisplay.GetTopRecommendation(true);
            _guideDisplay.UpdateBadgeCount();
        }

        _foreground = EB.Util.GetObjectExactMatch(gameObject, "Foreground");
        GameObject collider = EB.Util.FindComponent<BoxCollider>(gameObject).gameObject;
        if (collider != null)
        {
            // The null check keeps repeated Init calls from adding OnPress more than once.
            if (UIEventListener.Get(collider).onPress == null)
            {
                UIEventListener.Get(collider).onPress += OnPress;
            }
        }
    }

    private void OnDestroy()
    {
        GameObject collider = EB.Util.FindComponent<BoxCollider>(gameObject).gameObject;
        if (collider != null)
        {
            UIEventListener.Get(collider).onPress -= OnPress;
        }
    }

    public virtual void UpdateToast()
    {

    }

    public virtual void Show(bool show, bool forceImmediate = false, EB.Action OnShowCb = null)
    {
        // Only a change of state touches the badge and the active flag; forceImmediate and
        // OnShowCb are not used here.
        if (_showing != show)
        {
            _showing = show;
            if (_guideDisplay != null)
            {
                _guideDisplay.ShowBadge(show);
            }
            NGUITools.SetActive(gameObject, _showing);
        }
    }

    public bool CanShow { get { return _canShow; } }

    public void SetButtonEnabled(bool enabled)
    {
        _buttonEnabled = enabled;
    }

    public virtual void HandleBroadcastEvent(string eventName, object parameter)
    {

    }

    private void OnPress(GameObject ignored, bool pressed)
    {
        if (_foreground != null)
        {
            // A press adds (0,-1,0) and a release subtracts it, so a matched press and release
            // returns the sprite to where it started.
            _foreground.transform.localPosition += pressed ? _spriteClickOffset : -_spriteClickOffset;
        }
    }
}
