/*
 * Keeps a fixed pool of 128 reusable AudioSource emitters on a persistent object created before
 * the first scene loads, and plays sound cues through them via static Play calls. A Play call
 * takes an idle emitter, or steals the one furthest from the listener, then applies the cue's
 * randomized settings and starts it either at a position or attached to a transform. Each frame,
 * Update rebuilds any destroyed source and releases every emitter that has stopped, returning it
 * under the manager with its position reset. The static Instance is set only by the load hook, so
 * Play depends on that hook having run.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

namespace Belvovan.Audio {
    public class JHSFXManager : MonoBehaviour {
        static GameObject SFXManagerObject;
        static JHSFXManager Instance;
        const int MaxEmitterCount = 128;

        /// <summary>
        /// Runs once before the first scene loads; the object survives scene loads, and because the
        /// emitter sources are created under it, they persist too.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void SetupSceneHook() {
            Application.quitting += Dispose;
            SFXManagerObject = new GameObject("SFX Manager");
            DontDestroyOnLoad(SFXManagerObject);
            Instance = SFXManagerObject.AddComponent<JHSFXManager>();
            Instance.Initialize();
        }

        /// <summary>
        /// Unsubscribes itself so the handler is not left attached, then destroys the manager
        /// object together with the emitter sources parented under it.
        /// </summary>
        static void Dispose() {
            Application.quitting -= Dispose;
            Destroy(SFXManagerObject);
        }

        public AudioListener AudioListener { get; set; }

        Transform EmitterParent;
        SFXEmitter[] AudioEmitters;

        public void Initialize() {
            EmitterParent = transform;
            SetupEmitterPool();
        }

        void SetupEmitterPool() {
            // A second call logs and keeps the existing pool, so emitters already handed out stay
            // valid.
            if (AudioEmitters != null) { Debug.LogError("[JHSFXManager.SetupEmitterPool] Trying to set up an already set-up emitter pool!"); return; }
            AudioEmitters = new SFXEmitter[MaxEmitterCount];
            for (int i = 0; i < MaxEmitterCount; i++) {
                AudioEmitters[i] = new SFXEmitter(i, EmitterParent);
            }
        }

        void Update() {
            // The listener is looked up again whenever the stored one is missing or destroyed; it
            // is only read for the distance check when an emitter has to be stolen.
            if (AudioListener == null) AudioListener = FindObjectOfType<AudioListener>();
            // Pins every emitter's preferred parent back to the manager each frame, so a value set
            // elsewhere lasts at most until the next Update; sources destroyed along with a
            // transform they were attached to are rebuilt here, and stopped emitters are returned
            // to the manager.
            foreach (var emitter in AudioEmitters) {
                emitter.PreferredParent = EmitterParent;
                emitter.EnsureSourceExists();
                if (!emitter.IsPlaying) emitter.Release();
            }
        }

        /// <summary>
        /// Without a position, the sound is placed at the world origin.
        /// </summary>
        public static SFXEmitter Play(JHSoundCue cue) => Play(cue, Vector3.zero);
        public static SFXEmitter Play(JHSoundCue cue, Vector3 position) {
            if (cue == null) { Debug.LogError("[JHSFXManager.Play(VMSoundCue, Vector3)] Sound will not play, cue must not be null!"); return null; }
            var emitter = Instance.AllocateEmitter();
            if (emitter != null) {
                return Play(emitter, cue, position);
            }
            Debug.LogWarning($"[JHSFXManager.Play(VMSoundCue, Vector3)] Could not allocate emitter, sound will not play! When trying to play cue {cue}");
            return null;
        }
        public static SFXEmitter Play(SFXEmitter emitter, JHSoundCue cue, Vector3 position) {
            if (emitter == null) { Debug.LogError("[JHSFXManager.Play(SFXEmitter, VMSoundCue, Vector3)] Sound will not play, emitter must not be null!"); return null; }
            if (cue == null) { Debug.LogError($"[JHSFXManager.Play] Sound will not play, cue must not be null!"); return null; }
            emitter.Emit(cue, position);
            return emitter;
        }

        /// <summary>
        /// The emitter follows parent until it stops, after which Update moves it back under the
        /// manager.
        /// </summary>
        public static SFXEmitter Play(JHSoundCue cue, Transform parent) {
            if (cue == null) { Debug.LogError("[JHSFXManager.Play(VMSoundCue, Transform)] Sound will not play, cue must not be null!"); return null; }
            var emitter = Instance.AllocateEmitter();
            if (emitter != null) {
                return Play(emitter, cue, parent);
            }
            Debug.LogWarning($"[JHSFXManager.Play(VMSoundCue, Transform)] Could not allocate emitter, sound will not play! When trying to play cue {cue}");
            return null;
        }
        public static SFXEmitter Play(SFXEmitter emitter, JHSoundCue cue, Transform parent) {
            if (emitter == null) { Debug.LogError("[JHSFXManager.Play(SFXEmitter, VMSoundCue, Transform)] Sound will not play, emitter must not be null!"); return null; }
            if (cue == null) { Debug.LogError($"[JHSFXManager.Play] Sound will not play, cue must not be null!"); return null; }
            emitter.Emit(cue, parent);
            return emitter;
        }

        SFXEmitter AllocateEmitter() {
            // Prefers the first idle emitter in pool order; an emitter whose source is gone counts
            // as idle.
            var available = AudioEmitters.FirstOrDefault(x => !x.IsPlaying);
            if (available != null) return available;
            // Every emitter is playing at this point, so the one furthest from the listener is
            // stopped and reused. Non-spatial emitters score 0, and the strict comparison keeps
            // the earliest of equal scores: with the listener at the origin and spatial emitters
            // at distances 3 and 7, the one at 7 is taken; if none are spatial, index 0 is taken.
            var furthestDist = float.MinValue;
            var listenerPos = AudioListener == null ? Vector3.zero : AudioListener.transform.position;
            SFXEmitter furthestEmitter = null;
            foreach (var emitter in AudioEmitters) {
                var dist = emitter.IsSpatial ? Vector3.Distance(emitter.Position, listenerPos) : 0;
                if (dist > furthestDist) {
                    furthestDist = dist;
                    furthestEmitter = emitter;
                }
            }
            if (furthestEmitter != null) {
                furthestEmitter.Release();
                return furthestEmitter;
            }
            Debug.LogWarning($"[JHSFXManager.AllocateEmitter] No available emitters - emitter allocation failed! Current pool size: {MaxEmitterCount}");
            return null;
        }

        /// <summary>
        /// Wraps one AudioSource on its own child object named from the pool index, such as E_5;
        /// the source is created on construction and rebuilt whenever it has been destroyed.
        /// </summary>
        public class SFXEmitter {
            public string Name => $"E_{ID}";
            public bool IsPlaying => Source != null && Source.isPlaying;
            public AudioClip ActiveClip => Source != null ? Source.clip : null;
            public Transform PreferredParent { get; set; }
            public Vector3 Position => Source != null ? Source.transform.position : Vector3.zero;
            /// <summary>
            /// A blend of exactly 0 means fully 2D, which AllocateEmitter scores as distance 0 from
            /// the listener.
            /// </summary>
            public bool IsSpatial => Source != null && Source.spatialBlend > float.Epsilon;
            AudioSource Source;
            JHSoundCue SoundCue;
            readonly int ID = -1;

            public SFXEmitter(int id, Transform parent) {
                ID = id;
                PreferredParent = parent;
                EnsureSourceExists();
            }

            public void EnsureSourceExists() {
                if (Source != null) return;
                CreateSource(PreferredParent);
            }

            void CreateSource(Transform parent) {
                GameObject go = new GameObject(Name);
                go.transform.parent = parent;
                Source = go.AddComponent<AudioSource>();
                Source.playOnAwake = false;
                Source.loop = false;
            }

            internal void Emit(JHSoundCue cue, Vector3 position) {
                // Sets the world position only; the source keeps whatever parent it currently has.
                Source.transform.position = position;
                ApplyCueToSource(cue);
                Source.Play();
            }

            internal void Emit(JHSoundCue cue, Transform parent) {
                Source.transform.parent = parent;
                // Zeroing the local position places the sound exactly on the new parent's origin.
                Source.transform.localPosition = Vector3.zero;
                ApplyCueToSource(cue);
                Source.Play();
            }

            void ApplyCueToSource(JHSoundCue cue) => ApplyCueToSource(cue, Source);

            /// <summary>
            /// Each call draws a fresh random clip, volume and pitch from the cue, so repeated
            /// plays of the same cue vary.
            /// </summary>
            public static void ApplyCueToSource(JHSoundCue cue, AudioSource source) {
                source.clip = cue.GetRandomClip();
                source.volume = cue.GetRandomVolume();
                source.pitch = cue.GetRandomPitch();
                source.spatialBlend = cue.SpatialBlend;
                source.priority = cue.Priority;
                source.outputAudioMixerGroup = cue.OutputMixerGroup;
                source.dopplerLevel = cue.DopplerLevel;
            }

            public void Release() {
                // Rebuilds the source first so the steps below always have a source to act on.
                EnsureSourceExists();
                // Order of operations is important here
                // Stop to prevent unity from completely resetting the values (because the max pitch value is screwed up between 2020 and 2021)
                if (Source.isPlaying) Source.Stop();
                // Reparent first since the other operations are dependent on correct parent values
                if (Source.transform.parent != PreferredParent) Source.transform.parent = PreferredParent;
                // Finally, re-enable the source if it is disabled
                if (!Source.enabled) Source.enabled = true;
                if (!Source.gameObject.activeSelf) Source.gameObject.SetActive(true);
                // Clears the last emit position so a released source carries no stale location.
                Source.transform.position = Vector3.zero;
            }
        }
    }
}
