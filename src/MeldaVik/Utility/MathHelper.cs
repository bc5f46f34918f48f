/*
 * Hands out increasing integers from 1; the atomic increment gives concurrent calls distinct
 * values.
 */
using System.Threading;

namespace MeldaVik.Utility
{
    public static class MathHelper
    {
        private static int _lastUnique;

        public static int GetUniqueInteger()
        {
            return Interlocked.Increment(ref _lastUnique);
        }
    }
}
