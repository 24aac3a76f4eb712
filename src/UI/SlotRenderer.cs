using UnityEngine;

namespace MonsterRoulette.UI
{
    /// <summary>
    /// Draws the roulette's decorations: glossy neon cabinets, shadowed text,
    /// and the procedural cartoon monster "portraits".
    /// </summary>
    internal static class SlotRenderer
    {
        private static GUIStyle _portraitStyle;

        // ---------- primitives ----------

        public static void RoundedRect(Rect r, Color fill, float radius)
        {
            // With a border width of 0 the tinted white texture is filled. The radius rounds the
            // corners.
            GUI.DrawTexture(r, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, fill, 0f, radius);
        }

        public static void RoundedBorder(Rect r, Color col, float width, float radius)
        {
            // A nonzero border width draws only the outline.
            GUI.DrawTexture(r, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, col, width, radius);
        }

        /// <summary>Glassy casino cabinet: dark glass body, glossy highlight, neon border and glow rings.</summary>
        public static void GlassPanel(Rect r, Color neon, float radius, float glow)
        {
            // Outer glow rings
            for (int i = 3; i >= 1; i--)
            {
                // Rings sit 15, 10 and 5 px out, drawn outermost first. Alpha factors are 0.12,
                // 0.24 and 0.36, so the glow fades outward.
                float ring = i * 5f;
                RoundedBorder(new Rect(r.x - ring, r.y - ring, r.width + ring * 2, r.height + ring * 2),
                    new Color(neon.r, neon.g, neon.b, neon.a * glow * 0.12f * (4 - i)), 6f, radius + ring);
            }
            // Glass body
            RoundedRect(r, new Color(0.04f, 0.03f, 0.08f, 0.78f * neon.a), radius);
            // Gloss highlight (top half, faint)
            RoundedRect(new Rect(r.x + 4, r.y + 4, r.width - 8, r.height * 0.42f),
                new Color(1f, 1f, 1f, 0.05f * neon.a), radius - 2);
            // Neon border
            RoundedBorder(r, neon, 3f, radius);
        }

        /// <summary>Draws a cartoon portrait for a monster: coloured rounded body and eyes,
        /// plus the first letters of the name. Colour is derived from the name so it's stable.</summary>
        public static void Portrait(Rect r, string name, float alpha)
        {
            Color body = ColorFromName(name);
            // Body — a rounded square
            RoundedRect(r, new Color(body.r * 0.35f, body.g * 0.35f, body.b * 0.35f, alpha), r.width * 0.22f);
            RoundedBorder(r, new Color(body.r, body.g, body.b, alpha), 2f, r.width * 0.22f);
            // Eyes
            float eye = r.width * 0.16f;
            float eyeY = r.y + r.height * 0.24f;
            RoundedRect(new Rect(r.x + r.width * 0.24f, eyeY, eye, eye), new Color(1f, 0.95f, 0.8f, alpha), eye / 2f);
            // Mirrors the left eye about the centre.
            RoundedRect(new Rect(r.xMax - r.width * 0.24f - eye, eyeY, eye, eye), new Color(1f, 0.95f, 0.8f, alpha), eye / 2f);
            // Initials via GUI.Label
            if (_portraitStyle == null)
                _portraitStyle = new GUIStyle(GUI.skin.label) { fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter, clipping = TextClipping.Overflow };
            // The cached style is shared, so font size and colour are set on every call.
            _portraitStyle.fontSize = Mathf.Max(8, Mathf.RoundToInt(r.height * 0.34f));
            // Keeps 60% of the body colour plus 0.4, lightening the initials so they stand out on
            // the darkened body.
            _portraitStyle.normal.textColor = new Color(body.r * 0.6f + 0.4f, body.g * 0.6f + 0.4f, body.b * 0.6f + 0.4f, alpha);
            GUI.Label(new Rect(r.x, r.y + r.height * 0.28f, r.width, r.height * 0.7f), Initials(name), _portraitStyle);
        }

        /// <summary>Label with a dark drop shadow so it reads over the spinning stripes.</summary>
        public static void TextWithShadow(Rect r, string text, GUIStyle style, Color col, TextAnchor anchor)
        {
            TextAnchor prev = style.alignment;
            Color prevCol = style.normal.textColor;
            style.alignment = anchor;
            // The shadow offset grows with font size, minimum 1.5 px. A 52 pt font gives 3.25.
            float off = Mathf.Max(1.5f, style.fontSize / 16f);
            style.normal.textColor = new Color(0f, 0f, 0f, col.a * 0.8f);
            GUI.Label(new Rect(r.x + off, r.y + off, r.width, r.height), text, style);
            style.normal.textColor = col;
            GUI.Label(r, text, style);
            // Styles are shared, so colour and alignment are put back.
            style.normal.textColor = prevCol;
            style.alignment = prev;
        }

        // ---------- helpers ----------

        private static string Initials(string name)
        {
            if (string.IsNullOrEmpty(name)) return "?";
            string[] words = name.Split(' ');
            // Two words give their first letters, for example "Gnome Head" gives "GH". Double
            // spaces produce empty words and fall through.
            if (words.Length >= 2 && words[0].Length > 0 && words[1].Length > 0)
                return (words[0].Substring(0, 1) + words[1].Substring(0, 1)).ToUpperInvariant();
            // Otherwise the first one or two characters are used, for example "Gnome" gives "GN".
            return name.Substring(0, Mathf.Min(2, name.Length)).ToUpperInvariant();
        }

        private static Color ColorFromName(string name)
        {
            // Unchecked lets the hash wrap on overflow instead of throwing.
            unchecked
            {
                int h = 17;
                foreach (char c in name ?? "")
                    h = h * 31 + c;
                // The low 16 bits pick the hue. Saturation and value are fixed, so names differ
                // only in hue. A null name hashes like an empty one.
                return Color.HSVToRGB((h & 0xFFFF) / 65535f, 0.75f, 0.95f);
            }
        }
    }
}
