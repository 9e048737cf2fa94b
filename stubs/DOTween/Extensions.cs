// Stand-in for the DOTween tweening plug-in (DG.Tweening): the shortcut, setting and control extension
// methods the project calls.
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
            => Tweens.Make<Vector3, VectorOptions>(target, () => target.localScale, v => target.localScale = v,
                Tweens.V3(new Vector3(endValue, endValue, endValue)), duration, Tweens.V3, Tweens.V3);

        // Tweens the local Euler angles: Fast takes the shortest way to endValue, LocalAxisAdd adds endValue.
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalRotate(this Transform target, Vector3 endValue,
            float duration, RotateMode mode = RotateMode.Fast)
        {
            var tween = Tweens.Make<Vector3, VectorOptions>(target, () => target.localEulerAngles,
                v => target.localEulerAngles = v, Tweens.V3(endValue), duration, Tweens.V3, Tweens.V3);
            tween.onStartup = (from, to) =>
            {
                for (int i = 0; i < 3; i++)
                    to[i] = mode == RotateMode.LocalAxisAdd ? from[i] + to[i] : from[i] + Mathf.DeltaAngle(from[i], to[i]);
            };
            return tween;
        }

        public static TweenerCore<float, float, FloatOptions> DOLocalMoveX(this Transform target, float endValue, float duration)
            => Tweens.Make<float, FloatOptions>(target, () => target.localPosition.x, x =>
            {
                Vector3 p = target.localPosition;
                p.x = x;
                target.localPosition = p;
            }, Tweens.F(endValue), duration, Tweens.F, a => a[0]);

        public static TweenerCore<float, float, FloatOptions> DOFade(this AudioSource target, float endValue, float duration)
            => Tweens.Make<float, FloatOptions>(target, () => target.volume, v => target.volume = v,
                Tweens.F(endValue), duration, Tweens.F, a => a[0]);

        // Kills the tweens whose target is this object; with complete they first jump to their end.
        public static int DOKill(this Component target, bool complete = false) => TweenManager.Kill(target, complete);
    }

    public static class ShortcutExtensions46
    {
        public static TweenerCore<float, float, FloatOptions> DOAnchorPosX(this RectTransform target, float endValue, float duration)
            => Tweens.Make<float, FloatOptions>(target, () => target.anchoredPosition.x,
                x => target.anchoredPosition = new Vector2(x, target.anchoredPosition.y), Tweens.F(endValue), duration, Tweens.F, a => a[0]);

        public static TweenerCore<float, float, FloatOptions> DOAnchorPosY(this RectTransform target, float endValue, float duration)
            => Tweens.Make<float, FloatOptions>(target, () => target.anchoredPosition.y,
                y => target.anchoredPosition = new Vector2(target.anchoredPosition.x, y), Tweens.F(endValue), duration, Tweens.F, a => a[0]);

        public static TweenerCore<float, float, FloatOptions> DOFade(this Graphic target, float endValue, float duration)
            => Tweens.Make<float, FloatOptions>(target, () => target.color.a, a =>
            {
                Color c = target.color;
                c.a = a;
                target.color = c;
            }, Tweens.F(endValue), duration, Tweens.F, a => a[0]);

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue, float duration)
            => Tweens.Make<Color, ColorOptions>(target, () => target.color, c => target.color = c,
                Tweens.C(endValue), duration, Tweens.C, Tweens.C);
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }

        // The duration given to the tween becomes a speed (units per second).
        public static T SetSpeedBased<T>(this T t) where T : Tween { t.isSpeedBased = true; return t; }

        // The end value is taken as an offset from the start value.
        public static T SetRelative<T>(this T t) where T : Tween { t.isRelative = true; return t; }

        // loops -1 repeats forever.
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }

        public static Sequence AppendInterval(this Sequence s, float interval) { s.AddInterval(interval); return s; }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) { s.AddCallback(callback); return s; }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (complete) t.CompleteNow();
            t.active = false;
        }

        /// <summary>
        /// Here, completing a Sequence fires any appended callbacks that have not run yet, because
        /// Render goes to the end. DOTween's Complete() skips a Sequence's internal callbacks
        /// unless it is called with withCallbacks set to true. Kill(true) behaves the same way
        /// here.
        /// </summary>
        public static void Complete(this Tween t) => t.CompleteNow();

        // Waits until the tween has completed or was killed.
        public static CustomYieldInstruction WaitForCompletion(this Tween t) => new WaitForTween(t);
    }
}
