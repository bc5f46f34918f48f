/*
 * Counts the time TimeManager feeds it and fires callbacks: onUpdate with the total elapsed time
 * each tick, and onComplete once the duration is reached. A one-shot timer is marked done before
 * onComplete runs, so a throwing callback cannot fire it again. A timer given an owner ends
 * silently once that owner is destroyed.
 */
using System;
using UnityEngine;

namespace MeldaVik.Utility
{
    public class Timer
    {
        private readonly float _duration;
        private readonly Action _onComplete;
        private readonly Action<float> _onUpdate;
        private readonly bool _isLooped;
        private readonly MonoBehaviour _owner;
        /// <summary>
        /// Records that an owner was given at all, since a Unity object compares equal to null both
        /// when absent and when destroyed.
        /// </summary>
        private readonly bool _hasOwner;
        private float _elapsed;

        public bool UseRealTime { get; private set; }
        public bool Persistent { get; private set; }
        public bool IsDone { get; private set; }

        public Timer(float duration, Action onComplete, Action<float> onUpdate, bool isLooped, bool useRealTime, MonoBehaviour autoDestroyOwner, bool persistent)
        {
            _duration = duration;
            _onComplete = onComplete;
            _onUpdate = onUpdate;
            _isLooped = isLooped;
            _owner = autoDestroyOwner;
            _hasOwner = autoDestroyOwner != null;
            UseRealTime = useRealTime;
            Persistent = persistent;
        }

        public void Cancel(bool useCallback = false)
        {
            if (IsDone)
            {
                return;
            }
            IsDone = true;
            // Cancel(true) runs onComplete once, even for a looped timer; any later Cancel returns
            // early.
            if (useCallback && _onComplete != null)
            {
                _onComplete();
            }
        }

        public void Update(float deltaTime)
        {
            if (IsDone)
            {
                return;
            }
            if (_hasOwner && _owner == null)
            {
                IsDone = true;
                return;
            }

            _elapsed += deltaTime;
            if (_onUpdate != null)
            {
                _onUpdate(_elapsed);
            }
            // A duration of 0 completes on the first tick.
            if (_elapsed < _duration)
            {
                return;
            }

            if (_isLooped)
            {
                // Subtracting keeps the overshoot: duration 1 and elapsed 1.3 leaves 0.3, and a
                // tick longer than two durations still fires only once.
                _elapsed -= _duration;
            }
            else
            {
                IsDone = true;
            }
            if (_onComplete != null)
            {
                _onComplete();
            }
        }
    }
}
