/*
 * Polyline helpers over PointF sequences: simplification, resampling into a chain at a fixed step,
 * and length. When the input is a Part, a method locks its points read-only, recurses on them and
 * unlocks in finally. Chain building reuses one cached ChainBuilder taken with
 * Interlocked.Exchange. A caller that finds the slot empty makes its own builder, and the last
 * caller to finish leaves its builder in the slot.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using Cylevo.InterMap.Geometry.Utilities;
using Cylevo.InterMap.Implementation;
using Cylevo.InterMap.Lines;

namespace Cylevo.InterMap.Geometry
{
    public static class LineOp
    {
        internal static PointF[] Simplify(IEnumerable<PointF> line, double tolerance, SimplifyMode simplifyMode = SimplifyMode.Center)
        {
            var part = line as Part;
            if(part != null)
            {
                var points = part.LockPoints(PartLockMode.ReadOnly);
                try
                {
                    return Simplify(points, tolerance, simplifyMode);
                }
                finally
                {
                    // The lock is released even when simplification throws.
                    part.UnlockPoints();
                }
            }
            // Arrays are used without copying; other sequences are copied into an array once.
            var pointsArray = line as PointF[] ?? line.ToArray();
            // Left and Right map to the matching LineUtilities flags, with tolerance narrowed to
            // float.
            if(simplifyMode == SimplifyMode.Left)
                return LineUtilities.SimplifyLine(pointsArray, LineUtilities.SimplifyLineFlags.Left, (float)tolerance);
            if(simplifyMode == SimplifyMode.Right) return LineUtilities.SimplifyLine(pointsArray, LineUtilities.SimplifyLineFlags.Right, (float)tolerance);
            if(simplifyMode == SimplifyMode.Center) throw new System.NotImplementedException();
            // Any other mode value throws ArgumentException naming the mode.
            throw new System.ArgumentException(string.Format("Недопустимый режим упрощения {0}", simplifyMode));
        }

        public static PointF[] BuildChain(this IEnumerable<PointF> line, double step, double shift = 0)
        {
            // Zero or negative steps are rejected before any points are read or locked.
            if(step <= 0)
                throw new System.ArgumentOutOfRangeException("step", "Параметр step должен быть положительным");
            var part = line as Part;
            if(part != null)
            {
                var points = part.LockPoints(PartLockMode.ReadOnly);
                try
                {
                    return BuildChain(points, step, shift);
                }
                finally
                {
                    part.UnlockPoints();
                }
            }
            // Taking the builder and nulling the slot in one atomic step means no two threads
            // share a builder.
            var builder = Interlocked.Exchange(ref _FreeChainBuilder, null) ?? new ChainBuilder();
            try
            {
                // ICollection inputs are passed as they are; other sequences are copied into an
                // array.
                var pointsCollection = line as ICollection<PointF> ?? line.ToArray();
                // The shift is negated here, so shift 2 reaches the builder as -2.
                builder.BuildChain(pointsCollection, step, -shift, out PointF[] resultPoints);
                return resultPoints;
            }
            finally
            {
                // The builder goes back to the slot even on exception, and a plain write may
                // replace a builder another thread just returned.
                _FreeChainBuilder = builder;
            }
        }

        /// <summary>
        /// Follows the same steps as BuildChain, but calls the builder overload that produces
        /// ChainPointF values.
        /// </summary>
        public static ChainPointF[] BuildChainWithPositions(IEnumerable<PointF> line, double step, double shift = 0)
        {
            if(step <= 0)
                throw new System.ArgumentOutOfRangeException("step", "Параметр step должен быть положительным");
            var part = line as Part;
            if(part != null)
            {
                var points = part.LockPoints(PartLockMode.ReadOnly);
                try
                {
                    return BuildChainWithPositions(points, step, shift);
                }
                finally
                {
                    part.UnlockPoints();
                }
            }
            var builder = Interlocked.Exchange(ref _FreeChainBuilder, null) ?? new ChainBuilder();
            try
            {
                var pointsCollection = line as ICollection<PointF> ?? line.ToArray();
                builder.BuildChain(pointsCollection, step, -shift, out ChainPointF[] resultPoints);
                return resultPoints;
            }
            finally
            {
                _FreeChainBuilder = builder;
            }
        }

        /// <summary>
        /// Sums, in double, the straight distances between consecutive points. An empty or
        /// single-point sequence gives 0. For example, (0,0), (3,4), (3,10) gives 5 + 6 = 11.
        /// </summary>
        public static double Length(this IEnumerable<PointF> line)
        {
            using(var enumerator = line.GetEnumerator())
            {
                if(!enumerator.MoveNext())
                    return 0;
                double result = 0.0;
                var pt2 = enumerator.Current;
                while(enumerator.MoveNext())
                {
                    var pt1 = pt2;
                    pt2 = enumerator.Current;
                    double dx = pt2.X - pt1.X;
                    double dy = pt2.Y - pt1.Y;
                    result += System.Math.Sqrt(dx * dx + dy * dy);
                }
                return result;
            }
        }

        /// <summary>
        /// One builder shared by all threads; it is null while a caller holds it.
        /// </summary>
        private static ChainBuilder _FreeChainBuilder;
    }
}
