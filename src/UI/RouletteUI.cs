/*
 * Plays one timed roulette sequence per RouletteEvent. Play stores the event, resets the per-roll
 * flags, and precomputes the count labels and each wheel's final angle. Update runs every frame
 * and takes the elapsed time from the shared network clock minus the event's StartTime. It fires
 * each sound, camera shake and big message once as its threshold passes, with bool flags and tick
 * counters as one-shot guards. OnGUI redraws the whole panel from that same elapsed time, so
 * visuals and audio line up without stored animation state. Both stop once End passes or the run
 * leaves a level, which clears _evt.
 */
using UnityEngine;
using MonsterRoulette.Config;
using MonsterRoulette.Core;

namespace MonsterRoulette.UI
{
    /// <summary>
    /// The roulette UI: when a monster roll happens, a casino-style wheel-of-fortune spins.
    /// Spin A reveals the monster (spin B the second one on a Mega), the count wheel reveals how
    /// many, then a countdown reminds you to flee.
    /// Special rolls get the full megaphone treatment; Megas run two monster wheels.
    /// </summary>
    internal sealed class RouletteUI : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so the most recently awakened instance is the one other code reaches.
        /// </summary>
        public static RouletteUI Instance { get; private set; }

        private static readonly Color NeonCyan = new Color(0.2f, 0.95f, 1f);
        private static readonly Color NeonPink = new Color(1f, 0.25f, 0.75f);
        private static readonly Color AlarmRed = new Color(1f, 0.12f, 0.1f);
        private static readonly Color AlarmGold = new Color(1f, 0.78f, 0.15f);

        /// <summary>
        /// Null means no roll is active; Update and OnGUI both return early on null.
        /// </summary>
        private RouletteEvent _evt;
        private string[] _countLabels;
        private float _finalA, _finalB, _finalCount;
        /// <summary>
        /// One-shot guards so each alarm, clonk, reveal and spawn effect plays once per roll; Play
        /// resets them.
        /// </summary>
        private bool _alarmDone, _clonkA, _clonkB, _revealDone, _spawnDone;
        private int _beepsDone;
        /// <summary>
        /// Starts at int.MinValue so the first segment computed always differs from it and produces
        /// a tick.
        /// </summary>
        private int _lastTickA = int.MinValue;
        private int _lastTickB = int.MinValue;
        private int _lastTickCount = int.MinValue;
        /// <summary>
        /// Shared by all three wheels, so the 25 ms tick throttle limits their combined tick rate.
        /// </summary>
        private float _lastTickTime;
        /// <summary>
        /// Instance ID of the LevelGenerator seen last, or 0 when there is none; a change marks a
        /// new level.
        /// </summary>
        private int _levelId;

        // Styles & textures (lazily built so GUI.skin exists)
        private Texture2D _black, _red;
        private GUIStyle _title, _banner, _sub, _small, _number, _big, _countdown, _hubName;
        /// <summary>
        /// Scale the styles were last built for; EnsureStyles rebuilds them only when the scale
        /// differs.
        /// </summary>
        private float _styleScale = -1f;

        private void Awake()
        {
            // Textures are made once here and reused for every full-screen backdrop and flash.
            Instance = this;
            _black = Solid(Color.black);
            _red = Solid(new Color(0.9f, 0.02f, 0.02f));
        }

        /// <summary>Called by <see cref="Network.RouletteNetwork"/> when a roll begins.</summary>
        public void Play(RouletteEvent evt)
        {
            _evt = evt;
            // Clearing every guard lets a new Play replay all sounds, even if it arrives mid-roll.
            _alarmDone = _clonkA = _clonkB = _revealDone = _spawnDone = false;
            _beepsDone = 0;
            _lastTickA = _lastTickB = _lastTickCount = int.MinValue;

            _countLabels = new string[evt.CountSegments];
            // Segment i is labelled CountMin + i; for example, CountMin 2 with 5 segments gives
            // "2" to "6". This is why Count - CountMin is used as the segment index.
            for (int i = 0; i < _countLabels.Length; i++) _countLabels[i] = (evt.CountMin + i).ToString();

            int monsters = evt.MonsterLabels.Length;
            _finalA = WheelRenderer.FinalAngle(evt.MonsterIndex, monsters, evt.ExtraTurns, evt.JitterA);
            // Wheel B gets one more extra turn than A. A negative MonsterIndex2 is clamped to 0 so
            // the angle can still be computed.
            _finalB = WheelRenderer.FinalAngle(Mathf.Max(0, evt.MonsterIndex2), monsters, evt.ExtraTurns + 1, evt.JitterB);
            _finalCount = WheelRenderer.FinalAngle(evt.Count - evt.CountMin, evt.CountSegments, evt.ExtraTurns + 1, evt.JitterCount);

            PortraitCache.EnsureAll(evt.MonsterLabels);
        }

        private float Elapsed
        {
            get
            {
                if (_evt == null) return -1f;
                // Negative before StartTime, which callers treat as synchronized but not yet
                // started.
                return (float)(NetTime.Now - _evt.StartTime);
            }
        }

        private float AngleA(float t, out float speed)
        {
            return WheelRenderer.Angle(t, _evt.MonsterSpinStart, _evt.MonsterSpin, _finalA, _evt.MonsterLabels.Length, out speed);
        }

        private float AngleB(float t, out float speed)
        {
            // Wheel B spins SecondReelDelay longer than wheel A, so it stops and clonks after A.
            return WheelRenderer.Angle(t, _evt.MonsterSpinStart, _evt.MonsterSpin + RouletteEvent.SecondReelDelay, _finalB, _evt.MonsterLabels.Length, out speed);
        }

        private float AngleCount(float t, out float speed)
        {
            return WheelRenderer.Angle(t, _evt.CountSpinStart, _evt.CountSpin, _finalCount, _evt.CountSegments, out speed);
        }

        private void Update()
        {
            // Warm up the portrait cache step by step once the level is generated;
            // a new level restarts the queue.
            if (SemiFunc.RunIsLevel())
            {
                int levelId = LevelGenerator.Instance != null ? LevelGenerator.Instance.GetInstanceID() : 0;
                if (levelId != _levelId)
                {
                    _levelId = levelId;
                    // A different generator ID means a new level, so the warm-up queue starts
                    // over.
                    PortraitCache.ResetQueue();
                }
                if (LevelGenerator.Instance != null && LevelGenerator.Instance.Generated)
                    PortraitCache.WarmUpStep();
            }

            if (_evt == null) return;
            // Leaving the level cancels the roll outright; nothing further plays or draws.
            if (!SemiFunc.RunIsLevel()) { _evt = null; return; }
            float t = Elapsed;
            if (t < 0f) return; // synchronized but not started yet
            if (t > _evt.End) { _evt = null; return; }

            RouletteAudio audio = RouletteAudio.Instance;
            // Returning before any flag is set means the due sounds play on the first frame the
            // audio instance exists.
            if (audio == null) return;

            if (!_alarmDone) { _alarmDone = true; audio.Alarm(); if (_evt.IsSpecial) audio.MegaFanfare(); }

            int mCount = _evt.MonsterLabels.Length;
            // Wheels only tick while their spin window is open, so a stopped wheel stays silent.
            if (t >= _evt.MonsterSpinStart && t < _evt.MonsterAEnd) Tick(ref _lastTickA, AngleA(t, out _), mCount, false);
            if (_evt.Mega && t >= _evt.MonsterSpinStart && t < _evt.MonsterBEnd) Tick(ref _lastTickB, AngleB(t, out _), mCount, false);

            // The clonk fires on the first frame at or past the wheel's end time, even if frames
            // were skipped.
            if (!_clonkA && t >= _evt.MonsterAEnd) { _clonkA = true; audio.Clonk(); }
            if (_evt.Mega && !_clonkB && t >= _evt.MonsterBEnd) { _clonkB = true; audio.Clonk(); }

            if (t >= _evt.CountSpinStart && t < _evt.CountSpinEnd) Tick(ref _lastTickCount, AngleCount(t, out _), _evt.CountSegments, true);
            if (!_revealDone && t >= _evt.CountSpinEnd) { _revealDone = true; audio.Clonk(); audio.Reveal(); Shake(2.5f, 0.5f); }

            // Countdown beeps
            int due = Mathf.Clamp(Mathf.FloorToInt(t - _evt.CountdownStart) + 1, 0, Mathf.CeilToInt(_evt.Countdown));
            // Beeps due = floor(t - CountdownStart) + 1, clamped to 0..ceil(Countdown). With
            // CountdownStart 10 and Countdown 3, t = 9.5 gives 0, t = 10 gives 1 and t = 12.2
            // gives 3. The loop catches up if several seconds pass in one frame.
            while (_beepsDone < due) { _beepsDone++; audio.Beep(); }

            if (!_spawnDone && t >= _evt.SpawnAt)
            {
                _spawnDone = true;
                audio.Impact();
                audio.Horn();
                Shake(6f, 1.2f);
                SemiFunc.UIBigMessage(_evt.ResultText, "{:O}", 25f, Color.red, Color.white);
            }
        }

        private void Tick(ref int last, float angle, int segments, bool high)
        {
            // Segment index from the angle. With 8 segments of 45°, an angle of 100 gives 2.
            // Angles past 360 give larger indices, but only a change of index matters.
            int seg = Mathf.FloorToInt(angle / (360f / segments));
            if (seg == last) return;
            last = seg;
            // last is updated before the throttle, so a suppressed tick is skipped and never
            // replayed.
            if (Time.unscaledTime - _lastTickTime < 0.025f) return;
            _lastTickTime = Time.unscaledTime;
            if (high) RouletteAudio.Instance?.TickHigh();
            else RouletteAudio.Instance?.Tick();
        }

        private static void Shake(float strength, float time)
        {
            GameDirector director = GameDirector.instance;
            if (director == null) return;
            if (director.CameraShake != null) director.CameraShake.Shake(strength, time);
            // The impact shake uses 60% of the strength and lasts at most 0.4 s.
            if (director.CameraImpact != null) director.CameraImpact.Shake(strength * 0.6f, Mathf.Min(0.4f, time));
        }

        // ---- drawing -------------------------------------------------------------------

        private void OnGUI()
        {
            if (_evt == null) return;
            float t = Elapsed;
            // Outside the roll window nothing is drawn, matching the window in which Update acts.
            if (t < 0f || t > _evt.End) return;

            // Scale the UI with the screen height and the configured UI scale.
            float scale = Screen.height / 1080f * RouletteConfig.Current.uiScale;
            // Styles depend on GUI.skin, which is only usable inside OnGUI, so they are built
            // here.
            EnsureStyles(scale);

            // A very low depth puts this GUI in front of OnGUI layers with higher depth values.
            GUI.depth = -1000;
            float w = Screen.width, h = Screen.height;

            // Overall fade-in / fade-out
            float fade = t > _evt.SpawnAt ? 1f - Mathf.Clamp01((t - _evt.SpawnAt) / RouletteEvent.FadeOut) : 1f;
            // fade falls from 1 to 0 over FadeOut after SpawnAt. fadeIn ramps up over the first
            // 0.35 s (t = 0.175 gives 0.5) and is multiplied by fade, so every alpha uses both.
            float fadeIn = Mathf.Clamp01(t / 0.35f) * fade;

            float time = Time.unscaledTime;

            // Backdrop + flashes
            DrawFull(_black, 0.4f * fadeIn);
            // Red flashes decay linearly at the reveal and at spawn; overlapping flashes add
            // together.
            float flash = Flash(t, _evt.CountSpinEnd, 0.6f) + Flash(t, _evt.SpawnAt, 0.5f);
            if (flash > 0f) DrawFull(_red, 0.45f * flash);

            // Whole-panel shake (reveal + spawn)
            Matrix4x4 prevMatrix = GUI.matrix;
            // Up to 14 scaled pixels of jitter; Perlin noise maps each offset into ±shakePx. The
            // previous matrix is restored at the end of OnGUI.
            float shakePx = Mathf.Max(Flash(t, _evt.CountSpinEnd, 0.5f), Flash(t, _evt.SpawnAt, 0.4f)) * 14f * scale;
            if (shakePx > 0f)
                GUI.matrix = Matrix4x4.TRS(new Vector3((Mathf.PerlinNoise(time * 40f, 0f) - 0.5f) * 2f * shakePx,
                    (Mathf.PerlinNoise(0f, time * 40f) - 0.5f) * 2f * shakePx, 0f), Quaternion.identity, Vector3.one) * prevMatrix;

            // Throbbing neon frame around the panel
            float throb = 0.5f + 0.5f * Mathf.Sin(time * (_evt.IsSpecial ? 10f : 4f));
            // Special rolls throb faster, between red and gold; normal rolls blend only partway
            // from cyan toward pink.
            Color neon = _evt.IsSpecial ? Color.Lerp(AlarmRed, AlarmGold, throb) : Color.Lerp(NeonCyan, NeonPink, throb * 0.6f);
            neon.a = fadeIn;

            // ---- layout ----
            int columns = _evt.Mega ? 2 : 1;
            float wheelSize = 470f * scale;       // outer size of each roulette
            float countWheelSize = 330f * scale;  // the count roulette is a smidge smaller
            float gap = 46f * scale;
            float pad = 40f * scale;
            // With a Mega at scale 1 this is 470·2 + 330 + 46·2 = 1362 px.
            float wheelTotal = wheelSize * columns + countWheelSize + gap * columns;
            float minWidth = w * 0.96f - pad * 2f;
            if (wheelTotal > minWidth)             // never let it run off-screen (e.g. Megas)
            {
                // Wheels and gaps shrink by one factor while padding stays fixed. At 1280 px wide,
                // minWidth is 1148.8 and fit is about 0.843.
                float fit = minWidth / wheelTotal;
                wheelSize *= fit; countWheelSize *= fit; gap *= fit; wheelTotal = minWidth;
            }
            float titleH = 96f * scale;
            float labelH = 34f * scale;
            float nameH = 46f * scale;
            float footH = 100f * scale;
            float panelW = wheelTotal + pad * 2f;
            // The panel height still uses the unshrunk wheel height and fixed label heights.
            float panelH = titleH + labelH + wheelSize + nameH + footH;
            Rect panel = new Rect(w / 2f - panelW / 2f, h / 2f - panelH / 2f + 20f * scale, panelW, panelH);

            // Pop-in
            float popT = Mathf.Clamp01(t / Mathf.Max(0.3f, _evt.Intro));
            // EaseOutBack runs 0 to 1 with an overshoot past 1. The panel starts 120 scaled px
            // high, dips slightly below rest, then settles.
            float pop = EaseOutBack(popT);
            float offsetY = (1f - pop) * -120f * scale;
            panel.y += offsetY;

            // Mega or Extreme banner
            if (_evt.IsSpecial)
            {
                Color banner = Color.Lerp(AlarmRed, AlarmGold, throb);
                banner.a = fadeIn * (0.6f + 0.4f * throb);
                string hype = _evt.Mega ? "⚠ ACHTUNG: MEGA-CHALLENGE AKTIVIERT! ⚠" : "⚠ ACHTUNG: EXTREME COUNT AKTIVIERT! ⚠";
                SlotRenderer.TextWithShadow(new Rect(0f, panel.y - 76f * scale, w, 64f * scale), hype, _banner, banner, TextAnchor.MiddleCenter);
            }

            // The glassy casino cabinet
            SlotRenderer.GlassPanel(panel, neon, 30f * scale, _evt.IsSpecial ? 1.7f : 1f);

            SlotRenderer.TextWithShadow(new Rect(panel.x, panel.y + 14f * scale, panel.width, 70f * scale),
                "MONSTER ROULETTE", _title, neon, TextAnchor.MiddleCenter);

            // Wheels (spin A = monster, spin B = monster 2 for Megas, last = count)
            float cx = panel.x + pad;
            float labelY = panel.y + titleH;
            float wheelY = labelY + labelH;
            Color textCol = new Color(1f, 1f, 1f, 0.75f * fadeIn);
            Color gold = new Color(1f, 0.85f, 0.25f, fadeIn);

            // Wheel A pops in with no delay; wheel B follows 0.12 s later and the count wheel 0.24
            // s later.
            float popAt = WheelPop(t, 0f);
            float angleA = AngleA(t, out float speedA);
            DrawMonsterWheel(new Rect(cx, wheelY, wheelSize, wheelSize), popAt, _evt.Mega ? "MONSTER 1" : "MONSTER",
                labelY, labelH, nameH, angleA, speedA, t >= _evt.MonsterAEnd ? _evt.MonsterIndex : -1, fadeIn, textCol, gold);
            cx += wheelSize + gap;

            if (_evt.Mega)
            {
                float angleB = AngleB(t, out float speedB);
                DrawMonsterWheel(new Rect(cx, wheelY, wheelSize, wheelSize), WheelPop(t, 0.12f), "MONSTER 2",
                    labelY, labelH, nameH, angleB, speedB, t >= _evt.MonsterBEnd ? _evt.MonsterIndex2 : -1, fadeIn, textCol, gold);
                cx += wheelSize + gap;
            }

            // The count wheel
            bool countActive = t >= _evt.CountSpinStart;
            float countAlpha = fadeIn * (countActive ? 1f : 0.45f);
            // The count wheel is dimmed until its spin starts, then swells briefly by up to 6%.
            float countPop = WheelPop(t, 0.24f) * (countActive ? 1f + 0.06f * Flash(t, _evt.CountSpinStart, 0.4f) : 1f);
            // Vertically centred against the larger monster wheels.
            float countY = wheelY + (wheelSize - countWheelSize) / 2f;
            SlotRenderer.TextWithShadow(new Rect(cx, labelY, countWheelSize, labelH), "COUNT", _sub, textCol, TextAnchor.MiddleCenter);
            Rect countRect = Scaled(new Rect(cx, countY, countWheelSize, countWheelSize), countPop);
            float countSpeed = 0f;
            // Before its spin, the count wheel sits at angle 0 and its hub shows "?".
            float countAngle = countActive ? AngleCount(t, out countSpeed) : 0f;
            int countWinner = t >= _evt.CountSpinEnd ? (_evt.Count - _evt.CountMin) : -1;
            WheelRenderer.Draw(countRect, _countLabels, false, countAngle, countSpeed, countWinner, _evt.IsSpecial, countAlpha, _number, _small);
            DrawHubNumber(countRect, countActive ? _countLabels[WheelRenderer.SegmentAtPointer(countAngle, _evt.CountSegments)] : "?", countWinner >= 0, countAlpha);

            // ---- bottom panel: status lines ----
            Rect foot = new Rect(panel.x, wheelY + wheelSize + nameH, panel.width, footH - 10f * scale);
            // Status text switches on MonsterSpinEnd, not on either wheel's own end time.
            if (t < _evt.MonsterSpinEnd)
                SlotRenderer.TextWithShadow(foot, "Which monster is coming...?", _sub, new Color(1f, 1f, 1f, fadeIn), TextAnchor.MiddleCenter);
            else if (t < _evt.CountSpinEnd)
            {
                string chosen = _evt.Mega ? _evt.MonsterName + " + " + _evt.MonsterName2 : _evt.MonsterName;
                SlotRenderer.TextWithShadow(foot, chosen.ToUpperInvariant() + "! How many?", _sub, gold, TextAnchor.MiddleCenter);
            }
            else if (t < _evt.CountdownStart)
                SlotRenderer.TextWithShadow(foot, _evt.ResultText + "!", _big, new Color(1f, 0.3f, 0.2f, fadeIn), TextAnchor.MiddleCenter);
            else if (t < _evt.SpawnAt)
            {
                // For example, SpawnAt - t = 2.3 gives secondsLeft 3 and pulse 0.3. Within each
                // second, pulse falls from 1 to 0, so the number starts larger and half-white,
                // then shrinks toward red.
                int secondsLeft = Mathf.Max(1, Mathf.CeilToInt(_evt.SpawnAt - t));
                float pulse = _evt.SpawnAt - t - (secondsLeft - 1);
                Color cd = Color.Lerp(AlarmRed, Color.white, pulse * 0.5f);
                cd.a = fadeIn;
                // _countdown is shared, so its font size is enlarged only for this draw and then
                // restored.
                int baseSize = _countdown.fontSize;
                _countdown.fontSize = Mathf.RoundToInt(baseSize * (1f + 0.3f * pulse));
                SlotRenderer.TextWithShadow(foot, $"SPAWNING IN {secondsLeft}...", _countdown, cd, TextAnchor.MiddleCenter);
                _countdown.fontSize = baseSize;
            }
            else
                SlotRenderer.TextWithShadow(foot, "SURVIVE!", _big, new Color(1f, 0.2f, 0.15f, fadeIn), TextAnchor.MiddleCenter);

            // Restores the matrix the shake may have replaced, so later GUI code is not offset.
            GUI.matrix = prevMatrix;
        }

        private void DrawMonsterWheel(Rect rect, float pop, string label, float labelY, float labelH, float nameH,
            float angle, float speed, int winner, float alpha, Color labelCol, Color gold)
        {
            SlotRenderer.TextWithShadow(new Rect(rect.x, labelY, rect.width, labelH), label, _sub, labelCol, TextAnchor.MiddleCenter);
            Rect drawn = Scaled(rect, pop);
            WheelRenderer.Draw(drawn, _evt.MonsterLabels, true, angle, speed, winner, _evt.IsSpecial, alpha, _number, _small);

            // The name under the wheel follows the pointer segment. It flickers through names
            // while spinning and rests on the winner.
            string current = _evt.MonsterLabels[WheelRenderer.SegmentAtPointer(angle, _evt.MonsterLabels.Length)];
            float pSize = drawn.width * 0.27f;
            // The portrait bobs by up to 8% only after the winner is locked.
            float bob = winner >= 0 ? (1f + 0.08f * Mathf.Abs(Mathf.Sin(Time.unscaledTime * 4f))) : 1f;
            WheelRenderer.DrawPortrait(Scaled(new Rect(drawn.center.x - pSize / 2f, drawn.center.y - pSize / 2f, pSize, pSize), bob), current, alpha);

            // While the wheel is fast (speed over 300), the name is drawn dimmer so the blur reads
            // as motion.
            Color nameCol = winner >= 0 ? gold : new Color(1f, 1f, 1f, alpha * (speed > 300f ? 0.55f : 0.9f));
            SlotRenderer.TextWithShadow(new Rect(rect.x - 20f, rect.yMax + 4f, rect.width + 40f, nameH),
                current.ToUpperInvariant(), _hubName, nameCol, TextAnchor.MiddleCenter);
        }

        private void DrawHubNumber(Rect wheel, string text, bool locked, float alpha)
        {
            float hubSize = wheel.width * 0.3f;
            Rect hub = new Rect(wheel.center.x - hubSize / 2f, wheel.center.y - hubSize / 2f, hubSize, hubSize);
            int baseSize = _big.fontSize;
            // Temporarily sizes the shared _big style to 55% of the hub so the number fits; it is
            // restored afterwards.
            _big.fontSize = Mathf.RoundToInt(hubSize * 0.55f);
            SlotRenderer.TextWithShadow(hub, text, _big,
                locked ? new Color(1f, 0.85f, 0.25f, alpha) : new Color(1f, 1f, 1f, alpha), TextAnchor.MiddleCenter);
            _big.fontSize = baseSize;
        }

        private float WheelPop(float t, float delay)
        {
            // The intro length is floored at 0.3 s so a short or zero Intro cannot divide by zero
            // or snap.
            return EaseOutBack(Mathf.Clamp01((t - delay) / Mathf.Max(0.3f, _evt.Intro * 0.8f)));
        }

        private static float EaseOutBack(float u)
        {
            // The usual back-ease constant; it peaks at roughly 10% overshoot before returning to
            // 1.
            const float s = 1.70158f;
            float a = u - 1f;
            return 1f + (s + 1f) * a * a * a + s * a * a;
        }

        private static Rect Scaled(Rect r, float s)
        {
            // Clamped so a pop of zero or below still gives a tiny positive rect, not a flipped
            // one.
            s = Mathf.Max(0.01f, s);
            return new Rect(r.center.x - r.width * s / 2f, r.center.y - r.height * s / 2f, r.width * s, r.height * s);
        }

        private static float Flash(float t, float at, float duration)
        {
            // Linear decay from 1 to 0. With at = 5 and duration 0.6, t = 5.3 gives 0.5.
            if (t < at || t > at + duration) return 0f;
            return 1f - (t - at) / duration;
        }

        private static void DrawFull(Texture2D tex, float alpha)
        {
            // Skips the draw when invisible and restores GUI.color so later draws are untinted.
            if (alpha <= 0f) return;
            Color prev = GUI.color;
            GUI.color = new Color(1f, 1f, 1f, alpha);
            GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), tex);
            GUI.color = prev;
        }

        private void EnsureStyles(float scale)
        {
            GUIStyle Make(int size)
            {
                // Each style copies the skin label; font sizes scale but never go below 10.
                return new GUIStyle(GUI.skin.label)
                {
                    fontSize = Mathf.Max(10, Mathf.RoundToInt(size * scale)),
                    fontStyle = FontStyle.Bold,
                    alignment = TextAnchor.MiddleCenter,
                    wordWrap = false,
                    clipping = TextClipping.Overflow,
                    normal = { textColor = Color.white }
                };
            }

            // Rebuilds styles only when none exist or the scale has changed, for example after a
            // resolution or uiScale change.
            if (_title != null && Mathf.Approximately(scale, _styleScale)) return;
            _styleScale = scale;
            _title = Make(56);
            _banner = Make(44);
            _sub = Make(24);
            _small = Make(15);
            _number = Make(30);
            _big = Make(52);
            _countdown = Make(58);
            _hubName = Make(32);
        }

        private static Texture2D Solid(Color c)
        {
            // HideAndDontSave keeps these 1×1 textures out of the hierarchy, out of saves, and
            // safe from unused-asset unloading.
            Texture2D tex = new Texture2D(1, 1, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave };
            tex.SetPixel(0, 0, c);
            tex.Apply();
            return tex;
        }
    }
}
