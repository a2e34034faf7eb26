// Stand-in for DOTween (no registry serves it): Tween, Tweener, eases, DOScale/DOMove*/DOColor/DOFade, DOKill, DOVirtual.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { InQuad, OutQuad, OutCubic, InOutQuint, OutExpo, OutElastic, OutBack }

    public class Tween
    {
        internal Object target;
        internal float duration, delay, elapsed;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete;
        internal Action begin;
        internal Action<float> apply;
        bool started;

        internal bool TargetLost => target is not null && target == null;

        // Advances by dt; returns true once the end value has been applied.
        internal bool Advance(float dt)
        {
            elapsed += dt;
            if (elapsed < delay) return false;
            if (!started) { started = true; begin?.Invoke(); }
            float t = duration <= 0 ? 1f : Math.Min(1f, (elapsed - delay) / duration);
            apply?.Invoke(Evaluate(ease, t));
            return t >= 1f;
        }

        static float Evaluate(Ease ease, float t)
        {
            const float c1 = 1.70158f, c3 = c1 + 1f;
            switch (ease)
            {
                case Ease.InQuad: return t * t;
                case Ease.OutCubic: return 1f - (1f - t) * (1f - t) * (1f - t);
                case Ease.InOutQuint: return t < 0.5f ? 16f * t * t * t * t * t : 1f - MathF.Pow(-2f * t + 2f, 5f) / 2f;
                case Ease.OutExpo: return t == 1f ? 1f : 1f - MathF.Pow(2f, -10f * t);
                case Ease.OutBack: return 1f + c3 * MathF.Pow(t - 1f, 3f) + c1 * MathF.Pow(t - 1f, 2f);
                case Ease.OutElastic:
                    return t == 0f ? 0f : t == 1f ? 1f : MathF.Pow(2f, -10f * t) * MathF.Sin((t * 10f - 0.75f) * (2f * MathF.PI / 3f)) + 1f;
                default: return 1f - (1f - t) * (1f - t);
            }
        }
    }

    public class Tweener : Tween { }

    // Hidden driver: advances every tween by Time.deltaTime once per frame.
    sealed class TweenRunner : MonoBehaviour
    {
        static TweenRunner instance;
        static readonly List<Tween> tweens = new List<Tween>();

        internal static T Add<T>(T tween) where T : Tween
        {
            if (instance == null) instance = new GameObject("DOTween").AddComponent<TweenRunner>();
            tweens.Add(tween);
            return tween;
        }

        internal static int Kill(Object target) => tweens.RemoveAll(t => ReferenceEquals(t.target, target));

        void Update()
        {
            if (this != instance) return;
            foreach (var t in tweens.ToArray())
            {
                try
                {
                    if (t.TargetLost) tweens.Remove(t);
                    else if (t.Advance(Time.deltaTime)) { tweens.Remove(t); t.onComplete?.Invoke(); }
                }
                catch (Exception e) { tweens.Remove(t); Debug.LogError(e); }
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class ShortcutExtensions
    {
        // Start value is read when the tween begins; eased value 1 writes the end value exactly.
        static Tweener To<V>(Object target, float duration, Func<V> get, Action<V> set, V end, Func<V, V, float, V> lerp)
        {
            V start = default;
            return TweenRunner.Add(new Tweener
            {
                target = target, duration = duration,
                begin = () => start = get(),
                apply = e => set(e == 1f ? end : lerp(start, end, e)),
            });
        }

        static float Lerp(float a, float b, float e) => a + (b - a) * e;

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            To(target, duration, () => target.localScale, v => target.localScale = v, endValue, (a, b, e) => a + (b - a) * e);

        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false) => DOMoveAxis(target, 0, endValue, duration, snapping);
        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false) => DOMoveAxis(target, 1, endValue, duration, snapping);
        public static Tweener DOMoveZ(this Transform target, float endValue, float duration, bool snapping = false) => DOMoveAxis(target, 2, endValue, duration, snapping);

        static Tweener DOMoveAxis(Transform target, int axis, float endValue, float duration, bool snapping) =>
            To(target, duration, () => { var p = target.position; return axis == 0 ? p.x : axis == 1 ? p.y : p.z; }, v =>
            {
                var p = target.position;
                if (snapping) v = MathF.Round(v);
                if (axis == 0) p.x = v; else if (axis == 1) p.y = v; else p.z = v;
                target.position = p;
            }, endValue, Lerp);

        public static Tweener DOColor(this Material target, Color endValue, float duration) =>
            To(target, duration, () => target.color, v => target.color = v, endValue, (a, b, e) => a + (b - a) * e);

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            To(target, duration, () => target.alpha, v => target.alpha = v, endValue, Lerp);

        // Removes the target's tweens where they stand and returns how many.
        public static int DOKill(this Component target) => TweenRunner.Kill(target);
        public static int DOKill(this Material target) => TweenRunner.Kill(target);
    }

    public static class DOVirtual
    {
        public static Tween DelayedCall(float delay, TweenCallback callback) =>
            TweenRunner.Add(new Tween { delay = delay, onComplete = callback });
    }
}
