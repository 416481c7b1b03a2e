/*
 * Pulses the object's scale between _smallScale and _largeScale by chaining AnimateScale calls,
 * each passing AnimatePulse as the callback that starts the next leg. _growing starts true and is
 * flipped before use, so the first leg shrinks from _largeScale to _smallScale.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class LoopingScaleAnimation : MonoBehaviour
{

	private EZAnimation.ANIM_MODE _animMode = EZAnimation.ANIM_MODE.FromTo;
	public EZAnimation.Interpolator _animationType = new EZAnimation.Interpolator(EZAnimation.sinusInOut);
	public Vector3 _smallScale = new Vector3(0.9f,0.9f,0.9f);
	public Vector3 _largeScale = new Vector3(1.1f,1.1f,1.1f);
	public float _duration = 1f;
	public float _delay;
	private bool _growing = true;
	private bool _animating = true;
	private AnimateScale _curAnimation;

	void Start()
	{
		AnimatePulse(null);
	}

	private void StartAnimation()
	{
		_animating = true;
		AnimatePulse(null);
	}

	private void StopAnimation()
	{
		_animating = false;
	}

	private void ForceStopAnimation()
	{
		_animating = false;
		// Resetting _growing means a restart through TogglePause(false) begins with the shrinking
		// leg again.
		_growing = true;
		if(_curAnimation != null)
		{
			_curAnimation.End();
		}
	}

	/// <summary>
	/// Pausing ends the current leg through ForceStopAnimation, and unpausing starts a fresh chain.
	/// </summary>
	public void TogglePause(bool paused)
	{
		if(paused)
		{
			ForceStopAnimation();
		}
		else
		{
			StartAnimation();
		}
	}

	void AnimatePulse(EZAnimation anim)
	{
		// Stopping takes effect at the next callback, whatever direction the last leg had.
		if(!_animating)
		{
			return;
		}
		_growing = !_growing;
		if(_growing)
		{
			_curAnimation = AnimateScale.Do(gameObject,
				                                      _animMode,
				                                      _smallScale,
				                                      _largeScale,
				                                      _animationType,
				                                      _duration,
				                                      _delay,
				                                      null,
				                                      AnimatePulse);
		}
		else
		{
			_curAnimation = AnimateScale.Do (gameObject, 
			                                 _animMode,
			                                 _largeScale,
			                                 _smallScale,
			                                 _animationType,
			                                 _duration,
			                                 _delay,
			                                 null,
			                                 AnimatePulse);
		}
	}

	private void OnDestroy()
	{
		ForceStopAnimation();
	}
}
