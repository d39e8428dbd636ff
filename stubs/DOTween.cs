// Stand-in for DOTween: the shortcut tweens that the game starts (DOFade, DOScale, DORotate), SetEase and Kill.
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease { Unset, Linear, OutSine, OutQuad }

    public class Tween
    {
        public void Kill(bool complete = false) { }
    }

    public class Tweener : Tween { }

    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) => new Tweener();
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) => new Tweener();
        public static Tweener DORotate(this Rigidbody target, Vector3 endValue, float duration) => new Tweener();
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T tween, Ease ease) where T : Tween => tween;
    }
}
