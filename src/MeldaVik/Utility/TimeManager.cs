/*
 * New timers wait in _added and join the running list at the start of the next Update. A timer
 * registered inside a callback therefore first ticks a frame later, and the list being looped over
 * is never changed mid-loop. Each timer ticks with scaled or unscaled delta as it asked, and
 * finished timers are dropped after the pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MeldaVik.Core;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MeldaVik.Utility
{
    /// <summary>
    /// Runs the timers each frame. Kept across scenes; a scene load drops the timers not registered as persistent.
    /// </summary>
    public class TimeManager : SingletonComponent<TimeManager>
    {
        public static long ServerUnixTime;

        private readonly List<Timer> _timers = new List<Timer>();
        private readonly List<Timer> _added = new List<Timer>();

        public static TimeManager Instance
        {
            get { return _Instance; }
        }

        protected override void Awake()
        {
            base.Awake();
            // Only the surviving singleton subscribes; a duplicate's OnDestroy then removes a
            // handler it never added, which does nothing.
            if (_Instance == this)
            {
                DontDestroyOnLoad(gameObject);
                SceneManager.sceneLoaded += OnSceneLoaded;
            }
        }

        private void OnDestroy()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        // Persistent timers repeat until cancelled.
        public Timer RegisterTimer(float duration, Action onComplete, Action<float> onUpdate = null, bool isLooped = false,
            bool useRealTime = false, MonoBehaviour autoDestroyOwner = null, bool persistent = false)
        {
            // A timer whose owner is later destroyed also ends, even a persistent one.
            Timer timer = new Timer(duration, onComplete, onUpdate, isLooped || persistent, useRealTime, autoDestroyOwner, persistent);
            _added.Add(timer);
            return timer;
        }

        private void Update()
        {
            _timers.AddRange(_added);
            _added.Clear();

            foreach (Timer timer in _timers)
            {
                try
                {
                    timer.Update(timer.UseRealTime ? Time.unscaledDeltaTime : Time.deltaTime);
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                }
            }
            _timers.RemoveAll(t => t.IsDone);
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Queued timers are cancelled too. Cancel only flags them, without callback, and the
            // next Update removes them.
            foreach (Timer timer in _timers.Concat(_added))
            {
                if (!timer.Persistent)
                {
                    timer.Cancel();
                }
            }
        }
    }
}
