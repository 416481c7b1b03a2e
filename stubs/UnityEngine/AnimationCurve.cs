// Stand-in for the Unity engine (UnityEngine.AnimationCurve): keys in time order, cubic Hermite
// between them with each key's tangents, clamped to the end values outside the keys.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationCurve
    {
        readonly List<Keyframe> _keys = new List<Keyframe>();
        // Keys added by AddKey get smooth tangents, recomputed as neighbours come and go.
        readonly List<bool> _smooth = new List<bool>();

        public AnimationCurve(params Keyframe[] keys)
        {
            foreach (Keyframe key in keys) Insert(key, false);
        }

        public Keyframe[] keys { get { return _keys.ToArray(); } }
        public int length { get { return _keys.Count; } }
        public Keyframe this[int index] { get { return _keys[index]; } }

        // Returns the index of the new key, or -1 when a key already sits at that time.
        public int AddKey(float time, float value)
        {
            int index = Insert(new Keyframe(time, value), true);
            if (index >= 0) SmoothTangents();
            return index;
        }

        int Insert(Keyframe key, bool smooth)
        {
            int index = 0;
            while (index < _keys.Count && _keys[index].time < key.time) index++;
            if (index < _keys.Count && _keys[index].time == key.time) return -1;
            _keys.Insert(index, key);
            _smooth.Insert(index, smooth);
            return index;
        }

        void SmoothTangents()
        {
            for (int i = 0; i < _keys.Count; i++)
            {
                if (!_smooth[i]) continue;
                Keyframe before = _keys[i > 0 ? i - 1 : i];
                Keyframe after = _keys[i < _keys.Count - 1 ? i + 1 : i];
                float dt = after.time - before.time;
                float slope = dt > 0f ? (after.value - before.value) / dt : 0f;
                Keyframe key = _keys[i];
                key.inTangent = slope;
                key.outTangent = slope;
                _keys[i] = key;
            }
        }

        public float Evaluate(float time)
        {
            int count = _keys.Count;
            if (count == 0) return 0f;
            if (time <= _keys[0].time) return _keys[0].value;
            if (time >= _keys[count - 1].time) return _keys[count - 1].value;

            int i = 1;
            while (_keys[i].time < time) i++;
            Keyframe k0 = _keys[i - 1];
            Keyframe k1 = _keys[i];
            // An infinite tangent makes a step.
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;

            float dt = k1.time - k0.time;
            float s = (time - k0.time) / dt;
            float s2 = s * s;
            float s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * k0.value
                + (s3 - 2f * s2 + s) * dt * k0.outTangent
                + (-2f * s3 + 3f * s2) * k1.value
                + (s3 - s2) * dt * k1.inTangent;
        }
    }
}
