namespace SolvoTra
{
    using System;

    /// <summary>
    /// Tweens a value from a start to an end over a duration along a <see cref="Curve"/>.
    /// </summary>
    public class Interpolation
    {
        float mStart;
        float mEnd;
        float mDuration;
        float mElapsed;
        Curve.eCurveType mCurveType;

        public void Init(float start, float end, float duration, Curve.eCurveType curveType)
        {
            mStart = start;
            mEnd = end;
            mDuration = duration;
            mCurveType = curveType;
            mElapsed = 0.0f;
        }

        /// <returns>The value after deltaTime more; the end value once the duration has passed.</returns>
        public float Update(float deltaTime)
        {
            mElapsed += deltaTime;
            // A duration of zero or less finishes at once.
            float t = mDuration > 0.0f ? Math.Min(mElapsed / mDuration, 1.0f) : 1.0f;
            return Utils.Lerp(mStart, mEnd, Curve.Convert(t, mCurveType));
        }

        /// <summary>
        /// As <see cref="Update(float)"/>, with the end moved to target first, so the tween lands on
        /// a value that is still changing.
        /// </summary>
        public float Update(float deltaTime, float target)
        {
            mEnd = target;
            return Update(deltaTime);
        }

        public bool IsFinished()
        {
            return mElapsed >= mDuration;
        }
    }
}
