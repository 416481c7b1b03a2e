/*
 * Turns vertical drags on a touch control into gear shifts. OnDrag adds up the y movement while
 * shifting is allowed. Update moves ViewTarget with the drag and sends one shift up or down
 * message when the total passes shiftThreshold. Releasing, or shifting, tweens the view back to
 * zero; during that tween, drag input is ignored.
 */
using UnityEngine;
using System.Collections;
using EB.Sequence;

public class ShiftButton : MonoBehaviour {	
	public GameObject ControllerTarget;
	public GameObject ViewTarget;
	public GameObject ShiftIcon;
	
	public float shiftThreshold = 25f;
	
	public float releaseDelay;
	public float releaseDuration = 0.25f;
	public float maxDeflection = 25f;
	
	bool _isPressed;
    bool _canShift = true; //so you can't shift 2x per press once you're in the shifting zone
	float _totalDelta;
	bool isAnimating;
	
	void OnDrag(Vector2 delta) {
		if (!isAnimating && _canShift) {
			_totalDelta += delta.y;
		}
	}
	
	void OnPress(bool pressed) {
        if (!pressed)
        {
            _canShift = true;
            if (_totalDelta != 0f && !isAnimating && ViewTarget != null) {
                StartCoroutine(animate());
            }
            _totalDelta = 0f;
        }
	}
	
	void Update() {
		if (ViewTarget != null) {
			if (_totalDelta != 0f && !isAnimating) {
                // The offset is clamped to ±maxDeflection and then scaled by 1.5. Example: with
                // maxDeflection 25, a total of 40 is clamped to 25 and the view moves to y = 37.5.
                float diff = Mathf.Clamp(_totalDelta, -1f * Mathf.Abs(maxDeflection), Mathf.Abs(maxDeflection));
				ViewTarget.transform.localPosition = new Vector3(0f, 1.5f * diff, 0f);
			}
			
			// With the default threshold of 25, a total above 25 shifts up and a total below -25
			// shifts down. The total is then reset and _canShift blocks further accumulation until
			// release, so one press gives one shift.
			if (_totalDelta > shiftThreshold) {
                EB.Sequence.Component.Activate(gameObject, "OnShiftUpTouched", typeof(SequenceEvent_GameEvent));  // sequence - gear shift up
				ControllerTarget.SendMessage("OnShiftUpTouched");
				
				StartCoroutine(animate());
				_totalDelta = 0f;
                _canShift = false;
			} else if (_totalDelta < -1f * shiftThreshold) {
				ControllerTarget.SendMessage("OnShiftDownTouched");
				
				StartCoroutine(animate());
				_totalDelta = 0f;
                _canShift = false;
			}			
		}
	}
	
	/// <summary>
	/// Tweens the view back to the origin. isAnimating blocks drag input and repositioning for
	/// releaseDuration seconds.
	/// </summary>
	IEnumerator animate() {
		isAnimating = true;

		AnimatePosition.Do(ViewTarget, EZAnimation.ANIM_MODE.FromTo, ViewTarget.transform.localPosition, Vector3.zero, 
		                                       new EZAnimation.Interpolator(EZAnimation.linear),
		                                       releaseDuration, releaseDelay, null, null);
	
		yield return new WaitForSeconds(releaseDuration);
		
		isAnimating = false;
	}
}
