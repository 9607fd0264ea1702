// Stand-in for UnityEngine.Random (Unity engine), written from the game's calls.
using System;

namespace UnityEngine
{
    public static class Random
    {
        /// <summary>
        /// The lock lets any thread draw numbers here, whereas Unity throws when Random is used off
        /// the main thread.
        /// </summary>
        private static readonly object stateLock = new object();
        private static uint s0;
        private static uint s1;
        private static uint s2;
        private static uint s3;

        static Random()
        {
            InitState(Environment.TickCount ^ Guid.NewGuid().GetHashCode());
        }

        public static void InitState(int seed)
        {
            lock (stateLock)
            {
                uint x = (uint)seed;
                s0 = x;
                s1 = x = 1812433253u * (x ^ (x >> 30)) + 1u;
                s2 = x = 1812433253u * (x ^ (x >> 30)) + 2u;
                s3 = 1812433253u * (x ^ (x >> 30)) + 3u;
                if ((s0 | s1 | s2 | s3) == 0)
                {
                    s3 = 1u;
                }
            }
        }

        // A float in [0, 1], both ends included.
        public static float value => (NextUInt() & 0x7FFFFFu) / 8388607f;

        // max is inclusive for floats.
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            return t * minInclusive + (1f - t) * maxInclusive;
        }

        // max is exclusive for ints; with min greater than max the range runs the other way.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive)
            {
                return minInclusive;
            }
            if (minInclusive < maxExclusive)
            {
                uint span = (uint)(maxExclusive - minInclusive);
                return (int)(minInclusive + NextUInt() % span);
            }
            uint reverseSpan = (uint)(minInclusive - maxExclusive);
            return (int)(minInclusive - NextUInt() % reverseSpan);
        }

        private static uint NextUInt()
        {
            lock (stateLock)
            {
                uint t = s0 ^ (s0 << 11);
                s0 = s1;
                s1 = s2;
                s2 = s3;
                s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
                return s3;
            }
        }
    }
}
