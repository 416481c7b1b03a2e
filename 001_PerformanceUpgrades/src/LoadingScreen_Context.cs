/*
 * Base for loading-screen contexts. It hides itself on setup, caches its UITransition, shows and
 * hides by toggling its GameObject, and exposes _readyToRemove through CanRemove so the owning
 * screen knows when removal may proceed.
 */
using UnityEngine;

public class LoadingScreen_Context : MonoBehaviour {

    public Color BgColor;
    public bool ShowDefaultSpinner = false;

    [HideInInspector]
    public WindowManager.WindowInfo WindowInfo;

    protected UITransition _transitions;

    /// <summary>
    /// Defaults to true, so contexts that never clear it can be removed immediately.
    /// </summary>
    protected bool _readyToRemove = true;
    public bool CanRemove { get { return _readyToRemove; } }

    public virtual void SetupContext()
    {
        // Starts hidden without a destroy request.
        Hide(false);
        _transitions = EB.Util.FindComponent<UITransition>(gameObject);
    }
	
    void OnLoggedIn()
    {
        _readyToRemove = true;
    }

    public virtual void Show()
    {
        gameObject.SetActive(true);
    
    }

    public virtual void Hide(bool destroy = true)
    {
        gameObject.SetActive(false);
    }

    public virtual void OnLoadingEvent() { }
}
