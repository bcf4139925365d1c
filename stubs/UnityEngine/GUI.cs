// Stand-in for UnityEngine's GUI (immediate mode, called from OnGUI): nothing is drawn; Button returns true
// when the host has clicked a button of that label (GUI.click), once.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        private static List<string> s_clicks = new List<string>();

        public static Color color = new Color(1f, 1f, 1f, 1f);
        public static Color backgroundColor = new Color(1f, 1f, 1f, 1f);
        public static Color contentColor = new Color(1f, 1f, 1f, 1f);
        public static Matrix4x4 matrix = Matrix4x4.identity;

        public static bool Button(Rect position, string text)
        {
            return s_clicks.Remove(text);
        }

        // Host: the next GUI.Button with that label reports a click.
        public static void click(string label)
        {
            s_clicks.Add(label);
        }

        internal static void reset()
        {
            s_clicks.Clear();
            color = backgroundColor = contentColor = new Color(1f, 1f, 1f, 1f);
            matrix = Matrix4x4.identity;
        }
    }
}
