// Stand-in for Unity's audio: AudioSource, AudioClip (blank placeholder clips with a name and a length),
// AudioListener and AudioMixerGroup. Nothing is heard: a source plays for its clip's length over its pitch.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioListener : Behaviour { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float spatialBlend { get; set; }
        public int priority { get; set; } = 128;
        public float dopplerLevel { get; set; } = 1f;
        public bool playOnAwake { get; set; } = true;
        public bool loop { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        private float EndTime = -1f;

        /// <summary>Host side: raised when a source starts playing its clip.</summary>
        public static event Action<AudioSource> PlayStarted;

        public bool isPlaying => isActiveAndEnabled && Time.time < EndTime;

        public void Play()
        {
            if (!isActiveAndEnabled || clip == null) return;
            EndTime = Time.time + clip.length / Mathf.Max(Mathf.Abs(pitch), 0.01f);
            PlayStarted?.Invoke(this);
        }

        public void Stop() => EndTime = -1f;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}
