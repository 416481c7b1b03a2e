// Stand-in for the Unity engine (UnityEngine.Random): one shared generator.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static readonly System.Random _random = new System.Random();

        // Float range includes both ends.
        public static float Range(float min, float max)
        {
            return min + (float)_random.NextDouble() * (max - min);
        }

        // Int range excludes max; an empty range gives min.
        public static int Range(int min, int max)
        {
            return max > min ? _random.Next(min, max) : min;
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                // Uniform on the sphere: uniform height and uniform angle around Y.
                double y = _random.NextDouble() * 2.0 - 1.0;
                double a = _random.NextDouble() * 2.0 * Math.PI;
                double r = Math.Sqrt(1.0 - y * y);
                return new Vector3((float)(r * Math.Cos(a)), (float)y, (float)(r * Math.Sin(a)));
            }
        }
    }
}
