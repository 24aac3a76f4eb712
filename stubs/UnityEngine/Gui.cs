// Stand-in for the Unity engine's immediate-mode GUI (UnityEngine): nothing is drawn on a screen; each
// frame's labels and textures are recorded so the host program can read what the screen shows.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FontStyle
    {
        Bold = 1,
    }

    public enum TextAnchor
    {
        MiddleCenter = 4,
    }

    public enum TextClipping
    {
        Overflow,
    }

    public enum ScaleMode
    {
        StretchToFill,
        ScaleToFit = 2,
    }

    public sealed class GUIStyleState
    {
        public Color textColor;
    }

    public sealed class GUIStyle
    {
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool wordWrap;
        public TextClipping clipping;
        public GUIStyleState normal = new GUIStyleState();

        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            clipping = other.clipping;
            normal = new GUIStyleState { textColor = other.normal.textColor };
        }
    }

    public sealed class GUISkin
    {
        public GUIStyle label = new GUIStyle { fontSize = 13, normal = { textColor = Color.white } };
    }

    public static class GUI
    {
        private static readonly List<string> _labels = new List<string>();

        public static int depth { get; set; }
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static Color color { get; set; } = Color.white;
        /// <summary>
        /// Getter only here, while Unity's GUI.skin can also be set.
        /// </summary>
        public static GUISkin skin { get; } = new GUISkin();

        /// <summary>Every label drawn in the last frame, in order.</summary>
        public static IReadOnlyList<string> Labels => _labels;

        internal static void BeginFrame()
        {
            _labels.Clear();
            matrix = Matrix4x4.identity;
            color = Color.white;
        }

        /// <summary>
        /// Unity draws the text in the rect with the style; this stub only adds the text to Labels
        /// and ignores the rect and style.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) => _labels.Add(text);

        /// <summary>
        /// Unity draws the texture; this overload and the two below draw nothing.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image)
        {
        }

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend)
        {
        }

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect,
            Color color, float borderWidth, float borderRadius)
        {
        }
    }

    public static class GUIUtility
    {
        /// <summary>Turns what is drawn next around the pivot, on top of the current GUI matrix.</summary>
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            var pivot = new Vector3(pivotPoint.x, pivotPoint.y, 0f);
            GUI.matrix = Matrix4x4.TRS(pivot, Quaternion.Euler(0f, 0f, angle), Vector3.one)
                * Matrix4x4.TRS(-pivot, Quaternion.identity, Vector3.one) * GUI.matrix;
        }
    }
}
