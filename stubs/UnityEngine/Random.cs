// Stand-in for UnityEngine's Random: seedable (EngineHost.reset seeds 0); int Range excludes max,
// float Range includes both ends, as in Unity.
using System;

namespace UnityEngine
{
    public static class Random
    {
        /// <summary>
        /// Numbers come from System.Random, so a given seed gives a different sequence here than
        /// Unity's own generator gives for that seed.
        /// </summary>
        private static System.Random s_rng = new System.Random(0);
        private static int s_seed;

        public static int seed
        {
            get { return s_seed; }
            set
            {
                s_seed = value;
                s_rng = new System.Random(value);
            }
        }

        public static int Range(int min, int max)
        {
            if (min < max)
            {
                return min + s_rng.Next(max - min);
            }
            return min > max ? min - s_rng.Next(min - max) : min;
        }

        public static float Range(float min, float max)
        {
            return min + (max - min) * value01();
        }

        public static Quaternion rotation
        {
            get
            {
                // Shoemake's uniform rotation.
                double u1 = s_rng.NextDouble(), u2 = s_rng.NextDouble() * 2 * Math.PI, u3 = s_rng.NextDouble() * 2 * Math.PI;
                double a = Math.Sqrt(1 - u1), b = Math.Sqrt(u1);
                return new Quaternion((float)(a * Math.Sin(u2)), (float)(a * Math.Cos(u2)), (float)(b * Math.Sin(u3)), (float)(b * Math.Cos(u3)));
            }
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f)
                    {
                        return v;
                    }
                }
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                while (true)
                {
                    Vector2 v = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f)
                    {
                        return v;
                    }
                }
            }
        }

        // A value in [0, 1], both ends included.
        private static float value01()
        {
            return s_rng.Next(0, 16777217) / 16777216f;
        }
    }
}
