/*
 * Plays a sound cue attached to this object on Start and, if retriggering is enabled, plays it
 * again once the clip's length has elapsed plus a random delay.
 */
using System.Collections;
using Sirenix.OdinInspector;
using UnityEngine;

using Belvovan.Audio;

namespace Belvovan.Audio.Runtime {
    public class JHSoundCuePlayer : SerializedMonoBehaviour {
        [UnityEngine.SerializeField] bool PlayOnStart = true;
        [UnityEngine.SerializeField] JHSoundCue TargetSoundCue;
        [UnityEngine.SerializeField] bool RetriggerAfterEnd;
        [UnityEngine.SerializeField] Vector2 RetriggerDelayRange;

        JHSFXManager.SFXEmitter ActiveEmitter;
        Coroutine DelayedPlayCoroutine;
        float TimeLeftUntilEnd;
        void Start() {
            if (PlayOnStart) Play();
        }

        void Play() {
            if (DelayedPlayCoroutine != null) { StopCoroutine(DelayedPlayCoroutine); DelayedPlayCoroutine = null; }
            ActiveEmitter = JHSFXManager.Play(TargetSoundCue, transform);
            // A failed allocation or a cue without a clip leaves the countdown at 0, which stops
            // retriggering.
            TimeLeftUntilEnd = ActiveEmitter != null && ActiveEmitter.ActiveClip != null ? ActiveEmitter.ActiveClip.length : 0f;
        }

        private void Update() {
            // Once the countdown reaches 0 this returns early, so each play schedules at most one
            // delayed replay.
            if (TimeLeftUntilEnd <= 0f) return;
            TimeLeftUntilEnd -= Time.deltaTime;
            // The extra wait is drawn from RetriggerDelayRange; for example, (1, 3) waits between
            // 1 and 3 seconds after the clip's length has run out.
            if (RetriggerAfterEnd && TimeLeftUntilEnd <= 0f) DelayedPlayCoroutine = StartCoroutine(DelayedPlay(Random.Range(RetriggerDelayRange.x, RetriggerDelayRange.y)));
        }

        IEnumerator DelayedPlay(float delay) {
            yield return new WaitForSeconds(delay);
            Play();
            DelayedPlayCoroutine = null;
        }
    }
}
