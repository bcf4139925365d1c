// Stand-in for UnityEngine's Debug: messages go to EngineHost.log, warnings and errors prefixed.
namespace UnityEngine
{
    public static class Debug
    {
        public static bool isDebugBuild
        {
#if DEBUG
            get { return true; }
#else
            get { return false; }
#endif
        }

        public static void Log(object message)
        {
            EngineHost.log(text(message));
        }

        public static void LogWarning(object message)
        {
            EngineHost.log("Warning: " + text(message));
        }

        public static void LogError(object message)
        {
            EngineHost.log("Error: " + text(message));
        }

        public static void LogError(object message, Object context)
        {
            LogError(message);
        }

        private static string text(object message)
        {
            return message == null ? "Null" : message.ToString();
        }
    }
}
