/*
 * Reduces a primitive to a few key points per part and keeps its geometry type. Each part of the
 * source is visited in order, and the points chosen by the geometry type are appended as a new
 * part of a fresh primitive.
 */
using System;
using Cylevo.InterMap.Geometry;
using System.Drawing.Drawing2D;
using System.Drawing;

namespace Cylevo.InterMap.Helpers
{
    /// <summary>
    /// Вспомогательные функции для геометрических примитивов.
    /// </summary>
    public static class PrimitiveHelper
    {
        /// <summary>
        /// Создание примитива, содержащего только ключевые точки.
        /// </summary>
        /// <param name="primitive"></param>
        /// <returns></returns>
        public static Primitive GetSimplePrimitive(Primitive primitive)
        {
            Primitive primitiveResult = new Primitive(primitive.GeometryType, 0);
            foreach (Part part in primitive)
            {
                PointF[] points;
                switch (primitive.GeometryType)
            {
                    case GeometryType.Point:
                        points = new PointF[] { part[0] };
                        break;
                    case GeometryType.LineString:
                        // A line keeps its first and last points; a one-point part gives the same
                        // point twice.
                        points = new PointF[] { part[0], part[part.Count - 1] };
                        break;
                    case GeometryType.Polygon:
                        // A polygon also keeps the middle index, rounded down: 5 points give
                        // indices 0, 2, 4, and 4 points give 0, 2, 3.
                        points = new PointF[] { part[0], part[part.Count / 2], part[part.Count - 1] };
                        break;
                    default:
                        // Any other geometry type stops the whole conversion with a plain
                        // Exception.
                        throw new Exception();
                }

                primitiveResult.AddPart(points);
            }
            return primitiveResult;
        }
    }
}
