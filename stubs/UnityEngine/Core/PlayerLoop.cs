// Stands in for the Unity engine: the frame loop (stand-in only: PlayerLoop.Step), Time and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        // The player loop's own clock: the sum of the frames' steps (no time scale).
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime => deltaTime;
        /// <summary>
        /// This is the player loop's summed frame time here, so it stands still between Step calls.
        /// In Unity it is wall-clock time since startup and advances regardless of frames.
        /// </summary>
        public static float realtimeSinceStartup => time;
        public static int frameCount { get; internal set; }
    }

    public class YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal float resumeAt;
        internal int readyFrame;
        internal bool done;

        internal bool Ready()
        {
            if (Time.frameCount < readyFrame)
            {
                return false;
            }
            switch (wait)
            {
                case WaitForSeconds _: return Time.time >= resumeAt;
                case CustomYieldInstruction c: return !c.keepWaiting;
                case AsyncOperation op: return op.isDone;
                case Coroutine co: return co.done;
                default: return true;
            }
        }

        // Runs the routine up to its next wait; nested IEnumerators run inside it.
        internal void Advance()
        {
            while (!done)
            {
                if (stack.Count == 0)
                {
                    done = true;
                    return;
                }
                IEnumerator top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    done = true;
                    return;
                }
                if (!more)
                {
                    stack.Pop();
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                if (y is CustomYieldInstruction c && !c.keepWaiting)
                {
                    continue;
                }
                wait = y;
                readyFrame = Time.frameCount + 1;
                resumeAt = Time.time + (y is WaitForSeconds w ? w.seconds : 0);
                return;
            }
        }
    }

    public static class PlayerLoop
    {
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float at)> destroys = new List<(Object, float)>();

        // Raised once per Step, after the coroutines (the tweens advance on it).
        public static event Action<float> Frame;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            coroutines.Add(c);
            c.Advance();
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines)
            {
                if (c.owner == (object)owner)
                {
                    c.done = true;
                }
            }
        }

        internal static void DestroyLater(Object obj, float t) => destroys.Add((obj, Time.time + t));

        // One frame: time, Starts, Updates, coroutines, Frame (tweens), LateUpdates, then the destroys.
        public static void Step(float deltaTime)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += Time.deltaTime;

            MonoBehaviour[] all = GameObject.live.ToArray().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToArray();
            foreach (MonoBehaviour mb in all)
            {
                if (!mb.started && mb.enabledNow && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    mb.Send("Start");
                }
            }
            Send(all, "Update");
            Resume();
            Frame?.Invoke(Time.deltaTime);
            Send(all, "LateUpdate");

            foreach ((Object obj, float at) d in destroys.ToArray())
            {
                if (d.at <= Time.time)
                {
                    destroys.Remove(d);
                    Object.DestroyImmediate(d.obj);
                }
            }
        }

        static void Send(MonoBehaviour[] all, string message)
        {
            foreach (MonoBehaviour mb in all)
            {
                if (mb.started && mb.enabledNow && !mb.destroyed && mb.isActiveAndEnabled)
                {
                    mb.Send(message);
                }
            }
        }

        static void Resume()
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (!c.done && (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy))
                {
                    c.done = true;
                }
                if (!c.done && c.Ready())
                {
                    c.Advance();
                }
            }
            coroutines.RemoveAll(c => c.done);
        }
    }
}
