/*
 * Draws the roulette wheel with Unity's immediate-mode GUI and holds the spin math. FinalAngle
 * picks a resting angle for a segment, Angle turns time into the current angle and speed, and
 * SegmentAtPointer maps an angle back to a segment. All three assume that segment i spans i to i+1
 * segment widths clockwise from the top, as the built texture does. Draw rotates a cached wheel
 * texture by that angle and places bulbs, labels and a swinging pointer on top.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MonsterRoulette.UI
{
    internal static class WheelRenderer
    {
        const int TexSize = 768;

        /// <summary>
        /// Keyed by wheel kind and segment count, e.g. "m8" for an eight-segment monster wheel, so
        /// each size is built only once.
        /// </summary>
        static readonly Dictionary<string, Texture2D> Cache = new Dictionary<string, Texture2D>();

        static readonly Color[] MonsterPalette =
        {
            new Color(0.55f, 0.05f, 0.08f),
            new Color(0.10f, 0.09f, 0.13f),
            new Color(0.30f, 0.07f, 0.35f)
        };
        static readonly Color[] CountPalette =
        {
            new Color(0.85f, 0.58f, 0.06f),
            new Color(0.12f, 0.11f, 0.14f),
            new Color(0.70f, 0.25f, 0.05f)
        };

        static Texture2D _pointer;
        static Texture2D Pointer
        {
            get
            {
                if (_pointer) return _pointer;
                var t = new Texture2D(64, 84, TextureFormat.RGBA32, false);
                t.filterMode = FilterMode.Bilinear;
                t.hideFlags = HideFlags.HideAndDontSave;
                var px = new Color32[64 * 84];
                for (int y = 0; y < 84; y++)
                for (int x = 0; x < 64; x++)
                {
                    // downward pointing triangle
                    float h = (y / 84f) * 32f;
                    float dx = Mathf.Abs(x - 31.5f);
                    // tri is positive inside a triangle whose half-width grows from 0 at row 0 to
                    // about 32 at the top row, and circ is positive inside a circle of radius
                    // 19.2. a keeps whichever of the two the pixel lies deeper in, and alpha falls
                    // to 0 one unit outside the shape.
                    float tri = h - dx;
                    float dot = Vector2.Distance(new Vector2(x, y), new Vector2(31.5f, 63.52f));
                    float circ = 19.2f - dot;
                    float a = Mathf.Max(tri, circ);
                    Color c = a > 4f ? Color.white : new Color(0.15f, 0.12f, 0.10f);
                    if (dot < 6.4f) c = new Color(0.85f, 0.66f, 0.22f);
                    c.a = Mathf.Clamp01(a + 1f);
                    px[y * 64 + x] = c;
                }
                t.SetPixels32(px);
                t.Apply();
                _pointer = t;
                return t;
            }
        }

        /// <summary>Angle that puts the pointer on segment <paramref name="index"/>, plus whole spins.</summary>
        public static float FinalAngle(int index, int segments, int extraTurns, float jitter)
        {
            // Rotating by 360 minus the segment's middle brings that middle under the pointer.
            // jitter keeps the index only while it stays strictly between -0.5 and 0.5. Example: 8
            // segments, index 2, 5 turns and no jitter give 1800 + 360 - 112.5 = 2047.5, and
            // SegmentAtPointer(2047.5, 8) returns 2.
            float seg = 360f / segments;
            return extraTurns * 360f + (360f - seg * (index + 0.5f)) + jitter * seg;
        }

        /// <summary>
        /// Fast spin that eases out, followed by a small backlash when the pointer lands.
        /// </summary>
        public static float Angle(float t, float start, float duration, float final, int segments, out float speed)
        {
            const float settle = 0.45f;
            float k = (t - start) / duration;
            if (k <= 0f) { speed = 0f; return 0f; }
            if (k < 1f)
            {
                // Ease-out quartic: the angle is final*(1-(1-k)^4), and speed is its time
                // derivative 4*final*(1-k)^3/duration. Speed starts at 4*final/duration and
                // reaches zero exactly at the end.
                float u = 1f - k;
                speed = final * 4f * u * u * u / duration;
                return final * (1f - u * u * u * u);
            }
            speed = 0f;
            // After the spin comes a 0.45 second settle that dips back and returns to final.
            // Halfway through, the offset is 0.08*seg*0.75, which is 2.7 degrees on an 8-segment
            // wheel. Speed stays zero during the settle.
            float settled = (t - start - duration) / settle;
            if (settled >= 1f) return final;
            float seg = 360f / segments;
            return final - 0.08f * seg * Mathf.Sin(settled * Mathf.PI) * (1f - 0.5f * settled);
        }

        /// <summary>Which segment is under the fixed pointer (at angle 0) for a given wheel angle.</summary>
        public static int SegmentAtPointer(float angle, int segments)
        {
            float seg = 360f / segments;
            // The wheel turns clockwise by angle, so the pointer reads the wheel at -angle. Repeat
            // folds this into 0..360, and the clamp catches rounding at the upper edge.
            float a = Mathf.Repeat(-angle, 360f);
            return Mathf.Clamp(Mathf.FloorToInt(a / seg), 0, segments - 1);
        }

        public static void Draw(Rect rect, string[] items, bool portraits, float angle, float speed,
            int winner, bool special, float alpha, GUIStyle numberStyle, GUIStyle smallStyle)
        {
            int n = items.Length;
            var c = rect.center;
            float r = rect.width / 2f;
            float seg = 360f / n;
            float time = Time.unscaledTime;

            // soft halo behind
            var old = GUI.matrix;
            SlotRenderer.RoundedRect(new Rect(c.x - r * 1.06f, c.y - r * 1.02f, r * 2.12f, r * 2.12f),
                new Color(0f, 0f, 0f, 0.45f * alpha), r * 1.06f);

            var prevColor = GUI.color;
            GUI.color = new Color(1f, 1f, 1f, alpha);
            // Only the wheel texture is drawn under the rotation, and the matrix and color are
            // restored at once. The bulbs, labels and pointer place themselves with sin and cos.
            GUIUtility.RotateAroundPivot(angle, c);
            GUI.DrawTexture(rect, GetWheel(n, !portraits));
            GUI.matrix = old;
            GUI.color = prevColor;

            // light up: twinkling bulbs around the rim
            const int bulbs = 28;
            float rimR = r * 0.955f;
            float bulbR = Mathf.Max(5f, r * 0.045f);
            int blink = Mathf.FloorToInt(time * (special ? 16f : 9f));
            for (int i = 0; i < bulbs; i++)
            {
                float a = ((float)i / bulbs * 360f + angle) * Mathf.Deg2Rad;
                // With a winner, every bulb flashes together and switches every sixth of a second.
                // Otherwise every third bulb is lit, offset by blink, so the lit set chases around
                // the rim.
                bool lit = winner >= 0 ? Mathf.FloorToInt(time * 6f) % 2 == 0 : (i + blink) % 3 == 0;
                Color col = special
                    ? (i % 2 == 0 ? new Color(1f, 0.25f, 0.15f) : new Color(1f, 0.85f, 0.25f))
                    : new Color(1f, 0.92f, 0.6f);
                Color onC = lit ? col : new Color(0.35f, 0.28f, 0.18f);
                onC.a = alpha;
                var p = new Vector2(c.x + Mathf.Sin(a) * rimR, c.y - Mathf.Cos(a) * rimR);
                if (lit)
                    SlotRenderer.RoundedRect(new Rect(p.x - bulbR, p.y - bulbR, bulbR * 2f, bulbR * 2f),
                        new Color(col.r, col.g, col.b, 0.25f * alpha), bulbR);
                SlotRenderer.RoundedRect(new Rect(p.x - bulbR / 2f, p.y - bulbR / 2f, bulbR, bulbR), onC, bulbR / 2f);
            }

            // labels, two lines around the center circle
            float innerR = r * (portraits ? 0.66f : 0.70f);
            // slotPx is the chord of one segment at innerR, shrunk to 86 percent and clamped
            // between 8 and 30 percent of r. Twenty segments on a portrait wheel give
            // 2*0.66r*sin(9°)*0.86 ≈ 0.178r, while 8 segments reach the 0.30r cap.
            float slotPx = Mathf.Clamp(2f * innerR * Mathf.Sin(seg * 0.5f * Mathf.Deg2Rad) * 0.86f,
                r * 0.08f, r * 0.30f);
            // labels get fuzzy when the wheel is spinning fast
            float fuzz = Mathf.Clamp01((speed - 250f) / 900f);
            // fuzz climbs from 0 at 250 degrees per second to 1 at 1150 and fades the labels by up
            // to 45 percent.
            for (int i = 0; i < n; i++)
            {
                float a = (angle + seg * (i + 0.5f)) * Mathf.Deg2Rad;
                var center = new Vector2(c.x + Mathf.Sin(a) * innerR, c.y - Mathf.Cos(a) * innerR);
                bool isWinner = i == winner;
                // The winner pulses between 1 and 1.18 times its size on top of a 1.25 scale; once
                // there is a winner, the other labels drop to 45 percent alpha.
                float pulse = isWinner ? 1f + 0.18f * Mathf.Abs(Mathf.Sin(time * 5f)) : 1f;
                float sp = slotPx * pulse * (isWinner ? 1.25f : 1f);
                var rr = new Rect(center.x - sp / 2f, center.y - sp / 2f, sp, sp);
                float la = alpha * (1f - 0.45f * fuzz) * (winner >= 0 && !isWinner ? 0.45f : 1f);
                if (isWinner)
                {
                    var glow = special
                        ? new Color(1f, 0.3f, 0.15f, 0.55f * alpha)
                        : new Color(1f, 0.85f, 0.25f, 0.55f * alpha);
                    float g = sp * 0.22f;
                    SlotRenderer.RoundedRect(new Rect(rr.x - g, rr.y - g, rr.width + g * 2f, rr.height + g * 2f),
                        glow, (sp + g * 2f) / 2f);
                }
                if (portraits)
                    DrawPortrait(rr, items[i], la);
                else
                {
                    // a wheel can have many segments: the number must fit inside its own slot
                    int prev = numberStyle.fontSize;
                    numberStyle.fontSize = Mathf.Max(10, Mathf.RoundToInt(sp * 0.62f));
                    SlotRenderer.TextWithShadow(rr, items[i], numberStyle,
                        isWinner ? new Color(1f, 0.9f, 0.3f, la) : new Color(1f, 1f, 1f, la), TextAnchor.MiddleCenter);
                    numberStyle.fontSize = prev;
                }
                // names of each monster outside its portrait, only when few and fuzz is down
                if (portraits && n <= 14 && fuzz < 0.3f)
                {
                    float outer = r * 0.86f;
                    var p = new Vector2(c.x + Mathf.Sin(a) * outer, c.y - Mathf.Cos(a) * outer);
                    // Names sit on a ring at 0.86r; fuzz below 0.3 means the wheel turns slower
                    // than 520 degrees per second.
                    SlotRenderer.TextWithShadow(new Rect(p.x - r * 0.2f, p.y - 10f, r * 0.4f, 20f),
                        items[i].ToUpperInvariant(), smallStyle, new Color(1f, 1f, 1f, la * 0.9f), TextAnchor.MiddleCenter);
                }
            }

            // the pointer at the top is kicked aside by each segment it passes, harder the faster the wheel turns
            float segPos = Mathf.Repeat(angle / seg, 1f);
            // segPos is how far through the current segment the wheel has turned; the kick is full
            // as a boundary passes and falls linearly to zero over the first 30 percent.
            float kick = segPos < 0.3f ? 1f - segPos / 0.3f : 0f;
            // Strength runs from 0.3 when slow to 1 at 400 degrees per second, for a tilt of up to
            // 28 degrees: speed 200 with segPos 0.15 gives 0.5*28*0.65 = 9.1 degrees.
            float kickStrength = Mathf.Clamp01(speed / 400f) * 0.7f + 0.3f;
            float pinA = speed > 1f ? kick * 28f * kickStrength : 0f;
            float pinWidth = r * 0.20f, pinH = pinWidth * 1.3f;
            float rimTop = rect.y; // the rim touches the top of the rect
            // The pivot sits 35 percent of the pointer's height above the rim, and the texture
            // hangs down from it, so the tip overlaps the wheel.
            var pinPivot = new Vector2(c.x, rimTop - pinH * 0.35f);

            GUIUtility.RotateAroundPivot(pinA, pinPivot);
            Color lc = special
                ? Color.Lerp(new Color(1f, 0.25f, 0.15f), new Color(1f, 0.85f, 0.25f), 0.5f + 0.5f * Mathf.Sin(time * 10f))
                : Color.white;
            GUI.color = new Color(lc.r, lc.g, lc.b, alpha);
            GUI.DrawTexture(new Rect(pinPivot.x - pinWidth / 2f, pinPivot.y, pinWidth, pinH), Pointer);
            GUI.color = prevColor;
            GUI.matrix = old;
        }

        public static void DrawPortrait(Rect r, string name, float alpha)
        {
            var tex = PortraitCache.Get(name);
            if (!tex)
            {
                SlotRenderer.Portrait(r, name, alpha);
                return;
            }
            SlotRenderer.RoundedRect(r, new Color(0.02f, 0.02f, 0.04f, 0.75f * alpha), r.width / 2f);
            var prev = GUI.color;
            GUI.color = new Color(1f, 1f, 1f, alpha);
            GUI.DrawTexture(r, tex, ScaleMode.ScaleToFit, true);
            GUI.color = prev;
            SlotRenderer.RoundedBorder(r, new Color(1f, 0.85f, 0.4f, 0.8f * alpha),
                Mathf.Max(1.5f, r.width * 0.03f), r.width / 2f);
        }

        static Texture2D GetWheel(int segments, bool countWheel)
        {
            string key = (countWheel ? "c" : "m") + segments;
            if (Cache.TryGetValue(key, out var tex) && tex) return tex;
            tex = BuildWheel(segments, countWheel ? CountPalette : MonsterPalette);
            Cache[key] = tex;
            return tex;
        }

        static Texture2D BuildWheel(int segments, Color[] palette)
        {
            var tex = new Texture2D(TexSize, TexSize, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;
            tex.hideFlags = HideFlags.HideAndDontSave;
            var px = new Color32[TexSize * TexSize];

            // In pixels, outer is 383, the rim starts at about 348.5, the segment disc ends near
            // 338.1 and the hub radius is about 114.9.
            float cx = (TexSize - 1) / 2f, cy = cx;
            float outer = TexSize / 2f - 1f;
            float rimIn = outer * 0.91f, discOut = rimIn * 0.97f, hubR = outer * 0.30f;
            float seg = 360f / segments;
            var gold = new Color(0.85f, 0.66f, 0.22f);
            var goldDark = new Color(0.45f, 0.32f, 0.08f);
            var segLine = new Color(0.9f, 0.75f, 0.35f);

            for (int y = 0; y < TexSize; y++)
            for (int x = 0; x < TexSize; x++)
            {
                float dx = x - cx, dy = y - cy;
                float dist = Mathf.Sqrt(dx * dx + dy * dy);
                var col = new Color32(0, 0, 0, 0);
                if (dist > outer + 1f) { px[y * TexSize + x] = col; continue; }

                Color c;
                if (dist > rimIn)
                {
                    // golden rim, brightest in the middle
                    float t = Mathf.PingPong((dist - rimIn) / (outer - rimIn) * 2f, 1f);
                    c = Color.Lerp(goldDark, gold, t);
                }
                else if (dist > discOut)
                    c = goldDark;
                else if (dist < hubR)
                {
                    // center medal
                    c = dist > hubR - 8f ? gold : new Color(0.05f, 0.04f, 0.07f);
                }
                else
                {
                    float a = Mathf.Atan2(dx, dy) * Mathf.Rad2Deg; // 0 = up, clockwise
                    if (a < 0) a += 360f;
                    int si = Mathf.Min((int)(a / seg), segments - 1);
                    c = palette[si % palette.Length];
                    // When the segment count leaves a remainder of 1 over the palette size, the
                    // last segment would match the first, so it takes the second color: with 7
                    // segments the order becomes 0,1,2,0,1,2,1.
                    if (segments % palette.Length == 1 && si == segments - 1) c = palette[1]; // avoid a red-red seam
                    // thin gold separator between segments
                    float gap = Mathf.Min(a - si * seg, (si + 1) * seg - a) * Mathf.Deg2Rad * dist;
                    // gap is the arc length in pixels to the nearest segment edge, so separators
                    // stay 5 pixels wide at every distance from the hub.
                    if (gap < 2.5f)
                        c = segLine;
                    else
                    {
                        // a bevel: light at the outside, dark toward the hub
                        float bt = (dist - hubR) / (discOut - hubR);
                        // bt runs from 0 at the hub to 1 at the disc edge. The color rises from 55
                        // percent brightness to full by bt 0.625, and a grey gloss of up to 0.12
                        // peaks at bt 0.55.
                        float gloss = 0.12f * Mathf.Clamp01(1f - Mathf.Abs(bt - 0.55f) * 3f);
                        c = Color.Lerp(c * 0.55f, c, Mathf.Clamp01(bt * 1.6f)) + new Color(gloss, gloss, gloss, 0f);
                    }
                }
                c.a = Mathf.Clamp01(outer + 1f - dist);
                px[y * TexSize + x] = c;
            }

            tex.SetPixels32(px);
            tex.Apply();
            return tex;
        }
    }
}
