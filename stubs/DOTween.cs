// Stand-in for DOTween: the shortcut tweens that the game starts (DOFade, DOScale, DORotate), SetEase and Kill.
// Each tween runs over its duration, frame by frame, from a hidden runner object as DOTween's own does.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease { Unset, Linear, OutSine, OutQuad }

    public class Tween
    {
        internal float Duration, Elapsed;
        internal Ease Ease = Ease.OutQuad;
        internal Action<float> Apply;
        internal bool Killed;

        public void Kill(bool complete = false)
        {
            if (complete && !Killed) Apply(1f);
            Killed = true;
        }

        /// <summary>Advances the tween; false once it is done.</summary>
        internal bool Step(float deltaTime)
        {
            if (Killed) return false;
            Elapsed += deltaTime;
            float t = Duration > 0 ? Mathf.Clamp01(Elapsed / Duration) : 1f;
            Apply(Ease == Ease.Linear ? t : Ease == Ease.OutSine ? Mathf.Sin(t * Mathf.PI / 2) : 1 - (1 - t) * (1 - t));
            return t < 1f;
        }
    }

    public class Tweener : Tween
    {
        internal Tweener(float duration, Action<float> apply)
        {
            Duration = duration;
            Apply = apply;
            TweenRunner.Add(this);
        }
    }

    internal class TweenRunner : MonoBehaviour
    {
        private static TweenRunner Instance;
        private readonly List<Tween> Tweens = new List<Tween>();

        internal static void Add(Tween tween)
        {
            if (Instance == null) Instance = new GameObject("[DOTween]").AddComponent<TweenRunner>();
            Instance.Tweens.Add(tween);
        }

        private void Update() => Tweens.RemoveAll(t => !t.Step(Time.deltaTime));
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            // Each shortcut here reads its start value as the tween is made, whereas DOTween reads
            // it when the tween starts up on its first update.
            float from = target.alpha;
            return new Tweener(duration, t => target.alpha = Mathf.Lerp(from, endValue, t));
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = target.localScale;
            return new Tweener(duration, t => target.localScale = Vector3.Lerp(from, endValue, t));
        }

        public static Tweener DORotate(this Rigidbody target, Vector3 endValue, float duration)
        {
            Quaternion from = target.rotation;
            // This sets the rotation directly, where DOTween's Rigidbody shortcut goes through
            // MoveRotation.
            return new Tweener(duration, t => target.rotation = Quaternion.Slerp(from, Quaternion.Euler(endValue), t));
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T tween, Ease ease) where T : Tween
        {
            tween.Ease = ease;
            return tween;
        }
    }
}
