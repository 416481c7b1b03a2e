using System;
using UnityEngine;

/// <summary>
/// Named UI animations of one object tree. A Transition is a set of Tracks played together; each
/// track moves one value of its target (local position or scale, widget alpha or size, sprite
/// fill) from its start to its end value after a delay, with easing. Transitions advance in the
/// frame loop on unscaled time. The window transitions are the ones named "In" and "Out".
/// </summary>
public class UITransition : MonoBehaviour
{
    [Serializable]
    public class Track
    {
        public enum TYPE
        {
            POSITION,
            SCALE,
            ALPHA,
            SIZE,
            FILL,
            COLOR
        }

        public string Name;
        public TYPE Type;
        public GameObject Target;
        public Vector3 StartVector3;
        public Vector3 EndVector3;
        public float StartFloat;
        public float EndFloat;
        public Color StartColor = Color.white;
        public Color EndColor = Color.white;
        public float Delay;
        public float Duration;
        public EZAnimation.EASING_TYPE Easing;

        internal float End
        {
            get { return Delay + Duration; }
        }

        // Sets the target's value at this time into the transition.
        internal void Apply(float time)
        {
            if (Target == null)
            {
                return;
            }
            float t = Mathf.Clamp(time - Delay, 0f, Duration);
            float eased = EZAnimation.GetInterpolator(Easing)(t, 0f, 1f, Duration);
            Vector3 vector = StartVector3 + (EndVector3 - StartVector3) * eased;
            float value = StartFloat + (EndFloat - StartFloat) * eased;
            switch (Type)
            {
                case TYPE.POSITION:
                    Target.transform.localPosition = vector;
                    break;
                case TYPE.SCALE:
                    Target.transform.localScale = vector;
                    break;
                case TYPE.ALPHA:
                    UIWidget widget = Target.GetComponent<UIWidget>();
                    if (widget != null)
                    {
                        widget.alpha = value;
                    }
                    break;
                case TYPE.SIZE:
                    UIWidget sized = Target.GetComponent<UIWidget>();
                    if (sized != null)
                    {
                        sized.SetDimensions(Mathf.RoundToInt(vector.x), Mathf.RoundToInt(vector.y));
                    }
                    break;
                case TYPE.FILL:
                    UIBasicSprite sprite = Target.GetComponent<UIBasicSprite>();
                    if (sprite != null)
                    {
                        sprite.fillAmount = value;
                    }
                    break;
                case TYPE.COLOR:
                    UIWidget tinted = Target.GetComponent<UIWidget>();
                    if (tinted != null)
                    {
                        tinted.color = Color.Lerp(StartColor, EndColor, eased);
                    }
                    break;
            }
        }
    }

    [Serializable]
    public class Transition
    {
        public string Name;
        public Track[] Tracks = new Track[0];
        // A looping transition starts over when it reaches its end instead of completing.
        public bool IsLooping;

        float _time;
        bool _playing;
        EB.Action _onComplete;
        // The UITransition that handed it out (GetTransition).
        internal UITransition _owner;

        public bool IsPlaying
        {
            get { return _playing; }
            set { _playing = value; }
        }

        /// <summary>How far through the transition it is, 0 to 1.</summary>
        public float CurrentProgress
        {
            get { return Length > 0f ? _time / Length : 1f; }
        }

        float Length
        {
            get
            {
                float length = 0f;
                foreach (Track track in Tracks)
                {
                    length = Mathf.Max(length, track.End);
                }
                return length;
            }
        }

        public Track GetTrackWithName(string trackName)
        {
            return Array.Find(Tracks, t => t.Name == trackName);
        }

        /// <summary>
        /// Plays to the end (from the start, or on from where it is) and then calls onComplete.
        /// </summary>
        public void Play(EB.Action onComplete = null, bool fromStart = true)
        {
            if (fromStart)
            {
                _time = 0f;
            }
            _onComplete = onComplete;
            _playing = true;
            Apply();
            // It completes in the frame loop, never inside Play: one with nothing to play on the next frame, unless it
            // starts on a hidden object (a covered window), where it waits in its object's Update until the object shows.
            if (Length <= 0f && (_owner == null || _owner.gameObject.activeInHierarchy))
            {
                EB.Coroutines.NextFrame(delegate()
                {
                    if (_onComplete == onComplete)
                    {
                        Advance(0f);
                    }
                });
            }
        }

        /// <summary>
        /// Plays like Play, but first completes a play still running so its callback is not lost.
        /// </summary>
        public void PlaySafe(EB.Action onComplete, bool fromStart)
        {
            EB.Action pending = _onComplete;
            _onComplete = null;
            if (_playing && pending != null)
            {
                pending();
            }
            Play(onComplete, fromStart);
        }

        public void Pause()
        {
            _playing = false;
        }

        public void JumpToStart()
        {
            _playing = false;
            _onComplete = null;
            _time = 0f;
            Apply();
        }

        /// <summary>
        /// Sets the end pose; a playing transition stops there, calling its callback if asked to.
        /// </summary>
        public void JumpToEnd(bool callOnComplete = false)
        {
            EB.Action onComplete = _onComplete;
            _playing = false;
            _onComplete = null;
            _time = Length;
            Apply();
            if (callOnComplete && onComplete != null)
            {
                onComplete();
            }
        }

        /// <summary>
        /// Sets the pose at a fraction (0 to 1) of the transition, then plays on from there if asked.
        /// </summary>
        public void JumpToProgressSafe(float progress, bool play, EB.Action onComplete)
        {
            _time = Mathf.Clamp01(progress) * Length;
            Apply();
            if (play)
            {
                Play(onComplete, false);
            }
        }

        internal void Advance(float deltaTime)
        {
            if (!_playing)
            {
                return;
            }
            _time = Mathf.Min(_time + deltaTime, Length);
            Apply();
            if (_time >= Length && IsLooping && Length > 0f)
            {
                _time = 0f;
            }
            else if (_time >= Length)
            {
                JumpToEnd(true);
            }
        }

        void Apply()
        {
            foreach (Track track in Tracks)
            {
                track.Apply(_time);
            }
        }
    }

    public Transition[] Transitions = new Transition[0];

    // The legacy Animation that plays, with a transition, its clip of the transition's name: an effect the prefab
    // made as an animation clip (its events go to the scripts on the Animation's object).
    public Animation Clips;

    public bool IsPlaying
    {
        get { return Array.Exists(Transitions, t => t.IsPlaying); }
    }

    public Transition In
    {
        get { return GetTransition("In"); }
    }

    public Transition Out
    {
        get { return GetTransition("Out"); }
    }

    public Transition GetTransition(string transitionName)
    {
        Transition transition = Array.Find(Transitions, t => t.Name == transitionName);
        if (transition != null)
        {
            transition._owner = this;
        }
        return transition;
    }

    /// <summary>
    /// Plays the named transition, stopping the others first unless told not to. With no such
    /// transition onComplete runs at once.
    /// </summary>
    public void PlayTransitionByName(string transitionName, EB.Action onComplete = null, bool stopOthers = true)
    {
        if (Clips != null)
        {
            Clips.Play(transitionName);
        }
        Transition transition = GetTransition(transitionName);
        if (transition == null)
        {
            if (onComplete != null)
            {
                onComplete();
            }
            return;
        }
        if (stopOthers)
        {
            foreach (Transition other in Transitions)
            {
                if (other != transition)
                {
                    other.Pause();
                }
            }
        }
        transition.Play(onComplete);
    }

    /// <summary>
    /// Plays the named transition of the UITransition on or below the object; with none there
    /// onComplete runs at once.
    /// </summary>
    public static void PlayOn(GameObject go, string transitionName, EB.Action onComplete)
    {
        UITransition transitions = EB.Util.FindComponent<UITransition>(go);
        if (transitions != null)
        {
            transitions.PlayTransitionByName(transitionName, onComplete);
        }
        else if (onComplete != null)
        {
            onComplete();
        }
    }

    public void TransitionIn(EB.Action onComplete)
    {
        PlayTransitionByName("In", onComplete);
    }

    public void TransitionOut(EB.Action onComplete)
    {
        PlayTransitionByName("Out", onComplete);
    }

    void Update()
    {
        foreach (Transition transition in Transitions)
        {
            transition.Advance(Time.unscaledDeltaTime);
        }
    }
}
