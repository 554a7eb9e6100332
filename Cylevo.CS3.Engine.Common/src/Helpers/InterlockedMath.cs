/*
 * Lock-free atomic updates of a shared float, built on compare-and-swap retry loops. Each method
 * reads the current value, computes the new one and retries if another thread changed the location
 * in between.
 */
using System.Threading;

namespace Cylevo.CS3.Engine.Common.Helpers
{
    public static class InterlockedMath
    {
        /// <summary>
        /// Raises location to value only if it is lower, and returns what is left in location. For
        /// example, location 3 and value 5 store and return 5, while location 7 returns 7 with no
        /// write.
        /// </summary>
        public static float InterlockedSetMax(ref float location, float value)
        {
            float initialValue;
            do
            {
                initialValue = location;
                if (initialValue >= value) return initialValue;
            } while (Interlocked.CompareExchange(ref location, value, initialValue) != initialValue);

            return value;
        }

        /// <summary>
        /// Mirror of InterlockedSetMax: lowers location to value only when location is greater, and
        /// returns the value left there.
        /// </summary>
        public static float InterlockedSetMin(ref float location, float value)
        {
            float initialValue;
            do
            {
                initialValue = location;
                if (initialValue <= value) return initialValue; // No need to change
            } while (Interlocked.CompareExchange(ref location, value, initialValue) != initialValue);

            return value;
        }

        /// <summary>
        /// Returns the sum this thread stored; for example, location 2.5 plus 1 gives 3.5.
        /// </summary>
        public static float InterlockedAdd(ref float location, float value)
        {
            float initialValue;
            float newValue;
            do
            {
                initialValue = location;
                newValue = initialValue + value;
            } while (!SameValue(Interlocked.CompareExchange(ref location, newValue, initialValue), initialValue));

            return newValue;
        }

        /// <summary>
        /// NaN never equals itself, so a plain comparison would keep retrying forever once location
        /// holds NaN. This check treats two NaNs as the same value.
        /// </summary>
        private static bool SameValue(float a, float b)
        {
            return a == b || (float.IsNaN(a) && float.IsNaN(b));
        }

        public static float InterlockedMul(ref float location, float value)
        {
            float initialValue;
            float newValue;
            do
            {
                initialValue = location;
                newValue = initialValue * value;
            } while (!SameValue(Interlocked.CompareExchange(ref location, newValue, initialValue), initialValue));

            return newValue;
        }
    }
}
