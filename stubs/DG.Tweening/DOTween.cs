// Stand-in for DOTween: tweens of anchors and a punch of scale that advance with the frames, end
// on their end value and then run OnComplete.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public class Tween
    {
        static readonly List<Tween> running = new List<Tween>();
        internal UnityEngine.Object target;
        internal float duration, elapsed;
        internal Action<float> apply;
        internal TweenCallback onComplete;

        static Tween()
        {
            Engine.LateFrame += Advance;
        }

        internal static T Start<T>(T tween) where T : Tween
        {
            running.Add(tween);
            return tween;
        }

        static void Advance()
        {
            foreach (Tween t in running.ToArray())
            {
                if (!t.target)
                {
                    running.Remove(t);
                    continue;
                }
                t.elapsed += Time.deltaTime;
                float progress = t.duration <= 0 ? 1 : Mathf.Clamp01(t.elapsed / t.duration);
                t.apply(progress);
                if (progress >= 1)
                {
                    running.Remove(t);
                    t.onComplete?.Invoke();
                }
            }
        }
    }

    public sealed class Tweener : Tween { }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        static Tweener To(UnityEngine.Object target, float duration, Action<float> apply) =>
            Tween.Start(new Tweener { target = target, duration = duration, apply = apply });

        public static Tweener DOAnchorMax(this RectTransform target, Vector2 endValue, float duration)
        {
            Vector2 start = target.anchorMax;
            // Progress is applied linearly here; DOTween eases tweens with OutQuad unless another
            // ease is set.
            return To(target, duration, p => target.anchorMax = Vector2.Lerp(start, endValue, p));
        }

        public static Tweener DOAnchorMin(this RectTransform target, Vector2 endValue, float duration)
        {
            Vector2 start = target.anchorMin;
            return To(target, duration, p => target.anchorMin = Vector2.Lerp(start, endValue, p));
        }

        /// <summary>Shakes the scale by punch, dying out over the duration, and ends where it began.</summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            Vector3 start = target.localScale;
            // Elasticity is ignored here, and the shake is a plain decaying sine; DOTween uses
            // elasticity to set how far the scale swings back past its start.
            return To(target, duration, p =>
                target.localScale = p >= 1 ? start : start + punch * ((1 - p) * Mathf.Sin(p * vibrato * Mathf.PI)));
        }
    }
}
