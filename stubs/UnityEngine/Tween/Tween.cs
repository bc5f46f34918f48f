// Stands in for the DigitalRuby tween asset: gameObject.Tween(...) with easing functions, advanced each frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DigitalRuby.Tween
{
    public interface ITween<T> where T : struct
    {
        T CurrentValue { get; }
        float CurrentProgress { get; }
    }

    public class Tween<T> : ITween<T> where T : struct
    {
        private readonly T _start;
        private readonly T _end;
        private readonly float _duration;
        private readonly Func<float, float> _scaleFunc;
        private readonly Func<T, T, float, T> _lerp;
        private readonly Action<ITween<T>> _progress;
        private readonly Action<ITween<T>> _completion;
        private float _elapsed;

        public T CurrentValue { get; private set; }
        public float CurrentProgress { get; private set; }

        internal Tween(T start, T end, float duration, Func<float, float> scaleFunc, Func<T, T, float, T> lerp,
            Action<ITween<T>> progress, Action<ITween<T>> completion)
        {
            _start = start;
            _end = end;
            _duration = duration;
            _scaleFunc = scaleFunc;
            _lerp = lerp;
            _progress = progress;
            _completion = completion;
            CurrentValue = start;
        }

        // Advances by the frame's time; returns true once finished (after the completion call).
        internal bool Step(float deltaTime)
        {
            _elapsed += deltaTime;
            float time = _duration <= 0f ? 1f : Math.Min(_elapsed / _duration, 1f);
            CurrentProgress = _scaleFunc(time);
            CurrentValue = _lerp(_start, _end, CurrentProgress);
            _progress?.Invoke(this);
            if (time < 1f)
            {
                return false;
            }
            _completion?.Invoke(this);
            return true;
        }
    }

    public static class TweenFactory
    {
        private class Running
        {
            public GameObject gameObject;
            public object key;
            public Func<float, bool> step;
            public bool stopped;
        }

        private static readonly List<Running> tweens = new List<Running>();

        static TweenFactory()
        {
            PlayerLoop.Frame += Update;
        }

        // A new tween replaces the running one with the same key on the same object.
        internal static Tween<T> Add<T>(GameObject gameObject, object key, Tween<T> tween) where T : struct
        {
            foreach (Running running in tweens)
            {
                if (ReferenceEquals(running.gameObject, gameObject) && Equals(running.key, key))
                {
                    running.stopped = true;
                }
            }
            tweens.RemoveAll(r => r.stopped);
            tweens.Add(new Running { gameObject = gameObject, key = key, step = tween.Step });
            return tween;
        }

        private static void Update(float deltaTime)
        {
            foreach (Running running in tweens.ToArray())
            {
                if (!running.stopped && (running.gameObject == null || running.step(deltaTime)))
                {
                    running.stopped = true;
                }
            }
            tweens.RemoveAll(r => r.stopped);
        }
    }

    public static class GameObjectTweenExtensions
    {
        public static Tween<float> Tween(this GameObject gameObject, object key, float start, float end, float duration,
            Func<float, float> scaleFunc, Action<ITween<float>> progress, Action<ITween<float>> completion = null)
        {
            return TweenFactory.Add(gameObject, key,
                new Tween<float>(start, end, duration, scaleFunc, (a, b, p) => a + (b - a) * p, progress, completion));
        }

        public static Tween<Vector3> Tween(this GameObject gameObject, object key, Vector3 start, Vector3 end, float duration,
            Func<float, float> scaleFunc, Action<ITween<Vector3>> progress, Action<ITween<Vector3>> completion = null)
        {
            return TweenFactory.Add(gameObject, key,
                new Tween<Vector3>(start, end, duration, scaleFunc, (a, b, p) => a + (b - a) * p, progress, completion));
        }
    }

    public static class TweenScaleFunctions
    {
        public static readonly Func<float, float> Linear = p => p;
        public static readonly Func<float, float> QuadraticEaseOut = p => -p * (p - 2f);
        public static readonly Func<float, float> QuadraticEaseInOut = p => p < 0.5f ? 2f * p * p : -2f * p * p + 4f * p - 1f;
        public static readonly Func<float, float> CubicEaseInOut = p => p < 0.5f ? 4f * p * p * p : 0.5f * (2f * p - 2f) * (2f * p - 2f) * (2f * p - 2f) + 1f;
        public static readonly Func<float, float> SineEaseInOut = p => -0.5f * (MathF.Cos(MathF.PI * p) - 1f);
    }
}
