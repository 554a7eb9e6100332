/*
 * Extension methods that apply an IGeoTransform to primitives and extents. Each primitive overload
 * hands its items to Primitive.Transform. The collection overloads run those calls through PLINQ
 * and keep the input order. An extent is not mapped by its corners alone. Its boundary is sampled
 * at a step chosen by whether the extent looks geodetic, each sample is transformed, and the
 * min/max of the results becomes the new extent. The ExtentF overload goes through the ExtentD
 * one.
 */
using System.Collections.Generic;
using System.Linq;
using Cylevo.InterMap.Geometry.Exceptions;

namespace Cylevo.InterMap.Geometry
{
    public static class GeoTransformExtensions
    {
        /// <summary>
        /// Range used to decide whether an extent is geodetic when its code is not one of the two
        /// listed; longitude is allowed out to ±270.
        /// </summary>
        private static readonly ExtentD MaxGeodeticBounds = new ExtentD(-270, -90, 270, 90, 0); 
        private const int WGS84_EPSG = 4326;
        private const int SK42_EPSG = 4284;
        /// <summary>
        /// Edge sampling interval: one degree for geodetic extents, otherwise METER_STEP, so a
        /// metric extent 3,000,000 wide is sampled at 0, 1e6, 2e6 and 3e6.
        /// </summary>
        private const double DEGREE_STEP = 1;
        private const double METER_STEP = 1000000;

        /// <summary>
        /// Выполняет геопреобразование примитива
        /// </summary>
        public static Primitive Transform(this IGeoTransform geoTransform, Primitive primitive)
        {
            return primitive.Transform(geoTransform);
        }

        /// <summary>
        /// Выполняет геопреобразование последовательности примитивов
        /// </summary>
        public static IEnumerable<Primitive> Transform(this IEnumerable<Primitive> primitives, IGeoTransform geoTransform)
        {
            // AsOrdered keeps results in input order despite parallel execution; the returned
            // query is deferred, so the transforms run on each enumeration.
            return primitives.AsParallel().AsOrdered().Select(primitive => primitive.Transform(geoTransform));
        }

        /// <summary>
        /// Выполняет геопреобразование последовательности примитивов
        /// </summary>
        public static IEnumerable<Primitive> Transform(this IGeoTransform geoTransform, IEnumerable<Primitive> primitives)
        {
            return primitives.AsParallel().AsOrdered().Select(primitive => primitive.Transform(geoTransform));
        }

        /// <summary>
        /// Выполняет геопреобразование коллекции примитивов
        /// </summary>
        public static List<Primitive> Transform(this IGeoTransform geoTransform, IList<Primitive> primitives)
        {
            // ToList runs the parallel query at once, unlike the IEnumerable overloads.
            return primitives.AsParallel().AsOrdered().Select(primitive => primitive.Transform(geoTransform)).ToList();
        }

        /// <summary>
        /// Выполняет геопреобразование массива примитивов
        /// </summary>
        public static Primitive[] Transform(this IGeoTransform geoTransform, Primitive[] primitives)
        {
            return primitives.AsParallel().AsOrdered().Select(primitive => primitive.Transform(geoTransform)).ToArray();
        }

        /// <summary>
        /// Create a new instance of <see cref="ExtentF"/> with bounds like transformed
        /// </summary>
        public static ExtentF Transform(this IGeoTransform geoTransform, ExtentF extent)
        {
            return (ExtentF)Transform(geoTransform, (ExtentD)extent);
        }

        /// <summary>
        /// Create a new instance of <see cref="ExtentD"/> with bounds like transformed
        /// Internally performs multiple point transforms and then extracts min/max bounds
        /// </summary>
        public static ExtentD Transform(this IGeoTransform geoTransform, ExtentD extent)
        {
            // A code of 0 is accepted by any transform; a non-zero code must equal the transform's
            // source code.
            if (extent.CoordinateSystemCode != geoTransform.CodeFrom && extent.CoordinateSystemCode != 0)
                throw new IncompatibleCoordinateSystemsException(extent.CoordinateSystemCode, geoTransform.CodeFrom);

            var step = _IsGeodetic(extent) ? DEGREE_STEP : METER_STEP;
            
            // The accumulators start at opposite infinities so the first transformed point sets
            // all four bounds.
            var xMin = double.PositiveInfinity;
            var yMin = double.PositiveInfinity;
            var xMax = double.NegativeInfinity;
            var yMax = double.NegativeInfinity;

            // Walks the bottom edge rightward and the top edge leftward, so the first pass samples
            // the bottom-left and top-right corners. Example: a geodetic extent 3 degrees wide
            // gives x = 0, 1, 2, 3 and eight transformed points.
            for (var x = 0.0; x <= extent.Width; x += step)
            {
                var leftBottom = geoTransform.Transform(new PointD(extent.XMin + x, extent.YMin));
                var rightUpper = geoTransform.Transform(new PointD(extent.XMax - x, extent.YMax));

                if (leftBottom.X < xMin)
                    xMin = leftBottom.X;
                if (leftBottom.Y < yMin)
                    yMin = leftBottom.Y;
                if (leftBottom.X > xMax)
                    xMax = leftBottom.X;
                if (leftBottom.Y > yMax)
                    yMax = leftBottom.Y;

                if (rightUpper.X < xMin)
                    xMin = rightUpper.X;
                if (rightUpper.Y < yMin)
                    yMin = rightUpper.Y;
                if (rightUpper.X > xMax)
                    xMax = rightUpper.X;
                if (rightUpper.Y > yMax)
                    yMax = rightUpper.Y;
            }

            // Walks the right edge upward and the left edge downward; the first pass adds the
            // bottom-right and top-left corners, so all four corners are included whatever the
            // step.
            for (var y = 0.0; y <= extent.Height; y += step)
            {
                var rightBottom = geoTransform.Transform(new PointD(extent.XMax, extent.YMin + y));
                var leftUpper = geoTransform.Transform(new PointD(extent.XMin, extent.YMax - y));

                if (rightBottom.X < xMin)
                    xMin = rightBottom.X;
                if (rightBottom.Y < yMin)
                    yMin = rightBottom.Y;
                if (rightBottom.X > xMax)
                    xMax = rightBottom.X;
                if (rightBottom.Y > yMax)
                    yMax = rightBottom.Y;

                if (leftUpper.X < xMin)
                    xMin = leftUpper.X;
                if (leftUpper.Y < yMin)
                    yMin = leftUpper.Y;
                if (leftUpper.X > xMax)
                    xMax = leftUpper.X;
                if (leftUpper.Y > yMax)
                    yMax = leftUpper.Y;
            }

            // The result is tagged with the target code rather than the source code.
            return new ExtentD(xMin, yMin, xMax, yMax, geoTransform.CodeTo);
        }

        internal static bool _IsGeodetic(this ExtentD extent)
        {
            // Either listed geographic code counts as geodetic whatever the coordinates; any other
            // code falls back to the range check.
            if (extent.CoordinateSystemCode == WGS84_EPSG || extent.CoordinateSystemCode == SK42_EPSG)
                return true;

            return extent.IsInside(MaxGeodeticBounds);
        }
    }
}
