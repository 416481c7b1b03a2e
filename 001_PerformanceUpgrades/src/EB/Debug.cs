using System;
using System.Collections.Generic;

namespace EB
{
    /// <summary>
    /// The game's log: a message with arguments is formatted like string.Format, then handed to
    /// the engine's log. The last lines are kept for bug reports (RecentLog).
    /// </summary>
    public static class Debug
    {
        const int RecentLines = 500;
        static readonly Queue<string> _recent = new Queue<string>();

        public static void Log(object message, params object[] args)
        {
            UnityEngine.Debug.Log(Keep("Log", Text(message, args)));
        }

        public static void LogWarning(object message, params object[] args)
        {
            UnityEngine.Debug.LogWarning(Keep("Warning", Text(message, args)));
        }

        public static void LogError(object message, params object[] args)
        {
            UnityEngine.Debug.LogError(Keep("Error", Text(message, args)));
        }

        /// <summary>The last lines logged, oldest first, one a line.</summary>
        public static string RecentLog()
        {
            lock (_recent)
            {
                return string.Join("\n", _recent);
            }
        }

        static object Keep(string type, object message)
        {
            lock (_recent)
            {
                _recent.Enqueue(type + ": " + message);
                if (_recent.Count > RecentLines)
                {
                    _recent.Dequeue();
                }
            }
            return message;
        }

        static object Text(object message, object[] args)
        {
            string format = message as string;
            if (format == null || args == null || args.Length == 0)
            {
                return message;
            }
            try
            {
                return string.Format(format, args);
            }
            catch (FormatException)
            {
                return format + " " + string.Join(", ", args);
            }
        }
    }
}
