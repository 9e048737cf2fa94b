// Stand-in for the Unity engine (UnityEngine): immediate-mode GUI. Nothing is drawn; GUI.Label keeps the last label
// it was given (GUI.LastLabel, stand-in only) so the player can show it.

namespace UnityEngine
{
    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public TextAnchor alignment { get; set; }
        public int fontSize { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }

    public static class GUI
    {
        /// <summary>Stand-in only: the text of the last GUI.Label call.</summary>
        public static string LastLabel { get; private set; }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            LastLabel = text;
        }
    }
}
