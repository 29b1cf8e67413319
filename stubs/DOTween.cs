// Stand-in for the DOTween tweening plug-in (DG.Tweening): tweens run over their duration in the player loop.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public class Tweener
    {
        internal float elapsed, duration;
        internal Action<float> apply;
        internal TweenCallback onComplete;

        public Tweener OnComplete(TweenCallback action)
        {
            onComplete = action;
            return this;
        }
    }

    public static class DOTween
    {
        internal static List<Tweener> tweens = new List<Tweener>();

        internal static void Update(float deltaTime)
        {
            foreach (Tweener t in tweens.ToArray())
            {
                t.elapsed += deltaTime;
                float k = Math.Min(1f, t.elapsed / t.duration);
                t.apply(k);
                if (k >= 1f)
                {
                    tweens.Remove(t);
                    if (t.onComplete != null) { Player.Run(() => t.onComplete()); }
                }
            }
        }

        internal static Tweener To(float duration, Action<float> apply)
        {
            var t = new Tweener { duration = duration, apply = apply };
            tweens.Add(t);
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        private static float Lerp(float a, float b, float k) { return a + (b - a) * k; }

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration)
        {
            Vector2 start = target.sizeDelta;
            return DOTween.To(duration, k => target.sizeDelta = new Vector2(Lerp(start.x, endValue.x, k), Lerp(start.y, endValue.y, k)));
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            float start = target.localPosition.y;
            return DOTween.To(duration, k => target.localPosition.y = Lerp(start, endValue, k));
        }

        /// <summary>
        /// This stub eases linearly, while DOTween's default ease is OutQuad. DOScale here also
        /// starts all three axes from localScale.x, whereas DOTween tweens each axis from its own
        /// current scale.
        /// </summary>
        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            float start = target.localScale.x;
            return DOTween.To(duration, k => { float s = Lerp(start, endValue, k); target.localScale = new Vector3(s, s, s); });
        }
    }
}
