/*
 * Sends messages with a fixed prefix to the Unity console, errors through Debug.LogError and debug
 * and info alike through Debug.Log, after compose fills the pattern with string.Format.
 */
using System;

namespace UnityEngine.Networking
{
    public class Logger
    {
        private const string PREFIX = "[PhotonThunder] ";

        public static void logDebug(string format, params object[] args)
        {
            Debug.Log(PREFIX + compose(format, args));
        }

        public static void logInfo(string format, params object[] args)
        {
            Debug.Log(PREFIX + compose(format, args));
        }

        public static void logError(string format, params object[] args)
        {
            Debug.LogError(PREFIX + compose(format, args));
        }

        private static string compose(string text, object[] args)
        {
            // Without arguments the text is returned as it is, so braces in it are never parsed.
            if (args == null || args.Length == 0)
                return text;

            try
            {
                return string.Format(text, args);
            }
            catch (FormatException)
            {
                // A pattern that doesn't match its arguments falls back instead of throwing: "a
                // {1}" with the one argument "x" gives "a {1} x".
                return text + " " + string.Join(", ", args);
            }
        }
    }
}
