// Stand-in for Unity's UnityEngine.Random (headless engine; see README "Stand-ins").
// A xorshift128 generator: the same InitState seed gives the same rolls in every process.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static uint x, y, z, w;
        static readonly object gate = new object();

        static Random() { InitState(Environment.TickCount ^ (int)DateTime.UtcNow.Ticks); }

        public static void InitState(int seed)
        {
            lock (gate)
            {
                x = (uint)seed;
                y = x * 1812433253u + 1u;
                z = y * 1812433253u + 1u;
                w = z * 1812433253u + 1u;
            }
        }

        static uint Next()
        {
            lock (gate)
            {
                uint t = x ^ (x << 11);
                x = y; y = z; z = w;
                w = w ^ (w >> 19) ^ t ^ (t >> 8);
                return w;
            }
        }

        // A float in [0, 1], both ends included.
        public static float value => (Next() & 0x7FFFFFu) / 8388607f;

        // Inclusive of both bounds.
        public static float Range(float min, float max) => min + (max - min) * value;

        // max is excluded; min is returned when min == max; with min > max the roll lies in (max, min].
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            if (min < max) return (int)(min + (long)(Next() % (ulong)((long)max - min)));
            return (int)(min - (long)(Next() % (ulong)((long)min - max)));
        }
    }
}
