// Stand-in for UnityEngine's Application: the loaded scene and scene loads (applied by EngineCore at the
// end of the frame), network reachability set by the host, the data folder, OpenURL and Quit logged.
namespace UnityEngine
{
    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaLocalAreaNetwork
    }

    public static class Application
    {
        internal static string s_loaded_level_name = "";
        internal static string s_persistent_data_path = "";
        private static NetworkReachability s_reachability = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static string loadedLevelName
        {
            get { return s_loaded_level_name; }
        }

        public static string persistentDataPath
        {
            get { return s_persistent_data_path; }
        }

        public static NetworkReachability internetReachability
        {
            get { return s_reachability; }
        }

        // Host: the network state the game sees.
        public static void set_reachability(NetworkReachability r)
        {
            s_reachability = r;
        }

        public static void LoadLevelAsync(string levelName)
        {
            EngineCore.s_pending_scene = levelName;
            // The level loads in the background while the current scene goes on running.
            EngineCore.s_load_due = Time.realtimeSinceStartup + EngineHost.load_seconds;
        }

        public static void OpenURL(string url)
        {
            EngineHost.log("OpenURL: " + url);
        }

        public static void Quit()
        {
            EngineHost.log("Application.Quit");
            EngineHost.quit();
        }
    }
}
