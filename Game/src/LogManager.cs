/*
 * The game's log, written through Debug.Log.
 */
using UnityEngine;

public static class LogManager
{
    /// <summary>
    /// With timeStamp the line starts with the game time, e.g. "[12.50] text".
    /// </summary>
    public static void PrintLog(string text, bool timeStamp = true)
    {
        Debug.Log(timeStamp ? string.Format("[{0:0.00}] {1}", Time.time, text) : text);
    }
}
