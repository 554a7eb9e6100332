using System;
using System.Drawing;
using Cylevo.CS3.Engine.Common.Calculators;
using System.Collections.Generic;
using System.Linq;
using Cylevo.InterMap.Geometry;

namespace Cylevo.CS3.Engine.Common.Helpers
{
    /// <summary>
    /// Набор методов вспомогательных методов и методов-расширений для работы с примитивами
    /// </summary>
    public static class PrimitiveHelper
    {
        /// <summary>
        /// Свойство-расширение для получения WKT-представления примитива
        /// </summary>
        /// <param name="primitive">Примитив</param>
        /// <returns>Строка WKT</returns>
        [Obsolete("Использовать метод Primtive.ToWkt()")]
        public static string ToWkt(this Primitive primitive)
        {
            return primitive.ToWkt();
        }

        /// <summary>
        /// Свойство-расширение для получения примитива из строки WKT
        /// </summary>
        /// <param name="wkt">Строка WKT</param>
        /// <returns>Примитив</returns>
        public static Primitive ToPrimitiveFromWkt(this string wkt)
        {
            // Any parse failure is rethrown as a plain Exception that includes the input text. The
            // original exception is not kept.
            try
            {
                return Primitive.FromWkt(wkt);
            }
            catch
            {
                throw new Exception(string.Format("Некорректная строка WKT ({0})", wkt));
            }
        }

        /// <summary>
        /// Проверка строки WKT
        /// </summary>
        /// <param name="wkt">Строка WKT</param>
        /// <returns>True - определить примитив по строке WKT возможно, False - адекватный примитив, определяемый этой строкой, получить невозможно</returns>
        public static bool CheckWkt(string wkt)
        {
            // The result comes only from whether parsing throws. The parsed primitive is
            // discarded.
            try
            {
                Primitive.FromWkt(wkt);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Получение набора точек из примитива линии
        /// </summary>
        /// <param name="line">Примитив линии</param>
        /// <returns>Набор точек</returns>
        public static PointF[] LineToPoints(this Primitive line)
        {
            if (line == null) throw new ArgumentNullException("line");
            if (line.GeometryType != GeometryType.Polyline) throw new ArgumentException("line");

            // Points from all parts are joined into one sequence. Part boundaries in a multi-part
            // line are lost.
            return line.SelectMany(p => p.Points).ToArray();
        }

        /// <summary>
        /// Получение набора точек из примитива линии
        /// </summary>
        /// <param name="line">Набор точек</param>
        /// <returns>Примитива линии</returns>
        public static Primitive ToLine(this PointF[] line)
        {
            // This uses the library factory in Cylevo.InterMap.Geometry, not the obsolete local
            // PrimitiveFactory.
            return Cylevo.InterMap.Geometry.PrimitiveFactory.Polyline(line);
        }

        /// <summary>
        /// Получение подлинии из линии
        /// </summary>
        /// <param name="line">Исходная линия</param>
        /// <param name="beginPoint">Координаты начала подлинии</param>
        /// <param name="endPoint">Координаты конца подлинии</param>
        /// <returns>Подлиния</returns>
        public static Primitive Subline(this Primitive line, PointF beginPoint, PointF endPoint)
        {
            if (line == null) throw new ArgumentNullException("line");
            if (line.GeometryType != GeometryType.Polyline) throw new ArgumentException("line");

            var points = LineToPoints(line);

            PointF[] headPart, tailPart;
            // The first split keeps the tail from beginPoint onward. The second split cuts that
            // tail at endPoint and keeps the head. So endPoint is expected to lie after beginPoint
            // along the line.
            LineDivider.DivideLine(out headPart, out tailPart, points, beginPoint);
            LineDivider.DivideLine(out headPart, out tailPart, tailPart, endPoint);

            return ToLine(headPart);
        }

        /// <summary>
        /// Объединяет массив примитивов в единый составной примитив.
        /// </summary>
        [Obsolete("Использовать метод PrimitiveOp.Union()")]
        public static Primitive GetUnionGeomerty(Primitive[] geometries)
        {
            // This resolves to the extension below, with a Polygon default for an empty result.
            return geometries.Union();
        }

        /// <summary>
        /// Never returns null. A null union result or an ArgumentException from the library yields
        /// an empty primitive of defaultGeometryType.
        /// </summary>
        public static Primitive Union(this IEnumerable<Primitive> primitives, GeometryType defaultGeometryType = GeometryType.Polygon)
        {
            try
            {
                return Cylevo.InterMap.Geometry.PrimitiveOp.Union(primitives) ?? new Primitive(defaultGeometryType);
            }
            catch (ArgumentException)
            {
                return new Primitive(defaultGeometryType);
            }
        }

    }
}
