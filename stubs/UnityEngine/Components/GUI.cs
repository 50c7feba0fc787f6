// Stand-in for Unity's immediate-mode GUI, Gizmos, RenderSettings and Canvas: settings and the texts drawn are kept, nothing is drawn or clicked.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    public class GUIStyleState
    {
        public Color textColor = new Color(0f, 0f, 0f, 1f);
        public Texture2D background;
    }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public bool wordWrap;
        public bool richText = true;
        public GUIStyleState normal = new GUIStyleState();

        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            alignment = other.alignment;
            fontSize = other.fontSize;
            wordWrap = other.wordWrap;
            richText = other.richText;
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
        }
    }

    /// <summary>Nothing is drawn and no button is ever pressed; the texts each script's OnGUI drew in the frame are kept.</summary>
    public static class GUI
    {
        private static readonly Dictionary<Component, List<string>> s_Drawn = new Dictionary<Component, List<string>>();

        /// <summary>The script whose OnGUI the frame is running.</summary>
        internal static Component Drawing { get; set; }

        public static void Box(Rect position, string text)
        {
            Draw(text);
        }

        public static void Label(Rect position, string text)
        {
            Draw(text);
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            Draw(text);
        }

        public static bool Button(Rect position, string text)
        {
            Draw(text);
            return false;
        }

        public static bool Button(Rect position, string text, GUIStyle style)
        {
            Draw(text);
            return false;
        }

        internal static void BeginFrame()
        {
            s_Drawn.Clear();
        }

        internal static IList<string> DrawnBy(Component script)
        {
            List<string> texts;
            return script != null && s_Drawn.TryGetValue(script, out texts) ? texts.ToArray() : new string[0];
        }

        private static void Draw(string text)
        {
            if (Drawing == null)
            {
                return;
            }
            List<string> texts;
            if (!s_Drawn.TryGetValue(Drawing, out texts))
            {
                texts = new List<string>();
                s_Drawn[Drawing] = texts;
            }
            texts.Add(text ?? string.Empty);
        }
    }

    /// <summary>Editor drawing aids: nothing is drawn.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }

        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
    }

    public class Canvas : Behaviour
    {
        /// <summary>Lays out canvases in Unity; UI layout here is done by the components themselves.</summary>
        public static void ForceUpdateCanvases()
        {
        }
    }
}
