/*
 * An editor-created asset describing one sound: the clips to choose from, volume and pitch ranges,
 * and fixed spatial, priority, doppler and mixer settings that an emitter copies onto its
 * AudioSource. Its getters randomize on every call, and clip choice remembers the last index so
 * that, with three or more clips, the same clip is not picked twice in a row.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace Belvovan.Audio {
    [CreateAssetMenu(fileName = "Sound Cue", menuName = "Belvovan/Audio/Sound Cue")]
    public class JHSoundCue : ScriptableObject {
        [field: SerializeField] public AudioMixerGroup OutputMixerGroup { get; private set; }
        [SerializeField] System.Collections.Generic.List<AudioClip> Clips;
        #region Shuffle Parameters
        /// <summary>
        /// Runtime-only state held on the shared asset, so every user of this cue shares the same
        /// no-repeat memory.
        /// </summary>
        int LastRandomClipIndex = 0;
        #endregion
        #region Volume
        [field: Header("Volume")]
        [field: SerializeField] public Vector2 VolumeRange { get; private set; } = new Vector2(1, 1);
        [field: SerializeField, Range(0f, 1f)] public float VolumeMultiplier { get; private set; } = 1;
        #endregion
        #region Pitch
        [field: Header("Pitch")]
        [field: SerializeField] public Vector2 PitchOffsetRange { get; private set; } = new Vector2(0, 0);
        #endregion
        #region Misc
        [field: Header("Misc")]
        [field: SerializeField, Range(0f, 1f)] public float SpatialBlend { get; private set; }
        [field: SerializeField, Range(0f, 256f)] public int Priority { get; private set; } = 128;
        [field: SerializeField, Range(0f, 5f)] public float DopplerLevel { get; private set; }
        #endregion

        #region RandomGetters
        public AudioClip GetRandomClip() {
            int rndClipIndex = 0;
            if (Clips is null) return null;
            switch (Clips.Count) {
                case 0: return null;
                case 1: return Clips[0];
                // With two clips, the integer Range excludes 2, giving 0 or 1 with no repeat
                // avoidance; the remembered index is left untouched.
                case 2: return Clips[Random.Range(0,2)];
                default:
                    // Redraws until the index differs from the last pick: with four clips and a
                    // last pick of 2, only 0, 1 or 3 can be returned.
                    do {
                        rndClipIndex = Random.Range(0, Clips.Count);
                    } while (rndClipIndex == LastRandomClipIndex);
                    break;
            }
            LastRandomClipIndex = rndClipIndex;
            return Clips[LastRandomClipIndex];
        }

        public float GetRandomVolume() {
            // Swapped bounds are tolerated: a range of (0.8, 0.6) with a multiplier of 0.5 yields
            // a volume between 0.3 and 0.4.
            var min = Mathf.Min(VolumeRange.x, VolumeRange.y);
            var max = Mathf.Max(VolumeRange.x, VolumeRange.y);
            return Random.Range(min, max) * VolumeMultiplier;
        }

        public float GetRandomPitch() {
            var min = Mathf.Min(PitchOffsetRange.x, PitchOffsetRange.y);
            var max = Mathf.Max(PitchOffsetRange.x, PitchOffsetRange.y);
            // The range is an offset around normal pitch: (-0.1, 0.2) yields a pitch between 0.9
            // and 1.2.
            return 1 + Random.Range(min, max);
        }
        #endregion
    }
}
