// Stand-in for the engine (UnityEngine.Random): seeded random numbers.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static System.Random s_Random = new System.Random();

        public struct State
        {
            internal int seed;
            internal int calls;
        }

        static int s_Seed = Environment.TickCount;
        static int s_Calls;

        static double Next() { s_Calls++; return s_Random.NextDouble(); }

        public static void InitState(int seed)
        {
            s_Seed = seed;
            s_Calls = 0;
            s_Random = new System.Random(seed);
        }

        public static int seed { get { return s_Seed; } set { InitState(value); } }

        // The state is the seed and the count of numbers drawn since; setting it replays to that point.
        public static State state
        {
            get { return new State { seed = s_Seed, calls = s_Calls }; }
            set
            {
                InitState(value.seed);
                for (int i = 0; i < value.calls; i++) Next();
            }
        }

        public static float value { get { return (float)Next(); } }

        // Float range includes max; int range excludes max (and returns min when max <= min).
        public static float Range(float min, float max) { return min + (float)Next() * (max - min); }
        public static int Range(int min, int max) { return max <= min ? min : min + (int)Math.Floor(Next() * (max - min)); }

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 v;
                do v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1f);
                return v;
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                Vector3 v;
                do v = insideUnitSphere; while (v.sqrMagnitude < 1E-6f);
                return v.normalized;
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                Vector2 v;
                do v = new Vector2(Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1f);
                return v;
            }
        }

        public static Quaternion rotation { get { return Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f)); } }
    }
}
