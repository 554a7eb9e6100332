/*
 * Helpers for piecewise-linear table lookup. Search finds the segment index i whose bounds at i
 * and i+1 bracket a value, in a 1-D array or in one column of a matrix. It works for ascending or
 * descending data and clamps to the first or last segment when the value is out of range. The
 * lerp-factor methods then give the value's fraction along that segment, and Lerp maps a fraction
 * back onto another pair of values.
 */
namespace Cylevo.CS3.Engine.Flood.DamControl.Utils
{
    static class InterpolationUtils
    {
        // Search Most Bottom Left Cell.
        public static int Search(double[] array, double value)
        {
            // The XOR is true only when the value lies on different sides of the two bounds; for
            // [10, 20, 30] a value of 25 returns 1, and so does 20, since 20 < 20 is false.
            for (int levelIndex = 0; levelIndex < array.Length - 1; levelIndex++)
            {
                if (value < array[levelIndex] ^ value < array[levelIndex + 1])
                    return levelIndex;
            }

            // No segment crosses the value, so clamp by direction: 35 in [10, 20, 30] gives 1
            // (Length - 2); a NaN value fails every comparison and throws.
            var first = array[0];
            var last = array[array.Length - 1];

            if (first < last)
            {
                if (value <= first)
                    return 0;

                if (value >= last)
                    return array.Length - 2;

                throw new InvalidCaseException();
            }
            else if (first >= last)
            {
                if (value >= first)
                    return 0;

                if (value <= last)
                    return array.Length - 2;

                throw new InvalidCaseException();
            }

            throw new InvalidCaseException();
        }

        /// <summary>
        /// Same search, run down column col across the matrix rows.
        /// </summary>
        public static int Search(double[,] matrix, int col, double value)
        {
            int rows = matrix.GetLength(0);

            for (int i = 0; i < rows - 1; i++)
            {
                if (value < matrix[i, col] ^ value < matrix[i + 1, col])
                    return i;
            }

            var first = matrix[0, col];
            var last = matrix[rows - 1, col];

            if (first < last)
            {
                if (value <= first)
                    return 0;

                if (value >= last)
                    return rows - 2;

                throw new InvalidCaseException();
            }
            else if (first >= last)
            {
                if (value >= first)
                    return 0;

                if (value <= last)
                    return rows - 2;

                throw new InvalidCaseException();
            }

            throw new InvalidCaseException();
        }

        public static double GetLerpFactor(double start, double end, double value)
        {
            // Equal bounds return 0 instead of dividing by zero.
            if (end == start)
                return 0;

            return (value - start) / (end - start);
        }

        public static double GetClampedLerpFactor(double start, double end, double value)
        {
            if (end == start)
                return 0;

            // Example: start 10, end 20, value 25 gives 1.5, which is clamped to 1.
            double factor = (value - start) / (end - start);

            if (factor < 0)
                return 0;

            if (factor > 1)
                return 1;

            return factor;
        }

        public static double Lerp(double start, double end, double t)
        {
            // A t outside 0..1 extrapolates beyond start or end.
            return start + (end - start) * t;
        }
    }
}
