// Stand-in for the Unity engine: UnityEngine.ParticleSystem. It emits nothing that is drawn; it holds its settings
// and play state, and its time runs with the game time while it plays.
namespace UnityEngine
{
    /// <summary>
    /// Keeps only settings and play state: its time is worked out from Time.time and playbackSpeed
    /// while playing, and IsAlive judges from that state and from startLifetime after Stop rather
    /// than from live particles as Unity does. Emit has an empty body and Clear only passes to
    /// children here, while Unity emits particles and removes live ones.
    /// </summary>
    public class ParticleSystem : Component
    {
        float _time, _playedAt;
        float _stoppedAt = -1f;
        bool _playing, _paused;

        public float duration { get; set; } = 5f;

        public bool loop { get; set; } = true;

        public bool enableEmission { get; set; } = true;

        public float emissionRate { get; set; } = 10f;

        public Color startColor { get; set; } = Color.white;

        public float startSize { get; set; } = 1f;

        public float startSpeed { get; set; } = 5f;

        public float startLifetime { get; set; } = 5f;

        public float playbackSpeed { get; set; } = 1f;

        // Seconds since it started playing.
        public float time
        {
            get { return _playing && !_paused ? _time + (Time.time - _playedAt) * playbackSpeed : _time; }
            set
            {
                _time = value;
                _playedAt = Time.time;
            }
        }

        // Playing until stopped, or until a one-shot's duration and its last particles' lifetime are over.
        public bool isPlaying { get { return _playing && !_paused && (loop || time < duration + startLifetime); } }

        public bool isPaused { get { return _paused; } }

        // Playing, or stopped less than a particle lifetime ago.
        public bool IsAlive(bool withChildren)
        {
            if (isPlaying || (_stoppedAt >= 0f && Time.time - _stoppedAt < startLifetime)) return true;
            if (withChildren)
            {
                foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true))
                {
                    if (p != this && p.IsAlive(false)) return true;
                }
            }
            return false;
        }

        public bool IsAlive() { return IsAlive(true); }

        public void Play(bool withChildren)
        {
            if (!_playing || !isPlaying) _time = 0f;
            _playedAt = Time.time;
            _playing = true;
            _paused = false;
            _stoppedAt = -1f;
            if (withChildren) ForChildren(p => p.Play(false));
        }

        public void Play() { Play(true); }

        public void Stop(bool withChildren)
        {
            _time = time;
            if (_playing) _stoppedAt = Time.time;
            _playing = false;
            _paused = false;
            if (withChildren) ForChildren(p => p.Stop(false));
        }

        public void Stop() { Stop(true); }

        public void Pause(bool withChildren)
        {
            _time = time;
            _paused = true;
            if (withChildren) ForChildren(p => p.Pause(false));
        }

        public void Pause() { Pause(true); }

        public void Clear(bool withChildren)
        {
            if (withChildren) ForChildren(p => p.Clear(false));
        }

        public void Clear() { Clear(true); }

        public void Emit(int count) { }

        // Moves its time on by t seconds (from 0 when restart).
        public void Simulate(float t, bool withChildren, bool restart)
        {
            time = (restart ? 0f : time) + t;
            _paused = true;
            _playing = true;
            if (withChildren) ForChildren(p => p.Simulate(t, false, restart));
        }

        public void Simulate(float t, bool withChildren) { Simulate(t, withChildren, true); }

        public void Simulate(float t) { Simulate(t, true, true); }

        void ForChildren(System.Action<ParticleSystem> action)
        {
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true))
            {
                if (p != this) action(p);
            }
        }
    }
}
