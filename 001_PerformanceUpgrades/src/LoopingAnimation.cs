/*
 * Moves the object back and forth without end by chaining AnimatePosition calls. AnimateArrow
 * starts one leg, passes itself as the callback and flips the sign of _destination for the next
 * leg.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class LoopingAnimation : MonoBehaviour
{

	public EZAnimation.ANIM_MODE _animMode = EZAnimation.ANIM_MODE.By;
	public EZAnimation.Interpolator _animationType = new EZAnimation.Interpolator(EZAnimation.sinusInOut);
	public Vector3 _destination = new Vector3(0, 100, 0);
	public float _duration = 1;
	public float _delay = 0;
	private float _arrowAnimDirection = 1;
	private bool _animating = true;
	private AnimatePosition _curAnimation;
	
	void Start()
	{
		AnimateArrow (null);
	}

	private void StartAnimation()
	{
		_animating = true;
		AnimateArrow (null);
	}

	private void StopAnimation()
	{
		_animating = false;
	}

	private void ForceStopAnimation()
	{
		_animating = false;
		// Resetting the direction to 1 lets the check in AnimateArrow end the chain at the next
		// call, with no return leg.
		_arrowAnimDirection = 1;
		if(_curAnimation != null)
		{
			_curAnimation.End();
		}
	}

	void AnimateArrow(EZAnimation anim)
	{
		// Stopping waits until the direction is back to 1. After a +_destination leg, the next
		// call still runs the -_destination leg, so the object returns before the loop ends.
		if(!_animating && _arrowAnimDirection == 1)
		{
			return;
		}
		_curAnimation = AnimatePosition.Do (gameObject, 
		                                    _animMode,
		                                    _destination*_arrowAnimDirection,
		                                    _animationType,
		                                    _duration,
		                                    _delay,
		                                    null,
		                                    AnimateArrow);
		_arrowAnimDirection *= -1;
	}

	private void OnDestroy()
	{
		ForceStopAnimation();
	}
}
