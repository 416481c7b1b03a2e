using EB;
using UnityEngine;

/// <summary>
/// Base for screens that play an "IN" or "OUT" transition and report progress through
/// visibilityState.
/// </summary>
public class State_Base : MonoBehaviour
{
    /// <summary>
    /// Keeps track of the visibility state of this state-controlled element
    /// </summary>
    public enum VisibilityState
    {
        /// Not initialized, so neither visible nor invisible
        UNINITIALIZED,      
 
        /// This state is invisible / not active
        HIDDEN,

        /// This state is visible and active
        SHOWN,

        /// The state is transitioning between visibility states
        ANIMATING,
    }

    private VisibilityState _visibilityState;

    public VisibilityState visibilityState
	{
		get { return _visibilityState; }
		protected set
		{
			_visibilityState = value;
			// Fires on every assignment, including ANIMATING and setting the same value again.
			if (OnVisibilityStateChanged != null)
			{
				OnVisibilityStateChanged();
			}
		}
	}
	
    /// <summary>
    /// Called every time the visibility state is changed
    /// </summary>
    public EB.Action OnVisibilityStateChanged;

    protected EB.Action bar;

    protected UITransition stateTransition;

    /// <summary>
    /// Ititialize the state.
    /// </summary>
    /// <param name="completeCallback">This callback is called once the state is ready to display.</param>
	public virtual void Initialize(EB.Action completeCallback)
    {
        bar = completeCallback;
		stateTransition = EB.Util.FindComponent<UITransition>(this.gameObject);
    }

    /// <summary>
    /// Show this state. If showComplete is set, call it when done. Otherwise, use the OnVisibilityStateChanged().
    /// </summary>
    public virtual void Show(EB.Action showComplete = null)
	{
		this.gameObject.SetActive(true);	
		if(visibilityState == VisibilityState.HIDDEN || visibilityState == VisibilityState.UNINITIALIZED)
		{
			// Needs Initialize to have run first; without it stateTransition is null and this
			// throws.
			this.stateTransition.PlayTransitionByName("IN", SafeAction.Wrap(this, () =>
			{
				this.visibilityState = VisibilityState.SHOWN;

				if(showComplete != null)
				{
					showComplete();
				}
			}));	
			// Set after starting the transition; if the callback ran synchronously, this would
			// overwrite SHOWN with ANIMATING.
			visibilityState = VisibilityState.ANIMATING;
		}
		else
		{
			visibilityState = VisibilityState.SHOWN;
		}
	}
	
    /// <summary>
    /// Hide this state. If hideComplete is set, call it when done. Otherwise, use the OnVisibilityStateChanged().
    /// </summary>
    public virtual void Hide(EB.Action hideComplete = null)
    {
        // Hiding while ANIMATING skips the transition and deactivates right away; hideComplete is
        // then called at once.
        if (visibilityState == VisibilityState.SHOWN)
        {
            this.stateTransition.PlayTransitionByName("OUT", SafeAction.Wrap(this, () =>
            {
                this.visibilityState = VisibilityState.HIDDEN;
                // The object is deactivated only after the OUT transition ends, so the animation
                // stays visible.
                this.gameObject.SetActive(false);
                if(hideComplete != null)
                {
                    hideComplete();
                }
            }));
            visibilityState = VisibilityState.ANIMATING;
        }
        else
        {
            this.gameObject.SetActive(false);
            visibilityState = VisibilityState.HIDDEN;
            if(hideComplete != null)
            {
                hideComplete();
            }
        }
    }
}
