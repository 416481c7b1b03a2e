namespace SolvoTra
{
    using System;

    /// <summary>
    /// Util functions for the purpose of SolvoTra
    /// </summary>
    public static class Utils
    {
        static System.Random _random = new Random();

        /// <summary>
        /// Returns a value between [0,1] of a random number
        /// </summary>
        /// <returns>The rand.</returns>
        public static float Rand()
        {
            // NextDouble is in [0,1) and never returns 1, so (int)(n × Rand()) gives 0 to n − 1.
            float lValue;
            do
            {
                lValue = (float)_random.NextDouble();
            } while (lValue >= 1f);
            return lValue;
        }

        /// <summary>
        /// Moves the current value towards the target by the difference divided by the smoothness.
        /// Higher smoothness values lead to smoother correction.
        /// </summary>
        /// <returns>The smooth.</returns>
        /// <param name="lTarget">L target.</param>
        /// <param name="lCurrent">L current.</param>
        /// <param name="lSmoothness">L smoothness.</param>
        public static float Smooth(float lTarget, float lCurrent, float lSmoothness)
        {
            // For example, target 10, current 0 and smoothness 4 give 2.5. A smoothness of 1 jumps
            // straight to the target, and 0 divides by zero.
            float lSmooth = ((lTarget - lCurrent) / lSmoothness) + lCurrent;
            return lSmooth;
        }

        /// <summary>
        /// Lerps from zero to one using T
        /// </summary>
        /// <returns>The lerp.</returns>
        /// <param name="TZero">T zero.</param>
        /// <param name="TOne">T one.</param>
        /// <param name="T">T.</param>
        public static float Lerp(float TZero, float TOne, float T)
        {
            // T is not clamped. For example, Lerp(0, 10, 1.5) gives 15.
            float Value = ((TOne - TZero) * T) + TZero;

            return Value;
        }

        /// <summary>
        /// Clamps the specified value between Max, and Min.
        /// </summary>
        /// <returns>The clamp.</returns>
        /// <param name="value">Value.</param>
        /// <param name="Max">Max.</param>
        /// <param name="Min">Min.</param>
        public static int Clamp(int value, int Max, int Min)
        {

            // Max comes before Min in the arguments. If Max < Min, values above Max return Max.
            if (value > Max)
            {
                return Max;
            }
            else if (value < Min)
            {
                return Min;
            }

            return value;
        }

        /// <summary>
        /// Clamps the specified value between Max, and Min.
        /// </summary>
        /// <returns>The clamp.</returns>
        /// <param name="value">Value.</param>
        /// <param name="Max">Max.</param>
        /// <param name="Min">Min.</param>
        public static float Clamp(float value, float Max, float Min)
        {

            if (value > Max)
            {
                return Max;
            }
            else if (value < Min)
            {
                return Min;
            }

            return value;
        }

    }
}
