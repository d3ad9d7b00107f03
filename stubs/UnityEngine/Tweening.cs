// Stand-in for DOTween (see README.md): tweens and sequences that really interpolate on the stand-in's clock.
// A tween takes its start value when it starts playing; a tween or sequence plays by itself, and one whose
// target was destroyed is dropped. Kill without completing leaves values where they are and fires no OnComplete.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease { Linear, OutQuad, InCubic, OutCubic }

    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal object target, id;
        internal Ease ease = Ease.OutQuad;
        internal bool killed, completed;
        internal float elapsed;
        internal TweenCallback onComplete;

        internal abstract float Duration { get; }

        /// <summary>Shows the tween at a time from its own start.</summary>
        internal abstract void Goto(float time);

        internal void Kill(bool complete)
        {
            if (killed || completed) return;
            if (complete)
            {
                Goto(Duration);
                onComplete?.Invoke();
            }
            killed = true;
        }
    }

    public sealed class Tweener : Tween
    {
        private readonly float _duration;
        private readonly Func<Action<float>> _begin;
        private Action<float> _apply;

        /// <summary>begin runs when the tween starts: it reads the start value and returns the setter by eased progress.</summary>
        internal Tweener(object target, float duration, Func<Action<float>> begin)
        {
            this.target = target;
            _duration = duration;
            _begin = begin;
        }

        internal override float Duration => _duration;

        internal override void Goto(float time)
        {
            _apply ??= _begin();
            float k = _duration <= 0f ? 1f : Mathf.Clamp01(time / _duration);
            _apply(Evaluate(ease, k));
        }

        private static float Evaluate(Ease ease, float k) => ease switch
        {
            Ease.Linear => k,
            Ease.InCubic => k * k * k,
            Ease.OutCubic => 1f - MathF.Pow(1f - k, 3f),
            _ => 1f - (1f - k) * (1f - k),
        };
    }

    public sealed class Sequence : Tween
    {
        private sealed class Item
        {
            public float at;
            public Tween tween;
            public TweenCallback callback;
            public bool done;
        }

        private readonly List<Item> _items = new List<Item>();
        private float _duration;

        internal override float Duration => _duration;

        internal Sequence Add(float at, Tween tween, TweenCallback callback)
        {
            if (tween != null)
            {
                DOTween.Detach(tween);
                _duration = Math.Max(_duration, at + tween.Duration);
            }
            _items.Add(new Item { at = at, tween = tween, callback = callback });
            return this;
        }

        /// <summary>Where Join places the next tween: the start of the last one appended or inserted.</summary>
        internal float LastStart { get; set; }
        internal void Extend(float interval) => _duration += interval;

        internal override void Goto(float time)
        {
            foreach (var item in _items.ToArray())
            {
                if (item.done || time < item.at) continue;
                if (item.callback != null)
                {
                    item.done = true;
                    item.callback();
                    if (killed) return;
                    continue;
                }
                item.tween.Goto(time - item.at);
                item.done = time - item.at >= item.tween.Duration;
            }
        }
    }

    public static class DOTween
    {
        private static readonly List<Tween> _active = new List<Tween>();

        public static Sequence Sequence() => Add(new Sequence());

        /// <summary>Kills every playing tween whose id or target is the given object.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (var t in _active.ToArray())
                if (!t.killed && !t.completed && (Equals(t.id, targetOrId) || ReferenceEquals(t.target, targetOrId)))
                {
                    t.Kill(complete);
                    n++;
                }
            return n;
        }

        internal static T Add<T>(T tween) where T : Tween
        {
            _active.Add(tween);
            return tween;
        }

        internal static void Detach(Tween tween) => _active.Remove(tween);

        internal static void KillAllTweens() => _active.Clear();

        internal static void UpdateAll(float dt)
        {
            foreach (var t in _active.ToArray())
            {
                if (t.killed || t.completed) continue;
                if (t.target is UnityEngine.Object o && o == null)
                {
                    t.killed = true;
                    continue;
                }
                t.elapsed += dt;
                t.Goto(t.elapsed);
                if (t.killed || t.elapsed < t.Duration) continue;
                t.completed = true;
                t.onComplete?.Invoke();
            }
            _active.RemoveAll(t => t.killed || t.completed);
        }
    }

    public static class ShortcutExtensions
    {
        private static Tweener Make(object target, float duration, Func<Action<float>> begin) =>
            DOTween.Add(new Tweener(target, duration, begin));

        public static Tweener DOMove(this Transform t, Vector3 end, float duration) =>
            Make(t, duration, () => { var from = t.position; return k => t.position = Vector3.LerpUnclamped(from, end, k); });

        public static Tweener DOLocalMove(this Transform t, Vector3 end, float duration) =>
            Make(t, duration, () => { var from = t.localPosition; return k => t.localPosition = Vector3.LerpUnclamped(from, end, k); });

        public static Tweener DORotateQuaternion(this Transform t, Quaternion end, float duration) =>
            Make(t, duration, () => { var from = t.rotation; return k => t.rotation = Quaternion.LerpUnclamped(from, end, k); });

        public static Tweener DOLocalRotateQuaternion(this Transform t, Quaternion end, float duration) =>
            Make(t, duration, () => { var from = t.localRotation; return k => t.localRotation = Quaternion.LerpUnclamped(from, end, k); });

        public static Tweener DOScale(this Transform t, float end, float duration) =>
            Make(t, duration, () => { var from = t.localScale; return k => t.localScale = Vector3.LerpUnclamped(from, Vector3.one * end, k); });

        public static Tweener DOAnchorPos(this RectTransform t, Vector2 end, float duration) =>
            Make(t, duration, () => { var from = t.anchoredPosition; return k => t.anchoredPosition = Vector2.LerpUnclamped(from, end, k); });

        public static Tweener DOFade(this CanvasGroup g, float end, float duration) =>
            Make(g, duration, () => { var from = g.alpha; return k => g.alpha = from + (end - from) * k; });
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetId<T>(this T t, object id) where T : Tween { t.id = id; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }

        /// <summary>Time here is never scaled, so unscaled and scaled updates run alike.</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween => t;

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }

        public static Sequence Append(this Sequence s, Tween t)
        {
            s.LastStart = s.Duration;
            return s.Add(s.Duration, t, null);
        }

        public static Sequence Join(this Sequence s, Tween t) => s.Add(s.LastStart, t, null);

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            s.LastStart = atPosition;
            return s.Add(atPosition, t, null);
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            s.LastStart = s.Duration;
            s.Extend(interval);
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) => s.Add(s.Duration, null, callback);
    }

    public static class TweenExtensions
    {
        /// <summary>Tweens and sequences play by themselves; Play only returns the tween.</summary>
        public static T Play<T>(this T t) where T : Tween => t;

        public static void Kill(this Tween t, bool complete = false) => t.Kill(complete);

        public static bool IsActive(this Tween t) => t != null && !t.killed && !t.completed;
    }
}
