using System;

namespace EB
{
    /// <summary>
    /// The game's log: a message with arguments is formatted like string.Format, then handed to
    /// the engine's log.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message, params object[] args)
        {
            UnityEngine.Debug.Log(Text(message, args));
        }

        public static void LogWarning(object message, params object[] args)
        {
            UnityEngine.Debug.LogWarning(Text(message, args));
        }

        public static void LogError(object message, params object[] args)
        {
            UnityEngine.Debug.LogError(Text(message, args));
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
