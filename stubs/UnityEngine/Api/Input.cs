// Stand-in for Unity's UnityEngine.Input, Touch and TouchPhase (headless engine; see README "Stand-ins").
// There is no device: the host sets the pointer and touches it wants the game to see.
namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        static Touch[] current = new Touch[0];

        // Host API: settable.
        public static Vector3 mousePosition { get; set; }
        public static Touch[] touches { get => (Touch[])current.Clone(); set => current = value ?? new Touch[0]; }
        public static int touchCount => current.Length;
    }
}
