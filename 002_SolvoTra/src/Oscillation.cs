namespace SolvoTra
{
    using System;

    /// <summary>
    /// A sine wobble around a centre value that dies away linearly over its duration.
    /// </summary>
    public class Oscillation
    {
        float mAmplitude;
        float mFrequency;
        float mDuration;
        float mPhase;
        float mCentre;
        float mElapsed;

        /// <param name="amplitude">Largest swing either side of the centre.</param>
        /// <param name="frequency">Swings per unit of deltaTime.</param>
        /// <param name="duration">Time until the wobble has died away.</param>
        /// <param name="phase">Starting phase in radians.</param>
        /// <param name="centre">The value swung around, and returned once finished.</param>
        public void Init(float amplitude, float frequency, float duration, float phase, float centre)
        {
            mAmplitude = amplitude;
            mFrequency = frequency;
            mDuration = duration;
            mPhase = phase;
            mCentre = centre;
            mElapsed = 0.0f;
        }

        public float Update(float deltaTime)
        {
            mElapsed += deltaTime;
            if (IsFinished())
            {
                return mCentre;
            }
            // The swing shrinks to nothing at the end, so stopping the wobble makes no jump.
            float fade = 1.0f - mElapsed / mDuration;
            return mCentre + mAmplitude * fade * (float)Math.Sin(2.0 * Math.PI * mFrequency * mElapsed + mPhase);
        }

        public bool IsFinished()
        {
            return mElapsed >= mDuration;
        }
    }
}
