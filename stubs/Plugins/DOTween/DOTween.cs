// Stand-in for DOTween (DG.Tweening): linear tweens of local position / anchored position, stepped by simulated time through StandIn.Tweens.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal UnityEngine.Object target;
        internal float duration, elapsed;
        internal bool begun;
        internal TweenCallback onComplete;
        internal abstract void Begin();
        internal abstract void Apply(float k);

        static readonly List<Tween> running = new List<Tween>();

        /// <summary>
        /// Removes the target's tweens without completing them, even if DOKill is called with
        /// complete set to true. DOTween would jump those tweens to their end values and run their
        /// OnComplete before killing them.
        /// </summary>
        internal static int Kill(UnityEngine.Object target) => running.RemoveAll(t => t.target == target);

        internal static T Add<T>(T t) where T : Tween
        {
            running.Add(t);
            StandIn.Tweens -= Step;
            StandIn.Tweens += Step;
            return t;
        }

        /// <summary>One frame: each tween advances by Time.deltaTime and completes exactly at its duration;
        /// a tween whose target was destroyed is killed.</summary>
        static void Step()
        {
            foreach (var t in running.ToArray())
            {
                if (t.target == null) { running.Remove(t); continue; }
                if (!t.begun) { t.begun = true; t.Begin(); }
                t.elapsed += Time.deltaTime;
                bool end = t.elapsed >= t.duration - 1e-4f;
                // This stub moves values linearly by elapsed/duration. DOTween eases by default
                // with Ease.OutQuad, so in DOTween the same tween is further along at any midway
                // frame.
                t.Apply(end ? 1f : t.elapsed / t.duration);
                if (!end) continue;
                running.Remove(t);
                try { t.onComplete?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    public abstract class Tweener : Tween { }

    internal sealed class ValueTweener<T> : Tweener
    {
        readonly Func<T> get;
        readonly Action<T> set;
        readonly Func<T, T, float, T> lerp;
        readonly T end;
        T start;

        internal ValueTweener(UnityEngine.Object target, Func<T> get, Action<T> set, T end, float duration, Func<T, T, float, T> lerp)
        {
            this.target = target; this.get = get; this.set = set; this.end = end; this.duration = duration; this.lerp = lerp;
        }
        internal override void Begin() => start = get();
        internal override void Apply(float k) => set(lerp(start, end, k));
    }

    public static class ShortcutExtensions
    {
        internal static float Lerp(float a, float b, float k, bool snap) { float v = a + (b - a) * k; return snap ? Mathf.Round(v) : v; }
        /// <summary>A tween of one float of target from its value at the first step to end.</summary>
        internal static Tweener Float(UnityEngine.Object target, Func<float> get, Action<float> set, float end, float duration, bool snap) =>
            Tween.Add(new ValueTweener<float>(target, get, set, end, duration, (a, b, k) => Lerp(a, b, k, snap)));

        /// <summary>Stops the target's tweens where they are; their OnComplete does not run.</summary>
        public static int DOKill(this Component target, bool complete = false) => Tween.Kill(target);

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false) =>
            Float(target, () => target.localPosition.x, x => { var p = target.localPosition; p.x = x; target.localPosition = p; }, endValue, duration, snapping);

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            Float(target, () => target.localPosition.y, y => { var p = target.localPosition; p.y = y; target.localPosition = p; }, endValue, duration, snapping);
    }

    public static class ShortcutExtensions46
    {
        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            Tween.Add(new ValueTweener<Vector2>(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration,
                (a, b, k) => new Vector2(ShortcutExtensions.Lerp(a.x, b.x, k, snapping), ShortcutExtensions.Lerp(a.y, b.y, k, snapping))));

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false) =>
            ShortcutExtensions.Float(target, () => target.anchoredPosition.x, x => target.anchoredPosition = new Vector2(x, target.anchoredPosition.y), endValue, duration, snapping);

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false) =>
            ShortcutExtensions.Float(target, () => target.anchoredPosition.y, y => target.anchoredPosition = new Vector2(target.anchoredPosition.x, y), endValue, duration, snapping);
    }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }
}
