/*
 * Animates a number shown in a UILabel from a start value to an end value over a set time, with an
 * optional delay, number formatting, localisation and a looping sound. Each Do overload fills in a
 * TextAnimation and appends it to the static animationList. The first call also creates a hidden
 * host GameObject carrying this component. The host's Update walks the list every frame,
 * interpolates currentValue and writes it to the label through UpdateLabel. An animation leaves
 * the list when its time is up, when its label is destroyed or when End is called, and its
 * finished callback runs after the removal.
 */
using System;
using System.Collections;
using UnityEngine;


public class AnimateText : MonoBehaviour
{
    /// <summary>
    /// Shared by every animation and by the single host component: Do appends to it, while Update
    /// and TextAnimation.End remove from it.
    /// </summary>
    public static ArrayList animationList = new ArrayList();
    /// <summary>
    /// Unity's null check also treats a destroyed host as null, so the next Do builds a new host.
    /// </summary>
    private static GameObject _animateTextGameObject = null;
    private EB.Action<UILabel> _onAnimationFinishedDelegate = null;

	public EB.Action<UILabel> OnAnimationFinishedDelegate
	{
		get{return _onAnimationFinishedDelegate;}
		set{_onAnimationFinishedDelegate = value;}
	}
	
    public enum Formatting
    {
        Int,
        OneDecimal,
        TwoDecimal,
        ThreeDecimal,
		SecondsOneDecimal,
		SecondsTwoDecimal,
		SecondsThreeDecimal,
		MinutesOneDecimal,
		MinutesTwoDecimal,
		MinutesThreeDecimal,
		CustomFormat
    }

    /// <summary>
    /// Holds the state of one animation. startTime and endTime are absolute Time.time values fixed
    /// in Do, and currentValue is the last interpolated number that UpdateLabel formats.
    /// </summary>
    public class TextAnimation
    {
        public UILabel label;
        public float startValue;
        public float currentValue;
        public float endValue;
        public float startTime;
        public float currentTime;
        public float endTime;
        public string prefix;
        public string suffix;
        public string stringId;
        public Formatting formatting;
        bool animationStarted = false;
		private EB.Action<UILabel> _onAnimationFinishedDelegate = null;
		private EB.Action<UILabel> _onAnimationStartedDelegate = null;
		
        public AudioEmitter emitter;

		public EB.Action<UILabel> OnAnimationFinishedDelegate
		{
			get{return _onAnimationFinishedDelegate;}
			set{_onAnimationFinishedDelegate = value;}
		}

		public EB.Action<UILabel> OnAnimationStartedDelegate
		{
			get{return _onAnimationStartedDelegate;}
			set{_onAnimationStartedDelegate = value;}
		}

        /// <summary>
        /// Jumps straight to the end value, shows it and fires the finished callback. It also
        /// stops the looping audio emitter.
        /// </summary>
        public void End()
        {
            currentValue = endValue;
            AnimateText.UpdateLabel(this);
            // The animation is removed before OnFinish, so the finished callback runs with it
            // already out of animationList.
            AnimateText.animationList.Remove(this);
            this.OnFinish();                    
            if (this.emitter != null)
            {
                this.emitter.Stop();
            }
        }

        public void OnFinish()
        {
            if (this.OnAnimationFinishedDelegate != null)
                this.OnAnimationFinishedDelegate(this.label);
        }

        /// <summary>
        /// Called on every frame that falls inside the time window, but only the first call fires
        /// the started callback. If an animation passes its end time before any frame lands inside
        /// the window, the started callback never fires.
        /// </summary>
        public void OnAnimationUpdate()
        {
            if (!animationStarted)
            {
                animationStarted = true;
                if (this.OnAnimationStartedDelegate != null)
                    this.OnAnimationStartedDelegate(this.label);
            }
        }
    }

    /// <summary>
    /// The shorter overloads pass null for prefix and suffix, or for stringId, and forward
    /// everything to the full Do.
    /// </summary>
    public static TextAnimation Do(UILabel label, float startValue, float endValue, string stringId, Formatting formatting, float duration, float delay, EB.Action<UILabel> del = null, AudioEmitter emitter = null)
    {
        return Do(label, startValue, endValue, null, null, stringId, formatting, duration, delay, del, emitter);
    }

    public static TextAnimation Do(UILabel label, float startValue, float endValue, string prefix, string suffix, Formatting formatting, float duration, float delay, EB.Action<UILabel> del = null, AudioEmitter emitter=null)
    {
        return Do(label, startValue, endValue, prefix, suffix, null, formatting, duration, delay, del, emitter);
    }

    public static TextAnimation Do(UILabel label, float startValue, float endValue, string prefix, string suffix, string stringId, Formatting formatting, float duration, float delay, EB.Action<UILabel> del = null, AudioEmitter emitter=null)
    {
        // create the _animateTextGameObject and attach our script
        if (AnimateText._animateTextGameObject == null)
        {
            AnimateText._animateTextGameObject = new GameObject("TextAnimation");
            AnimateText._animateTextGameObject.AddComponent<AnimateText>();
        }

        // create a new TextAnimation to hold all of our params
        TextAnimation newAnim = new TextAnimation();

        // load new animation class with passed in params
        newAnim.label = label;
        newAnim.startValue = startValue;
        newAnim.currentValue = startValue;
        newAnim.endValue = endValue;
        // Example: with Time.time at 10, a delay of 0.5 and a duration of 2, startTime is 10.5 and
        // endTime is 12.5. The label is not touched before 10.5.
        newAnim.startTime = Time.time + delay;
        newAnim.endTime = newAnim.startTime + duration;
        newAnim.OnAnimationFinishedDelegate = del;
        newAnim.suffix = suffix;
        newAnim.formatting = formatting;
        newAnim.emitter = emitter;
        newAnim.stringId = stringId;

        // A null prefix or suffix becomes an empty string so UpdateLabel can concatenate it. For
        // CustomFormat, an empty prefix gives an empty label.
        if (prefix != null)
        {
            newAnim.prefix = prefix;
        }
        else
        {
            newAnim.prefix = string.Empty;
        }
        
        if(suffix != null) 
        {
            newAnim.suffix = suffix;
        }
        else
        {
            newAnim.suffix = string.Empty;
        }

        // add the anim to the list
        animationList.Add(newAnim);

        // return the anim to the caller   
        return newAnim;
    }

    private void Update()
    {
        foreach (TextAnimation theAnim in animationList)
        {
            if(theAnim != null)
            {
                if (theAnim.label == null)
                {
                    // something destroyed the label, so stop this animation
                    animationList.Remove(theAnim);
                    theAnim.OnFinish();
                    // The break is needed because the list was just changed, and continuing a
                    // foreach over a modified ArrayList throws InvalidOperationException. As a
                    // result, at most one animation leaves the list per frame, and the entries
                    // after it wait until the next frame.
                    break;
                }
                // The comparison is strict. With a zero duration, endTime equals startTime, so the
                // interpolation branch never runs, its division is never reached and the value
                // jumps straight to endValue.
                if (Time.time > theAnim.endTime)
                {
                    // animation is over
                    theAnim.currentValue = theAnim.endValue;
                    UpdateLabel(theAnim);
                    animationList.Remove(theAnim);
                    theAnim.OnFinish();
                    if (theAnim.emitter != null)
                    {
                        theAnim.emitter.Stop();
                    }
                    break;
                }
                else if (Time.time > theAnim.startTime)
                {
                    // still animating
                    theAnim.OnAnimationUpdate();
                    // Example: with startTime 10.5, endTime 12.5 and Time.time 11.5, t is 0.5, so
                    // counting from 0 to 100 sets currentValue to 50.
                    float t = (Time.time - theAnim.startTime) / (theAnim.endTime - theAnim.startTime);
                    theAnim.currentValue = theAnim.startValue * (1.0f - t) + theAnim.endValue * t;
                    UpdateLabel(theAnim);

                    if (theAnim.emitter != null)
                    {
                        // The emitter is switched to looping and started while the animation
                        // counts. It is stopped only on the timed finish or in End.
                        if (!theAnim.emitter.GetIsPlaying())
                        {
                            theAnim.emitter.m_AudioEvent.m_Loop = true;
                            theAnim.emitter.Play();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// For the numeric formats, prefix and suffix wrap the number. A non-empty stringId then passes
    /// that text as the argument to EB.Localizer.Format. When start, current and end are all zero,
    /// the text becomes "--".
    /// </summary>
    static void UpdateLabel(TextAnimation theAnim)
    {
        switch(theAnim.formatting)
        {
            case Formatting.Int:
                theAnim.label.text = theAnim.prefix + EB.Localizer.FormatNumber(theAnim.currentValue, true) + theAnim.suffix;
                theAnim.label.text = string.IsNullOrEmpty(theAnim.stringId) ? theAnim.label.text : EB.Localizer.Format(theAnim.stringId, theAnim.label.text);
                if (theAnim.currentValue == 0f && theAnim.startValue == 0f && theAnim.endValue == 0)
                {
                    theAnim.label.text = "--";
                }
                break;
			case Formatting.MinutesOneDecimal:
				// Example: 75.4 gives minutes1 = 1 and seconds1 ≈ 15.4, shown as "1:15.4". The
				// "00.0" pattern pads the seconds, so 63 shows as "1:03.0".
				int minutes1 = (int)(theAnim.currentValue/60.0f);
				float seconds1 = theAnim.currentValue % 60.0f;
				theAnim.label.text = theAnim.prefix + minutes1.ToString("0") + ":" + seconds1.ToString("00.0") + theAnim.suffix;
				theAnim.label.text = string.IsNullOrEmpty(theAnim.stringId) ? theAnim.label.text : EB.Localizer.Format(theAnim.stringId, theAnim.label.text);
				if (theAnim.currentValue == 0f && theAnim.startValue == 0f && theAnim.endValue == 0)
				{
					theAnim.label.text = "--";
				}
				break;
			case Formatting.MinutesTwoDecimal:
				int minutes2 = (int)(theAnim.currentValue/60.0f);
				float seconds2 = theAnim.currentValue % 60.0f;
				theAnim.label.text = theAnim.prefix + minutes2.ToString("0") + ":" + seconds2.ToString("00.00") + theAnim.suffix;
				theAnim.label.text = string.IsNullOrEmpty(theAnim.stringId) ? theAnim.label.text : EB.Localizer.Format(theAnim.stringId, theAnim.label.text);
				if (theAnim.currentValue == 0f && theAnim.startValue == 0f && theAnim.endValue == 0)
				{
					theAnim.label.text = "--";
				}
				break;
			case Formatting.MinutesThreeDecimal:
				int minutes3 = (int)(theAnim.currentValue/60.0f);
				float seconds3 = theAnim.currentValue % 60.0f;
				theAnim.label.text = theAnim.prefix + minutes3.ToString("0") + ":" + seconds3.ToString("00.000") + theAnim.suffix;
				theAnim.label.text = string.IsNullOrEmpty(theAnim.stringId) ? theAnim.label.text : EB.Localizer.Format(theAnim.stringId, theAnim.label.text);
				if (theAnim.currentValue == 0f && theAnim.startValue == 0f && theAnim.endValue == 0)
				{
					theAnim.label.text = "--";
				}
				break;
			// The Seconds formats produce the same output as the plain decimal ones and add no
			// unit, so any unit must come from prefix, suffix or stringId.
			case Formatting.OneDecimal:
			case Formatting.SecondsOneDecimal:
				theAnim.label.text = theAnim.prefix + theAnim.currentValue.ToString("0.0") + theAnim.suffix;
				theAnim.label.text = string.IsNullOrEmpty(theAnim.stringId) ? theAnim.label.text : EB.Localizer.Format(theAnim.stringId, theAnim.label.text);
				if (theAnim.currentValue == 0f && theAnim.startValue == 0f && theAnim.endValue == 0)
				{
					theAnim.label.text = "--";
				}
				break;
			case Formatting.TwoDecimal:
			case Formatting.SecondsTwoDecimal:
				theAnim.label.text = theAnim.prefix + theAnim.currentValue.ToString("0.00") + theAnim.suffix;
				theAnim.label.text = string.IsNullOrEmpty(theAnim.stringId) ? theAnim.label.text : EB.Localizer.Format(theAnim.stringId, theAnim.label.text);
				if (theAnim.currentValue == 0f && theAnim.startValue == 0f && theAnim.endValue == 0)
				{
					theAnim.label.text = "--";
				}
				break;
			case Formatting.ThreeDecimal:
			case Formatting.SecondsThreeDecimal:
				theAnim.label.text = theAnim.prefix + theAnim.currentValue.ToString("0.000") + theAnim.suffix;
				theAnim.label.text = string.IsNullOrEmpty(theAnim.stringId) ? theAnim.label.text : EB.Localizer.Format(theAnim.stringId, theAnim.label.text);
				if (theAnim.currentValue == 0f && theAnim.startValue == 0f && theAnim.endValue == 0)
				{
					theAnim.label.text = "--";
				}
				break;
			case Formatting.CustomFormat:
				// prefix is used as the format string and currentValue as {0}. Suffix, stringId
				// and the "--" rule are not applied. For example, "{0:0}%" with 42.6 gives "43%".
				theAnim.label.text = string.Format(theAnim.prefix, theAnim.currentValue);
				break;
            default:
                // Reached only for a value outside the enum, since every member has a case.
                EB.Debug.LogError("Unsupported format: {0}", theAnim.formatting);
                break;
        }
    }
}
