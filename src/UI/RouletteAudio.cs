/*
 * Synthesises each sound once in Awake by evaluating a formula per sample into a mono 44.1 kHz
 * AudioClip. The public methods play these clips through one non-positional AudioSource on the
 * same object. PlayOneShot lets sounds overlap, and each is scaled by the configured volume.
 */
using System;
using MonsterRoulette.Config;
using UnityEngine;

namespace MonsterRoulette.UI
{
    /// <summary>All roulette sounds are synthesised at runtime (no asset files):
    /// horn, ticks, reveal ding, heavy thump, alarm, clonk, beep and fanfare.</summary>
    internal sealed class RouletteAudio : MonoBehaviour
    {
        private const int Rate = 44100;
        private AudioSource _source;
        private AudioClip _horn, _tick, _reveal, _impact, _alarm, _clonk, _beep, _fanfare;
        private AudioClip _tickHigh;
        public static RouletteAudio Instance { get; private set; }

        private void Awake()
        {
            // Each Awake overwrites Instance, so the most recent component wins.
            Instance = this;
            _source = gameObject.AddComponent<AudioSource>();
            _source.playOnAwake = false;
            // A spatialBlend of 0 makes playback 2D with no distance falloff; ignoreListenerPause
            // keeps sounds playing while the AudioListener is paused.
            _source.spatialBlend = 0f;
            _source.ignoreListenerPause = true;

            // Two detuned low voices with vibrato = menacing horn.
            _horn = Make("mr_horn", 2.4f, delegate(float t, float d)
            {
                // Harmonics 1 to 5 at 1/h² of two voices, 73.4 and 77.8 Hz, which beat at 4.4 Hz.
                // The peak sum is about 1.46 × 1.7 ≈ 2.49, and × 0.22 × 1.06 ≈ 0.58, so the result
                // stays under the clamp.
                float v = 0f;
                for (int h = 1; h <= 5; h++)
                {
                    float coef = 1f / (h * h);
                    v += coef * Mathf.Sin(2f * Mathf.PI * 73.4f * h * t);
                    v += coef * 0.7f * Mathf.Sin(2f * Mathf.PI * 77.8f * h * t);
                }
                float vib = 1f + 0.06f * Mathf.Sin(2f * Mathf.PI * 5f * t);
                return v * 0.22f * vib * Envelope(t, d, 0.6f, 1.0f);
            });
            _tick = Make("mr_tick", 0.05f, delegate(float t, float d)
            {
                // A 620 Hz ping plus a short noise burst; by the end at 0.05 s the ping has
                // decayed to e^-3.5 ≈ 3% of its start.
                return Mathf.Sin(2f * Mathf.PI * 620f * t) * 0.18f * Mathf.Exp(-t * 70f) +
                       (UnityEngine.Random.value * 2f - 1f) * 0.03f * Mathf.Exp(-t * 200f);
            });
            _reveal = Make("mr_reveal", 1.6f, delegate(float t, float d)
            {
                // Fundamental with its octave and a faster-decaying upper partial; Clamp01(t /
                // 0.01f) is a 10 ms fade-in that avoids a click at the start.
                return (Mathf.Sin(2f * Mathf.PI * 293.7f * t) + 0.5f * Mathf.Sin(2f * Mathf.PI * 587.3f * t) * Mathf.Exp(-t * 2f) +
                        0.25f * Mathf.Sin(2f * Mathf.PI * 880f * t) * Mathf.Exp(-t * 4f)) *
                       0.16f * Mathf.Exp(-t * 2.2f) * Mathf.Clamp01(t / 0.01f);
            });
            _impact = Make("mr_impact", 1.8f, delegate(float t, float d)
            {
                // Frequency slides linearly from 60 to 32 Hz over the clip's length.
                float f = Mathf.Lerp(60f, 32f, t / d);
                float thump = Mathf.Sin(2f * Mathf.PI * f * t) + (UnityEngine.Random.value * 2f - 1f) * 0.12f * Mathf.Exp(-t * 8f);
                return thump * 0.42f * Mathf.Exp(-t * 1.8f) * Mathf.Clamp01(t / 0.02f);
            });

            // Classic two-tone alarm siren (high / low blocks).
            _alarm = Make("mr_alarm", 1.5f, delegate(float t, float d)
            {
                // Alternates 660 and 880 Hz in 0.19 s blocks. The gate rises over 10 ms, stays
                // full until 0.14 s, and is zero from 0.17 s, leaving a 20 ms gap; the final
                // factor fades the last 0.3 s.
                float f = ((int)(t / 0.19f) % 2 == 0) ? 660f : 880f;
                float local = t % 0.19f;
                float gate = Mathf.Clamp01(local / 0.01f) * Mathf.Clamp01((0.17f - local) / 0.03f);
                float sq = Mathf.Sin(2f * Mathf.PI * f * t) * 0.7f;
                sq += Mathf.Sign(Mathf.Sin(2f * Mathf.PI * f * t)) * 0.12f; // extra square warmth
                return sq * 0.16f * gate * Mathf.Clamp01((d - t) / 0.3f);
            });

            // Heavy metallic clonk: click + low thud + ring.
            _clonk = Make("mr_clonk", 0.45f, delegate(float t, float d)
            {
                float click = Mathf.Sin(2f * Mathf.PI * 95f * t) * 0.55f * Mathf.Exp(-t * 28f);
                float ring = (Mathf.Sin(2f * Mathf.PI * 1250f * t) + 0.6f * Mathf.Sin(2f * Mathf.PI * 1830f * t)) * 0.12f * Mathf.Exp(-t * 18f);
                float noise = (UnityEngine.Random.value * 2f - 1f) * 0.25f * Mathf.Exp(-t * 120f);
                return click + ring + noise;
            });

            // Higher click tick.
            _tickHigh = Make("mr_tick_high", 0.035f, delegate(float t, float d)
            {
                return Mathf.Sin(2f * Mathf.PI * 1150f * t) * 0.16f * Mathf.Exp(-t * 110f);
            });

            // Short high beep.
            _beep = Make("mr_beep", 0.22f, delegate(float t, float d)
            {
                // A 988 Hz tone with a 5 ms attack and a 60 ms linear release at the end.
                return Mathf.Sin(2f * Mathf.PI * 988f * t) * 0.18f *
                       Mathf.Clamp01(t / 0.005f) * Mathf.Clamp01((d - t) / 0.06f);
            });

            // Short descending fanfare.
            _fanfare = Make("mr_fanfare", 1.6f, delegate(float t, float d)
            {
                float[] notes = { 587.3f, 466.2f, 392f, 293.7f };
                // Each note lasts 0.22 s and the index is capped at 3, so the last note holds for
                // the remaining ≈ 0.94 s with slower decay; at t = 0.5 s the index is 2 (392 Hz)
                // and local is 0.06.
                int idx = Mathf.Min(3, (int)(t / 0.22f));
                float local = t - idx * 0.22f;
                float f = notes[idx];
                float env = Mathf.Exp(-local * (idx == 3 ? 1.5f : 5f)) * Mathf.Clamp01(local / 0.01f);
                return (Mathf.Sin(2f * Mathf.PI * f * t) + 0.4f * Mathf.Sin(2f * Mathf.PI * 2f * f * t)) * 0.14f * env;
            });
        }

        public void Horn() { Play(_horn, 1f); }
        public void Alarm() { Play(_alarm, 1f); }
        public void Clonk() { Play(_clonk, 1f); }
        /// <summary>
        /// Ticks play at 0.6 of full volume because they repeat often.
        /// </summary>
        public void TickHigh() { Play(_tickHigh, 0.6f); }
        public void Beep() { Play(_beep, 1f); }
        public void MegaFanfare() { Play(_fanfare, 1f); }
        public void Tick() { Play(_tick, 0.6f); }
        public void Reveal() { Play(_reveal, 1f); }
        public void Impact() { Play(_impact, 1f); }

        private void Play(AudioClip clip, float volume)
        {
            if (clip == null || _source == null)
                return;
            // The final volume is the per-sound volume times the configured soundVolume, e.g. 0.6
            // × 0.5 = 0.3 for a tick; RouletteConfig.Current must already be set.
            _source.PlayOneShot(clip, volume * RouletteConfig.Current.soundVolume);
        }

        /// <summary>
        /// Linear ramp up over attack seconds, then a linear ramp down over the last release
        /// seconds. For the horn (2.4 s, 0.6, 1.0), t = 0.3 gives 0.5 and t = 2.0 gives 0.4.
        /// </summary>
        private static float Envelope(float t, float d, float attack, float release)
        {
            if (t < attack)
                return t / attack;
            if (t > d - release)
                return Mathf.Clamp01((d - t) / release);
            return 1f;
        }

        /// <summary>wave(timeSec, lengthSec) -> sample, clamped to -1..1.</summary>
        private static AudioClip Make(string name, float seconds, Func<float, float, float> wave)
        {
            // The sample count is rounded up, e.g. 0.05 s gives 2205 samples.
            int n = Mathf.CeilToInt(seconds * Rate);
            float[] samples = new float[n];
            for (int i = 0; i < n; i++)
                samples[i] = Mathf.Clamp(wave(i / (float)Rate, seconds), -1f, 1f);
            // One channel, not streamed, so SetData can fill the whole clip at once.
            AudioClip clip = AudioClip.Create(name, n, 1, Rate, false);
            clip.SetData(samples, 0);
            clip.hideFlags = HideFlags.HideAndDontSave;
            return clip;
        }
    }
}
