// Stand-in for the Unity engine's sound (UnityEngine): clips keep their samples, and a source records each
// clip it plays instead of sending it to a sound card.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private float[] _samples;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, _samples = new float[lengthSamples * channels] };

        public bool SetData(float[] data, int offsetSamples)
        {
            Array.Copy(data, 0, _samples, offsetSamples, Math.Min(data.Length, _samples.Length - offsetSamples));
            return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        /// <summary>Every clip played, with its volume, oldest first.</summary>
        public static readonly List<(string Clip, float Volume)> Played = new List<(string, float)>();

        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public bool ignoreListenerPause { get; set; }

        public void PlayOneShot(AudioClip clip, float volumeScale) => Played.Add((clip.name, volumeScale));
    }
}
