// Stand-in for the Unity engine: the legacy animation types (Animation, AnimationState, AnimationClip, AnimationEvent,
// WrapMode, PlayMode). Nothing moves: a clip holds its length and its events, and a playing state's time runs with
// the game time, so isPlaying ends when a one-shot clip has run its length. Each play of a clip sends its events,
// in the frame loop once the state's time has reached theirs, to the scripts on the Animation's object.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Clamp = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8
    }

    public enum PlayMode
    {
        StopSameLayer = 0,
        StopAll = 4
    }

    public sealed class AnimationClip : Object
    {
        public AnimationClip() { }

        public float length { get; set; }

        public float frameRate { get; set; } = 60f;

        public WrapMode wrapMode { get; set; }

        // In the order of their times.
        public AnimationEvent[] events { get; set; } = new AnimationEvent[0];

        public void SampleAnimation(GameObject go, float time) { }
    }

    // A message a clip sends at a time of its play.
    public sealed class AnimationEvent
    {
        public string functionName { get; set; }

        public float time { get; set; }
    }

    public sealed class AnimationState
    {
        internal Animation _owner;
        internal bool _playing;
        // The first of the clip's events this play has not sent yet.
        internal int _nextEvent;
        float _time, _startedAt;

        internal AnimationState(Animation owner, AnimationClip clip, string name)
        {
            _owner = owner;
            this.clip = clip;
            this.name = name;
        }

        public AnimationClip clip { get; private set; }

        public string name { get; set; }

        public float length { get { return clip != null ? clip.length : 0f; } }

        public float speed { get; set; } = 1f;

        public float weight { get; set; } = 1f;

        public int layer { get; set; }

        public bool enabled
        {
            get { return _playing; }
            set
            {
                _time = time;
                _startedAt = Time.time;
                _playing = value;
            }
        }

        public WrapMode wrapMode { get; set; }

        internal WrapMode EffectiveWrapMode
        {
            get
            {
                if (wrapMode != WrapMode.Default) return wrapMode;
                if (_owner != null && _owner.wrapMode != WrapMode.Default) return _owner.wrapMode;
                return clip != null ? clip.wrapMode : WrapMode.Default;
            }
        }

        public float time
        {
            get { return _playing ? _time + (Time.time - _startedAt) * speed : _time; }
            set
            {
                _time = value;
                _startedAt = Time.time;
            }
        }

        public float normalizedTime
        {
            get { return length > 0f ? time / length : 0f; }
            set { time = value * length; }
        }

        // A one-shot state stops once it has run its length.
        internal bool IsRunning
        {
            get
            {
                if (!_playing) return false;
                WrapMode mode = EffectiveWrapMode;
                if (mode == WrapMode.Loop || mode == WrapMode.PingPong || mode == WrapMode.ClampForever) return true;
                return speed >= 0f ? time < length : time > 0f;
            }
        }
    }

    public class Animation : Behaviour, IEnumerable
    {
        // The animations that have played a clip with events.
        static readonly List<Animation> _withEvents = new List<Animation>();

        // The clips (copied by Instantiate); the states are made from them when first asked for.
        List<AnimationClip> _clips = new List<AnimationClip>();
        List<string> _clipNames = new List<string>();
        [System.NonSerialized] List<AnimationState> _stateList = new List<AnimationState>();

        List<AnimationState> _states
        {
            get
            {
                for (int i = _stateList.Count; i < _clipNames.Count; i++) _stateList.Add(new AnimationState(this, _clips[i], _clipNames[i]));
                return _stateList;
            }
        }

        public AnimationClip clip { get; set; }

        public bool playAutomatically { get; set; } = true;

        public WrapMode wrapMode { get; set; }

        public AnimationState this[string name]
        {
            get { return _states.Find(s => s.name == name); }
        }

        public bool isPlaying { get { return _states.Exists(s => s.IsRunning); } }

        public bool IsPlaying(string name)
        {
            AnimationState s = this[name];
            return s != null && s.IsRunning;
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            int i = _clipNames.IndexOf(newName);
            if (i >= 0)
            {
                List<AnimationState> states = _states;
                _clips.RemoveAt(i);
                _clipNames.RemoveAt(i);
                states.RemoveAt(i);
            }
            _clips.Add(clip);
            _clipNames.Add(newName);
        }

        public AnimationClip GetClip(string name)
        {
            AnimationState s = this[name];
            return s != null ? s.clip : null;
        }

        public int GetClipCount() { return _clipNames.Count; }

        public bool Play(string animation, PlayMode mode)
        {
            AnimationState state = this[animation];
            if (state == null) return false;
            foreach (AnimationState s in _states)
            {
                if (s != state && (mode == PlayMode.StopAll || s.layer == state.layer)) s._playing = false;
            }
            state.time = state.speed >= 0f ? 0f : state.length;
            state._playing = true;
            state._nextEvent = 0;
            if (state.clip != null && state.clip.events.Length > 0 && !_withEvents.Contains(this)) _withEvents.Add(this);
            return true;
        }

        public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }

        // Plays the default clip.
        public bool Play()
        {
            if (clip == null) return false;
            if (this[clip.name] == null) AddClip(clip, clip.name);
            return Play(clip.name);
        }

        public bool Play(PlayMode mode) { return clip != null && Play(clip.name, mode); }

        public void CrossFade(string animation, float fadeLength, PlayMode mode) { Play(animation, mode); }

        public void CrossFade(string animation, float fadeLength) { Play(animation); }

        public void CrossFade(string animation) { Play(animation); }

        public void Stop()
        {
            foreach (AnimationState s in _states) s._playing = false;
        }

        public void Stop(string name)
        {
            AnimationState s = this[name];
            if (s != null) s._playing = false;
        }

        // Poses the object at the states' times; nothing is posed here.
        public void Sample() { }

        public IEnumerator GetEnumerator() { return _states.ToArray().GetEnumerator(); }

        // Sends the events that the playing states' times have reached (the frame loop calls it after Update).
        internal static void SendEvents()
        {
            _withEvents.RemoveAll(a => a == null);
            foreach (Animation a in _withEvents.ToArray())
            {
                if (!a.isActiveAndEnabled) continue;
                foreach (AnimationState s in a._states)
                {
                    AnimationEvent[] events = s.clip != null ? s.clip.events : new AnimationEvent[0];
                    while (s._playing && s._nextEvent < events.Length && events[s._nextEvent].time <= s.time)
                    {
                        a.gameObject.SendMessage(events[s._nextEvent++].functionName);
                    }
                }
            }
        }
    }
}
