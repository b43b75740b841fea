// Stand-in for UnityEngine (Random): the engine's random API over System.Random (int Range excludes max, float Range and value include it).

namespace UnityEngine
{
    public static class Random
    {
        /// <summary>
        /// Values come from System.Random, so no sequence here matches what the engine's own
        /// generator would produce.
        /// </summary>
        static System.Random rng = new System.Random();
        static readonly object gate = new object();

        static double Next01Inclusive() { lock (gate) return rng.Next() / (double)(int.MaxValue - 1); }
        static int NextInt(int n) { lock (gate) return rng.Next(n); }

        public static float value { get { return (float)Next01Inclusive(); } }

        public static float Range(float min, float max) { return min + (max - min) * (float)Next01Inclusive(); }
        public static int Range(int min, int max)
        {
            if (min < max) return (int)(min + NextLong((long)max - min));
            if (min > max) return (int)(max + 1 + NextLong((long)min - max));
            return min;
        }
        static long NextLong(long n)
        {
            if (n <= int.MaxValue) return NextInt((int)n);
            lock (gate) return rng.NextInt64(n);
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f) return v;
                }
            }
        }
    }
}
