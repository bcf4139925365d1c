// Stand-in for UnityEngine's GUI (immediate mode, called from OnGUI): nothing is drawn; Button returns true
// when the host has clicked a button of that label (GUI.click) drawn in that frame, once.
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

        // Host: the GUI.Button with that label drawn in the next frame's OnGUI reports a click.
        public static void click(string label)
        {
            s_clicks.Add(label);
        }

        // A click that no button drawn in the frame took is lost, as a tap beside the buttons.
        internal static void end_frame()
        {
            s_clicks.Clear();
        }

        internal static void reset()
        {
            s_clicks.Clear();
            color = backgroundColor = contentColor = new Color(1f, 1f, 1f, 1f);
            matrix = Matrix4x4.identity;
        }
    }
}
