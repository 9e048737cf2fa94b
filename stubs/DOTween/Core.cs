// Stand-in for the DOTween tweening plug-in (DG.Tweening.Core, DG.Tweening.Plugins.Options): the value
// tweener. A tweened value is handled as its float components, eased from start to end.
using System;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    public sealed class TweenerCore<T1, T2, TPlugOptions> : Tween where TPlugOptions : struct
    {
        readonly DOGetter<T1> getter;
        readonly DOSetter<T1> setter;
        readonly Func<T1, float[]> split;
        readonly Func<float[], T1> join;
        readonly float[] endValue;
        float[] from, to;
        internal Action<float[], float[]> onStartup;

        internal TweenerCore(object target, DOGetter<T1> getter, DOSetter<T1> setter, float[] endValue, float duration,
            Func<T1, float[]> split, Func<float[], T1> join)
        {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.split = split;
            this.join = join;
        }

        internal override void Startup()
        {
            from = split(getter());
            to = (float[])endValue.Clone();
            if (isRelative)
                for (int i = 0; i < to.Length; i++) to[i] += from[i];
            onStartup?.Invoke(from, to);
            if (isSpeedBased)
            {
                // The given duration is a speed in units per second.
                float distance = 0;
                for (int i = 0; i < to.Length; i++) distance += (to[i] - from[i]) * (to[i] - from[i]);
                duration = duration > 0 ? Mathf.Sqrt(distance) / duration : 0;
            }
        }

        internal override void Render(float t)
        {
            float k = Tweens.Evaluate(ease, t);
            var value = new float[from.Length];
            for (int i = 0; i < value.Length; i++) value[i] = from[i] + (to[i] - from[i]) * k;
            setter(join(value));
        }

        internal override void NextIncrement()
        {
            for (int i = 0; i < to.Length; i++)
            {
                float step = to[i] - from[i];
                from[i] = to[i];
                to[i] += step;
            }
        }
    }
}

namespace DG.Tweening.Plugins.Options
{
    /// <summary>
    /// These option structs are empty here, whereas in DOTween FloatOptions holds a snapping flag,
    /// VectorOptions an axis constraint and snapping, and ColorOptions an alphaOnly flag.
    /// </summary>
    public struct FloatOptions { }

    public struct VectorOptions { }

    public struct ColorOptions { }
}

namespace DG.Tweening
{
    using DG.Tweening.Core;

    // Value conversions and ease curves shared by the shortcuts.
    static class Tweens
    {
        internal static TweenerCore<T, T, TOptions> Make<T, TOptions>(object target, DOGetter<T> getter, DOSetter<T> setter,
            float[] endValue, float duration, Func<T, float[]> split, Func<float[], T> join) where TOptions : struct
            => new TweenerCore<T, T, TOptions>(target, getter, setter, endValue, duration, split, join);

        internal static float[] F(float v) => new[] { v };
        internal static float[] V3(Vector3 v) => new[] { v.x, v.y, v.z };
        internal static Vector3 V3(float[] a) => new Vector3(a[0], a[1], a[2]);
        internal static float[] C(Color c) => new[] { c.r, c.g, c.b, c.a };
        internal static Color C(float[] a) => new Color(a[0], a[1], a[2], a[3]);

        const float BackOvershoot = 1.70158f;

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.OutSine: return Mathf.Sin(t * Mathf.PI / 2);
                case Ease.InBack: return t * t * ((BackOvershoot + 1) * t - BackOvershoot);
                case Ease.OutBack:
                    t -= 1;
                    return t * t * ((BackOvershoot + 1) * t + BackOvershoot) + 1;
                default: return -t * (t - 2); // OutQuad, DOTween's default
            }
        }
    }
}
