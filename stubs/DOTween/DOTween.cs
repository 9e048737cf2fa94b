// Stand-in for the DOTween tweening plug-in (DG.Tweening): tweens move their values over time in the
// player loop, driven by one hidden DontDestroyOnLoad object whose Update advances every tween by
// Time.deltaTime. Only the members the project calls.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Linear, OutSine, OutQuad, InBack, OutBack }

    public enum LoopType { Restart, Yoyo, Incremental }

    public enum RotateMode { Fast, LocalAxisAdd }

    public static class DOTween
    {
        public static Sequence Sequence() => new Sequence();

        public static Core.TweenerCore<float, float, Plugins.Options.FloatOptions> To(
            Core.DOGetter<float> getter, Core.DOSetter<float> setter, float endValue, float duration)
            => Tweens.Make<float, Plugins.Options.FloatOptions>(null, getter, setter, Tweens.F(endValue), duration, Tweens.F, a => a[0]);
    }

    public abstract class Tween
    {
        public TweenCallback onComplete;
        internal object target;
        internal float duration;
        internal Ease ease = Ease.OutQuad;
        internal int loops = 1;
        internal LoopType loopType;
        internal bool isSpeedBased, isRelative, active = true;
        bool started;
        float elapsed;
        int loopsDone;

        internal Tween() { TweenManager.Add(this); }

        // Reads the start values (first update after the settings were given).
        internal abstract void Startup();
        // Shows the tween at position t (0..1) of the current loop.
        internal abstract void Render(float t);
        internal virtual void NextIncrement() { }

        internal bool TargetGone => target is UnityEngine.Object o && o == null;

        internal void Advance(float dt)
        {
            if (TargetGone) { active = false; return; }
            if (!started) { started = true; Startup(); }
            elapsed += dt;
            while (active && elapsed >= duration)
            {
                elapsed = duration > 0 ? elapsed - duration : 0;
                if (EndLoop() || duration <= 0) return;
            }
            if (active) Render(Position(elapsed));
        }

        float Position(float time)
        {
            float t = duration > 0 ? Math.Min(time / duration, 1f) : 1f;
            return loopType == LoopType.Yoyo && loopsDone % 2 == 1 ? 1 - t : t;
        }

        // Ends the current loop; true when the whole tween has completed (onComplete called).
        bool EndLoop()
        {
            Render(Position(duration));
            if (!active) return true;
            loopsDone++;
            if (loops > 0 && loopsDone >= loops)
            {
                active = false;
                onComplete?.Invoke();
                return true;
            }
            if (loopType == LoopType.Incremental) NextIncrement();
            return false;
        }

        // Jumps to the end and calls onComplete (no effect on infinite loops, as in DOTween).
        internal void CompleteNow()
        {
            if (!active || loops < 0 || TargetGone) return;
            if (!started) { started = true; Startup(); }
            while (!EndLoop()) { }
        }
    }

    public sealed class Sequence : Tween
    {
        readonly List<(float time, TweenCallback callback)> callbacks = new List<(float, TweenCallback)>();
        float last = -1;

        internal Sequence() { }

        internal void AddInterval(float interval) => duration += interval;

        internal void AddCallback(TweenCallback callback) => callbacks.Add((duration, callback));

        internal override void Startup() { }

        internal override void Render(float t)
        {
            float time = t * duration;
            if (time < last) last = -1;
            float from = last;
            last = time;
            for (int i = 0; i < callbacks.Count && active; i++)
                if (callbacks[i].time > from && callbacks[i].time <= time) callbacks[i].callback?.Invoke();
        }
    }

    // Holds the live tweens and the hidden player-loop object that advances them.
    static class TweenManager
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenComponent driver;

        internal static void Add(Tween tween)
        {
            if (driver == null)
            {
                // First tween, or the old driver was destroyed (e.g. EngineHost.Reset): start afresh.
                tweens.Clear();
                var go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                driver = go.AddComponent<DOTweenComponent>();
            }
            tweens.Add(tween);
        }

        internal static void Update(float dt)
        {
            foreach (Tween tween in tweens.ToArray())
                if (tween.active) tween.Advance(dt);
            tweens.RemoveAll(t => !t.active);
        }

        internal static int Kill(object target, bool complete)
        {
            int killed = 0;
            foreach (Tween tween in tweens.ToArray())
            {
                if (!tween.active || !ReferenceEquals(tween.target, target)) continue;
                tween.Kill(complete);
                killed++;
            }
            return killed;
        }
    }

    sealed class DOTweenComponent : MonoBehaviour
    {
        void Update() => TweenManager.Update(Time.deltaTime);
    }

    sealed class WaitForTween : CustomYieldInstruction
    {
        readonly Tween tween;
        internal WaitForTween(Tween tween) { this.tween = tween; }
        public override bool keepWaiting => tween.active;
    }
}
