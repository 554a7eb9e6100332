/*
 * String-level geometry operations on WKT. Each method parses its input into a Primitive, runs a
 * PrimitiveOp operation and writes the result back as WKT. Union and Intersection fold the inputs
 * left to right, and GetDistance brings a point and a shape into one map coordinate system before
 * measuring. ExtendAndUnionPoints turns points into small rectangles before merging.
 */
using System;
using System.Drawing;
using System.Linq;
using Cylevo.CS3.Engine.Common.Helpers;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;

namespace Cylevo.CS3.Engine.Common
{
    public static class WktOperations
    {
        public static string Union(params string[] geometries)
        {
            if (geometries.Length == 0)
                throw new ArgumentException(nameof(geometries));

            // A single geometry is returned as given, without parsing, so its text is kept
            // exactly.
            if (geometries.Length == 1)
                return geometries[0];

            var primitives = PrimitiveHelper.ToPrimitiveFromWkt(geometries[0]);

            // Left fold: with three inputs the result is Union(Union(g0, g1), g2); Intersection
            // below folds the same way.
            for (int i = 1; i < geometries.Length; i++)
                primitives = PrimitiveOp.Union(primitives, PrimitiveHelper.ToPrimitiveFromWkt(geometries[i]));

            return primitives.ToWkt();
        }

        public static string Intersection(params string[] geometries)
        {
            if (geometries.Length == 0)
                throw new ArgumentException(nameof(geometries));

            if (geometries.Length == 1)
                return geometries[0];

            var primitives = PrimitiveHelper.ToPrimitiveFromWkt(geometries[0]);

            for (int i = 1; i < geometries.Length; i++)
                primitives = PrimitiveOp.Intersection(primitives, PrimitiveHelper.ToPrimitiveFromWkt(geometries[i]));

            return primitives.ToWkt();
        }

        private const int DEGREE_OF_LONGITUDE = 111319;

        /// <summary>
        /// The point is built with longitude as X and latitude as Y. It and the shape are each
        /// reprojected into mapCoordSystem only when their codes differ, and the distance is
        /// measured there, with the point narrowed to float. An empty wkt throws ArgumentException.
        /// </summary>
        public static double GetDistance(double lattitude, double longitude, int coordSystemCodePoint, string wkt, int coordSystemCodeWkt, int mapCoordSystem)
        {
            if(wkt.Length == 0)
                throw new ArgumentException(nameof(wkt));

            var primitive = PrimitiveHelper.ToPrimitiveFromWkt(wkt);

            PointD point = new PointD(longitude, lattitude);
            point = Transform(point, coordSystemCodePoint, mapCoordSystem);

            primitive = Transform(primitive, coordSystemCodeWkt, mapCoordSystem);

            PointF p;
            return PrimitiveOp.GetDistance(out p, new PointF((float)point.X, (float)point.Y), primitive);
        }

        public static string Center(string wkt)
        {
            return PrimitiveFactory.Point(PrimitiveOp.GetCenter(Primitive.FromWkt(wkt))).ToWkt();
        }

        public static string[] Split(string geometry)
        {
            if(string.IsNullOrEmpty(geometry))
                throw new ArgumentException(nameof(geometry));

            var primitive = PrimitiveHelper.ToPrimitiveFromWkt(geometry);

            // A one-part primitive comes back as a one-element array without calling Split.
            if( primitive.Count == 1)
                return new string[] {primitive.ToWkt()};

            return PrimitiveOp.Split(primitive).Select(p => p.ToWkt()).ToArray();
        }

        public static string ExtendAndUnionPoints(string[] geometries, float length)
        {
            if (length <= 0)
                throw new Exception("Неверная величина входного параметра length");
            if (geometries.Length == 0)
                throw new ArgumentException(nameof(geometries));

            Primitive p = null;

            for (int i = 0; i < geometries.Length; i++)
            {
                Primitive pr = PrimitiveHelper.ToPrimitiveFromWkt(geometries[i]);

                if (pr.GeometryType == GeometryType.Point)
                {
                    // Point coordinates are taken as degrees, X longitude and Y latitude, and the
                    // point becomes the centre of a rectangle. Its height is length /
                    // DEGREE_OF_LONGITUDE, and its width is length divided by DEGREE_OF_LONGITUDE
                    // × cos(latitude). Example: length 1000 at latitude 60 gives about 0.00898
                    // high and 0.01797 wide.
                    PointF pt = pr[0][0];

                    float yHeightOfDegree = length / DEGREE_OF_LONGITUDE;
                    float xWidthOfDegree = (float)Math.Cos(GeoUtils.GradToRadian(pt.Y)) * DEGREE_OF_LONGITUDE;
                    float xWidthOfDistance = length / xWidthOfDegree;

                    float x = pt.X - xWidthOfDistance / 2;
                    float y = pt.Y - yHeightOfDegree / 2;

                    pr = PrimitiveFactory.Rectangle(new RectangleF(x, y, xWidthOfDistance, yHeightOfDegree), GeometryType.Polygon);
                }

                // The first geometry seeds the result; non-point geometries are merged unchanged.
                p = p != null ? PrimitiveOp.Union(p, pr) : pr;
            }

            return p.ToWkt();
        }

        private static PointD Transform(PointD point, int sourceCoordSystemCode, int targetCoordSystemCode)
        {
            // Equal codes skip the transform; either way a new PointD is returned.
            if (sourceCoordSystemCode != targetCoordSystemCode)
            {
                var geoTransform = GeoTransform.FromCodes(sourceCoordSystemCode, targetCoordSystemCode);
                point = geoTransform.Transform(point);
            }
            return new PointD(point.X, point.Y);
        }

        private static Primitive Transform(Primitive primitive, int sourceCoordSystemCode, int targetCoordSystemCode)
        {
            Primitive newPrimitive = primitive;
            if (sourceCoordSystemCode != targetCoordSystemCode)
            {
                var geoTransform = GeoTransform.FromCodes(sourceCoordSystemCode, targetCoordSystemCode);
                newPrimitive = primitive.Transform(geoTransform);
            }
            return newPrimitive;
        }
    }
}
