/*
 * Checks the framework's message queue, timers and animation queue, each advanced by World.Step or
 * MessageManager.Update. Messages added with AddMessage wait in a queue until Update hands them to
 * the handlers registered for their type. Timers count down in stepped world time, and persistence
 * decides whether a timer survives a scene load. The last two tests start the game first; the
 * first two don't.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MeldaVik.AssetManagement;
using MeldaVik.MessagingSystem;
using MeldaVik.Utility;
using Xunit;

namespace MeldaVik.Tests
{
    public class FrameworkTests
    {
        /// <summary>
        /// A message type used only in these tests, routed by its type to the handlers registered
        /// below, with CanBroadcast set by its constructor.
        /// </summary>
        private class PingMessage : Message
        {
            public PingMessage(bool broadcast)
            {
                CanBroadcast = broadcast;
            }
        }

        [Fact]
        public void MessagesStopAtTheFirstTakerUnlessBroadcast()
        {
            List<string> calls = new List<string>();
            // Both handlers return true, so a message that can't broadcast stops after the first;
            // only a broadcast one also reaches the second.
            MessageManager.MessageHandler first = m => { calls.Add("first"); return true; };
            MessageManager.MessageHandler second = m => { calls.Add("second"); return true; };
            MessageManager.AddHandler(typeof(PingMessage), first);
            MessageManager.AddHandler(typeof(PingMessage), second);
            try
            {
                MessageManager.AddMessage(new PingMessage(false));
                // AddMessage only queues the message; nothing is handled until Update runs.
                Assert.Empty(calls);
                MessageManager.Update();
                Assert.Equal(new[] { "first" }, calls);

                calls.Clear();
                MessageManager.AddMessage(new PingMessage(true));
                MessageManager.Update();
                Assert.Equal(new[] { "first", "second" }, calls);

                calls.Clear();
                MessageManager.RemoveHandler(typeof(PingMessage), first);
                // A message added from another thread is still delivered by the next Update on
                // this thread, now only to the second handler.
                Task.Run(() => MessageManager.AddMessage(new PingMessage(false))).Wait();
                MessageManager.Update();
                Assert.Equal(new[] { "second" }, calls);
            }
            finally
            {
                // The first handler may already have been removed by this point.
                MessageManager.RemoveHandler(typeof(PingMessage), first);
                MessageManager.RemoveHandler(typeof(PingMessage), second);
            }
        }

        [Fact]
        public void TimersFireOnceLoopAndCancel()
        {
            int once = 0, looped = 0, cancelledQuietly = 0, cancelledWithCallback = 0;
            TimeManager.Instance.RegisterTimer(1, () => once++);
            // Looping with a 0.5 interval over 0.1 + 1.6 = 1.7 seconds, it fires at 0.5, 1.0 and
            // 1.5: three times.
            Timer loop = TimeManager.Instance.RegisterTimer(0.5f, () => looped++, null, true);
            Timer quiet = TimeManager.Instance.RegisterTimer(1, () => cancelledQuietly++, null, false, false, null);
            Timer loud = TimeManager.Instance.RegisterTimer(1, () => cancelledWithCallback++);

            World.Step(0.1f);
            // Cancel() drops the timer without running its callback, while Cancel(true) runs the
            // callback once; the one-second timer left alone fires once.
            quiet.Cancel();
            loud.Cancel(true);
            World.Step(1.6f);

            Assert.Equal(1, once);
            Assert.Equal(3, looped);
            Assert.Equal(0, cancelledQuietly);
            Assert.Equal(1, cancelledWithCallback);
            Assert.True(quiet.IsDone);
            Assert.False(loop.IsDone);
            loop.Cancel();
        }

        [Fact]
        public void QueuedAnimationsWaitOutTheirDelaysTogether()
        {
            Game.Start();
            UnityEngine.GameObject unit = new UnityEngine.GameObject("Animated");
            UnityEngine.Animator animator = unit.AddComponent<UnityEngine.Animator>();
            // Each animation has a 0.5 delay; after 0.6 seconds both are at or below zero, which a
            // queue that started the second after the first (1.0 in all) would not reach.
            AnimationBase first = new AnimationBase(animator, "SkillPerform", 0.5f), second = new AnimationBase(animator, "FnishSkillPerform", 0.5f);
            AnimationManager.Instance.AddAnimation(first);
            AnimationManager.Instance.AddAnimation(second);
            World.Step(0.6f);
            UnityEngine.Object.Destroy(unit);
            Assert.True(first.Delay <= 0 && second.Delay <= 0);
        }

        [Fact]
        public void OnlyPersistentTimersOutliveASceneLoad()
        {
            Game.Start();
            int persistent = 0, plain = 0;
            // Over the 0.1 + 1.1 = 1.2 seconds stepped, it fires at 0.5 and 1.0, counting 2 across
            // the scene load.
            Timer kept = TimeManager.Instance.RegisterTimer(0.5f, () => persistent++, persistent: true);
            Timer dropped = TimeManager.Instance.RegisterTimer(0.5f, () => plain++);
            World.Step(0.1f);

            // The scene load comes at 0.1 seconds, before the plain timer's first firing, so it
            // never runs and reports done.
            UnityEngine.SceneManagement.SceneManager.LoadScene("Menu_UI");
            World.Step(1.1f);

            Assert.Equal(2, persistent);
            Assert.Equal(0, plain);
            Assert.True(dropped.IsDone);
            kept.Cancel();
        }
    }
}
