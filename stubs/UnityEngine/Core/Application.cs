// Stand-in for Unity's UnityEngine.Application (headless engine; see README "Stand-ins").
using System;
using System.Reflection;

namespace UnityEngine
{
    public static class Application
    {
        public static bool runInBackground { get; set; }

        // The player's version: the version of the program that hosts the game.
        public static string version
        {
            get
            {
                Version v = (Assembly.GetEntryAssembly() ?? typeof(Application).Assembly).GetName().Version;
                return v == null ? "1.0" : v.Build > 0 ? v.ToString(3) : v.ToString(2);
            }
        }
    }
}
