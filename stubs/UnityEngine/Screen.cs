// Stand-in for UnityEngine's Screen and SystemInfo: a phone screen the host may resize.
namespace UnityEngine
{
    public static class Screen
    {
        private static int s_width = 480;
        private static int s_height = 800;
        private static float s_dpi = 240f;

        public static bool autorotateToPortrait = true;
        public static bool autorotateToPortraitUpsideDown = true;
        public static bool autorotateToLandscapeLeft = true;
        public static bool autorotateToLandscapeRight = true;

        public static int width
        {
            get { return s_width; }
        }

        public static int height
        {
            get { return s_height; }
        }

        public static float dpi
        {
            get { return s_dpi; }
        }

        // Host: the screen of the phone being played on.
        public static void set_size(int width, int height, float dpi)
        {
            s_width = width;
            s_height = height;
            s_dpi = dpi;
        }
    }

    public static class SystemInfo
    {
        // Host may set the model the game sees.
        public static string deviceModel { get; set; } = "Generic Android Phone";
    }
}
