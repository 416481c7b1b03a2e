namespace SolvoTra
{
    /// <summary>
    /// Debug interface for SolvoTra
    /// </summary>
    public static class Debug
    {

        /// <summary>
        /// Log the specified string.
        /// </summary>
        /// <param name="str">String.</param>
        public static void Log(object str)
        {
            // This forwards to Unity's console, and inside SolvoTra this class hides
            // UnityEngine.Debug.
            UnityEngine.Debug.Log(str);
        }

    }
}
