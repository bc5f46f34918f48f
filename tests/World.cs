using System;
using UnityEngine;

namespace MeldaVik.Tests
{
    // Drives the engine stand-in's frames for the tests, as the host does.
    internal static class World
    {
        public const float Frame = 1f / 60f;

        public static void Step(float seconds)
        {
            // Steps whole frames of 1/60 s: 0.1 seconds runs about 6 frames.
            for (float t = 0; t < seconds; t += Frame)
            {
                PlayerLoop.Step(Frame);
            }
        }

        // Runs frames until the condition holds, failing after the given seconds of frames.
        public static void Until(Func<bool> condition, float seconds = 10, string what = "condition")
        {
            // The limit is in wall-clock seconds, however many frames run in that time.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    throw new TimeoutException("timed out waiting for " + what);
                }
                PlayerLoop.Step(Frame);
                // A 1 ms pause between frames stops this loop from taking a whole core.
                System.Threading.Thread.Sleep(1);
            }
        }
    }
}
