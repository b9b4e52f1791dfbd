// Stand-in for the Unity engine's audio and for Steam Audio (not the engine): nothing is heard; the
// host reads which clips each source played.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }
        /// <summary>Host side: a clip of the given name and length in seconds.</summary>
        public static AudioClip Create(string name, float length) => new AudioClip { name = name, length = length };
    }

    public enum AudioRolloffMode { Logarithmic, Linear }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f, spatialBlend, minDistance = 1f, maxDistance = 500f;
        public bool loop, spatialize, playOnAwake = true;
        public AudioRolloffMode rolloffMode;
        public Audio.AudioMixerGroup outputAudioMixerGroup;
        /// <summary>Host side: every clip played, by Play or PlayOneShot, in order.</summary>
        [NonSerialized] public readonly List<AudioClip> played = new List<AudioClip>();
        [NonSerialized] bool playing;
        [NonSerialized] float playStart;

        /// <summary>While the clip plays, or for good while it loops.</summary>
        public bool isPlaying => playing && clip != null && (loop || Time.time - playStart < clip.length);

        public void Play()
        {
            if (clip == null) return;
            playing = true;
            playStart = Time.time;
            played.Add(clip);
        }

        public void Stop() => playing = false;
        public void PlayOneShot(AudioClip oneShot, float volumeScale = 1f) => played.Add(oneShot);
    }

    public class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency = 5000f;
    }

    public class AudioReverbFilter : Behaviour { }
}

namespace UnityEngine.Audio
{
    public sealed class AudioMixer : Object
    {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        public bool SetFloat(string name, float value) { parameters[name] = value; return true; }
        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
    }

    public sealed class AudioMixerGroup : Object { }
}

namespace SteamAudio
{
    public class SteamAudioSource : UnityEngine.MonoBehaviour
    {
        public float directMixLevel = 1f;
    }
}
