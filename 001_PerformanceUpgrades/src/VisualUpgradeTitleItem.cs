/*
 * Drives one title in the trail. SetTitle fills in the icon and label, re-lays out the widgets and
 * feeds the measured background width into the IN and OUT transitions. Animate plays one named
 * transition and pauses the rest. CacheReferences sets up child references and the click
 * subscription once, from Awake or from the first SetTitle, and a click is passed on through
 * OnItemClicked.
 */
using UnityEngine;


public class VisualUpgradeTitleItem : MonoBehaviour
{
    private UITransition _uiTransition;
    private UITextureRef _categoryIcon;
    private UILabel _titleLabel;

    // Handling proper resize
    private EBGWidgetContainer _alignWidgetContainer;
    private AlignUIElements _align;
    private UISprite _background;
    private MatchWidgetSize _backgroundSize;
    /// <summary>
    /// Background width measured after the last relayout; UpdateUiTransition writes it into the
    /// SIZE tracks.
    /// </summary>
    private int _backgroundOpenWidth;

    private bool _referencesCached = false;

    public EB.Action OnItemClicked;

    public void SetTitle(string iconPath, string titleText)
    {
        if (!_referencesCached)
        {
            CacheReferences();
        }

        // A null or empty path hides the icon object instead of loading anything.
        if (!string.IsNullOrEmpty(iconPath))
        {
            _categoryIcon.gameObject.SetActive(true);
            _categoryIcon.baseTexturePath = iconPath;
        }
        else
        {
            _categoryIcon.gameObject.SetActive(false);
        }

        _titleLabel.text = titleText;

        // Order matters: the elements are repositioned, then the container is updated, then the
        // background is resized, so the width read next reflects the new text and icon.
        _align.Reposition();
        _alignWidgetContainer.ForceFullUpdate();
        _backgroundSize.Resize();

        // Now that we've resized, update the scroll widths
        _backgroundOpenWidth = _background.width;
        UpdateUiTransition();
    }

    // Send an animate command to the UI Transition
    public void Animate(string animationName, EB.Action completionCallback)
    {
        // Every transition with a matching name plays and gets the callback; all others are paused
        // so they do not keep running alongside it.
        foreach (var transition in _uiTransition.Transitions)
        {
            if (transition.Name == animationName)
            {
                transition.Play(completionCallback);
            }
            else
            {
                transition.Pause();
            }
        }
    }

    // Use this for initialization
    void Awake()
    {
        this.CacheReferences();
    }

    private void CacheReferences()
    {
        // The guard keeps the click handler from being added twice when both Awake and SetTitle
        // reach this method.
        if (_referencesCached)
        {
            return;
        }

        _align = EB.Util.FindComponentUnder<AlignUIElements>(this.gameObject, "Align");
        _alignWidgetContainer = EB.Util.FindComponentUnder<EBGWidgetContainer>(this.gameObject, "Align");
        _categoryIcon = EB.Util.FindComponentUnder<UITextureRef>(this.gameObject, "CategoryIcon");
        _titleLabel = EB.Util.FindComponentUnder<UILabel>(this.gameObject, "TitleLabel");
        _background = EB.Util.FindComponentUnder<UISprite>(this.gameObject, "Background");
        _backgroundSize = EB.Util.FindComponentUnder<MatchWidgetSize>(this.gameObject, "Background");

        _uiTransition = EB.Util.FindComponent<UITransition>(this.gameObject);


        BasicInputHandler inputHandler = EB.Util.FindComponent<BasicInputHandler>(this.gameObject);
        // OnItemClicked is read at click time, so a callback assigned after caching still fires.
        inputHandler.EventListener.onClick += EB.SafeAction.Wrap<GameObject>(this, delegate(GameObject obj){
            if (OnItemClicked != null)
            {
                OnItemClicked();
            }
        });

        _referencesCached = true;
    }

    // Push the UI Transition animations to take into account the background's open width
    private void UpdateUiTransition()
    {
        // Cache off the right gameobject
        var background = _background.gameObject;
        for (var i = 0; i < _uiTransition.Transitions.Length; ++i)
        {
            var transition = _uiTransition.Transitions[i];
            for (var j = 0; j < transition.Tracks.Length; j++)
            {
                var track = transition.Tracks[j];
                // Only SIZE tracks on the Background object change: IN's end x and OUT's start x
                // become the open width, and other axes keep their authored values. For example, a
                // measured width of 240 makes IN grow to 240 and OUT shrink from 240.
                if (track.Type == UITransition.Track.TYPE.SIZE && track.Target == background)
                {
                    if (transition.Name == "IN")
                    {
                        var end = track.EndVector3;
                        end.x = _backgroundOpenWidth;
                        track.EndVector3 = end;
                    }
                    else if (transition.Name == "OUT")
                    {
                        var start = track.StartVector3;
                        start.x = _backgroundOpenWidth;
                        track.StartVector3 = start;
                    }
                }
            }
        }
    }

}
