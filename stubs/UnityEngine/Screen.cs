// Stand-in for UnityEngine's Screen and SystemInfo: a 480x800 phone screen at 240 dpi.
namespace UnityEngine
{
    public static class Screen
    {
        public static bool autorotateToPortrait = true;
        public static bool autorotateToPortraitUpsideDown = true;
        public static bool autorotateToLandscapeLeft = true;
        public static bool autorotateToLandscapeRight = true;

        public static int width
        {
            // Fixed for every orientation, while Unity's value changes when the screen rotates.
            get { return 480; }
        }

        public static int height
        {
            get { return 800; }
        }

        public static float dpi
        {
            get { return 240f; }
        }
    }

    public static class SystemInfo
    {
        public static string deviceModel
        {
            get { return "Generic Android Phone"; }
        }
    }
}
