// Stand-in for UnityEngine's Time: advanced by the host in fixed frames (EngineHost.frame_time), so runs
// repeat exactly. realtimeSinceStartup counts unscaled frame time.
namespace UnityEngine
{
    public static class Time
    {
        internal static double s_time;
        internal static double s_real_time;
        internal static float s_delta;
        internal static float s_time_scale = 1f;
        internal static double s_fixed_pending;
        internal static bool s_in_fixed;

        // Inside FixedUpdate, deltaTime is the fixed step, as in Unity.
        public static float deltaTime
        {
            get { return s_in_fixed ? fixedDeltaTime : s_delta; }
        }

        public static float time
        {
            get { return (float)s_time; }
        }

        public static float fixedDeltaTime
        {
            get { return EngineHost.frame_time; }
        }

        public static float realtimeSinceStartup
        {
            get { return (float)s_real_time; }
        }

        public static float timeScale
        {
            get { return s_time_scale; }
            set { s_time_scale = value; }
        }

        internal static void advance(float frame_time)
        {
            s_delta = frame_time * s_time_scale;
            s_time += s_delta;
            s_real_time += frame_time;
        }

        internal static void reset()
        {
            s_time = 0;
            s_real_time = 0;
            s_delta = 0f;
            s_time_scale = 1f;
            s_fixed_pending = 0;
            s_in_fixed = false;
        }
    }
}
