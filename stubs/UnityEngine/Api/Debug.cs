// Stand-in for Unity's UnityEngine.Debug (headless engine; see README "Stand-ins"): the log goes to the console.
using System;

namespace UnityEngine
{
    /// <summary>
    /// One console line per message, led by a severity prefix; a null message prints as Null.
    /// </summary>
    public static class Debug
    {
        static readonly object gate = new object();

        static void Write(string prefix, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            lock (gate) Console.WriteLine(prefix + text);
        }

        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogException(Exception exception) => Write("Exception: ", exception);
        public static void LogFormat(string format, params object[] args) => Write("", string.Format(format, args));
    }
}
