using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap
{
    /// <summary>
    /// Реализует операции, которые можно выполнять с геометрией, представленной в различных системах координат.
    /// </summary>
    public static class GeoOp
    {
        #region Fields

        /// <summary>Предельно поддерживаемая широта для преобразования WGS84 -> SphericalMercator: 85.06°.</summary>
        private const double MAX_WEB_MERCATOR_LATITUDE = 85.06;

        /// <summary>Значение радиуса Земли, 6 372 795 м¸</summary>
        private const double EARTH_RAD = 6372795.0;

        /// <summary>Код по EPSG для системы координат WGS84</summary>
        private const int WGS84 = 4326;

        /// <summary>Код по EPSG для системы координат WebMercator</summary>
        private const int WEB_MERCATOR = 3857;

        #endregion

        #region Dependencies

        /// <summary>
        /// Трансформация из системы координат WGS84 в систему координат WebMercator
        /// </summary>
        private static GeoTransform _FromWgs84ToWebMercator = GeoTransform.Construct(
            GeodeticCoordinateSystem.Wgs84, ProjectedCoordinateSystem.WebMercator);

        /// <summary>
        /// Трансформация из системы координат WebMercator в систему координат WGS84
        /// </summary>
        private static GeoTransform _FromWebMercatorToWgs84 = GeoTransform.Construct(
            ProjectedCoordinateSystem.WebMercator, GeodeticCoordinateSystem.Wgs84);

        #endregion

        #region Public methods

        #region Distance

        /// <summary>
        /// Вычислить дистанцию от одной точки до другой
        /// </summary>
        /// <param name="firstPoint">Первая точка, из которой начинается (заканчивается) расчёт дистанции.</param>
        /// <param name="secondPoint">Вторая точка, до которой (из которой) выполняется расчёт дистанции.</param>
        /// <returns>Евклидовая дистанция до заданной точки.</returns>
        public static double Distance(PointD firstPoint, PointD secondPoint)
        {
            var dx = secondPoint.X - firstPoint.X;
            var dy = secondPoint.Y - firstPoint.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// Определить геодезическую дистанцию между двумя геодезическими точками
        /// </summary>
        /// <param name="firstGeoPoint">Координаты первой точки (долгота, широта)</param>
        /// <param name="secondGeoPoint">Координаты второй точки (долгота, широта)</param>
        /// <returns>Длина геодезической дистанции в метрах между заданными геодезическими точками</returns>
        public static double GeoDistance(PointD firstGeoPoint, PointD secondGeoPoint)
        {
            return GeoDistance(firstGeoPoint.X, firstGeoPoint.Y, secondGeoPoint.X, secondGeoPoint.Y);
        }

        /// <summary>
        /// Определить геодезическую дистанцию между двумя геодезическими точками
        /// </summary>
        /// <param name="firstLongitude">Долгота первой точки в градусах</param>
        /// <param name="firstLatitude">Широта первой точки в градусах</param>
        /// <param name="secondLongitude">Долгота второй точки в градусах</param>
        /// <param name="secondLatitude">Широта второй точки в градусах</param>
        /// <returns>Длина геодезической дистанции в метрах между заданными геодезическими точками</returns>
        public static double GeoDistance(double firstLongitude, double firstLatitude, double secondLongitude, double secondLatitude)
        {
            // Inputs are in degrees as longitude X and latitude Y. There is no range check, so
            // longitudes beyond ±180° still work through sine and cosine.
            var phi1 = _Deg2Rad(firstLatitude);
            var phi2 = _Deg2Rad(secondLatitude);
            var lam1 = _Deg2Rad(firstLongitude);
            var lam2 = _Deg2Rad(secondLongitude);

            var sinPhi1 = Math.Sin(phi1);
            var cosPhi1 = Math.Cos(phi1);
            var sinPhi2 = Math.Sin(phi2);
            var cosPhi2 = Math.Cos(phi2);
            var sinLam = Math.Sin(lam2 - lam1);
            var cosLam = Math.Cos(lam2 - lam1);

            // This is the numerator of the Vincenty form of the central angle. Using Atan2 of sine
            // over cosine stays accurate both for nearly coincident points and for nearly
            // antipodal ones, where plain acos loses precision.
            var tmp = _Sqr(cosPhi2 * sinLam) + _Sqr(cosPhi1 * sinPhi2 - sinPhi1 * cosPhi2 * cosLam);
            var ysq = Math.Sqrt(tmp);

            var xsq = sinPhi1 * sinPhi2 + cosPhi1 * cosPhi2 * cosLam;
            var atn2 = Math.Atan2(ysq, xsq);

            // This uses a spherical Earth of one fixed radius, so results can differ from
            // ellipsoidal distances by a few tenths of a percent. Example: 1° of latitude gives
            // about 111 226 m.
            return EARTH_RAD * atn2;
        }

        /// <summary>
        /// Определить дистанцию между двумя точками.
        /// </summary>
        /// <param name="firstPoint">Первая точка, чья координата в системе координат задана параметром <paramref name="coordinateSystemCode"/>.</param>
        /// <param name="secondPoint">Вторая точка, чья координата в системе координат задана параметром <paramref name="coordinateSystemCode"/>.</param>
        /// <param name="coordinateSystemCode">Код системы координат из справочника EPSG, в котором заданы расчётные точки.</param>
        /// <returns>Геодезическая или евклидова дистанция - в зависимости от типа проекции системы координат, задаваемой через <paramref name="coordinateSystemCode"/>.</returns>
        public static double Distance(PointD firstPoint, PointD secondPoint, int coordinateSystemCode)
        {
            if (CoordinateSystem.IsGeodetic(coordinateSystemCode))
            {
                return GeoDistance(firstPoint, secondPoint);
            }
            else if (coordinateSystemCode == WEB_MERCATOR)
            {
                // Web Mercator points are converted to WGS84 and measured on the sphere. Planar
                // distance in this projection would overstate ground distance away from the
                // equator.
                var firstWgs = _FromWebMercatorToWgs84.Transform(firstPoint);
                var secondWgs = _FromWebMercatorToWgs84.Transform(secondPoint);
                return GeoDistance(firstWgs, secondWgs);
            }
            else
            {
                return Distance(firstPoint, secondPoint);
            }
        }

        /// <summary>
        /// Определить дистанцию между двумя точками.
        /// </summary>
        /// <param name="firstPoint">Первая точка, чья координата в системе координат задана параметром <paramref name="coordinateSystem"/>.</param>
        /// <param name="secondPoint">Вторая точка, чья координата в системе координат задана параметром <paramref name="coordinateSystem"/>.</param>
        /// <param name="coordinateSystem">Система координат, в которой заданы расчётные точки.</param>
        /// <returns>Геодезическая или евклидова дистанция - в зависимости от типа проекции системы координат, задаваемой через <paramref name="coordinateSystem"/>.</returns>
        public static double Distance(PointD firstPoint, PointD secondPoint, CoordinateSystem coordinateSystem)
        {
            if (CoordinateSystem.IsGeodetic(coordinateSystem))
            {
                return GeoDistance(firstPoint, secondPoint);
            }
            else if (coordinateSystem.Authority == CoordinateSystemAuthority.EPSG
                && coordinateSystem.Code == WEB_MERCATOR)
            {
                var firstWgs = _FromWebMercatorToWgs84.Transform(firstPoint);
                var secondWgs = _FromWebMercatorToWgs84.Transform(secondPoint);
                return GeoDistance(firstWgs, secondWgs);
            }
            else
            {
                return Distance(firstPoint, secondPoint);
            }
        }

        /// <summary>
        /// Определить дистанцию от точки до примитива.
        /// </summary>
        /// <param name="primitive">Примитив. Примитивы типа Point не поддерживаются.</param>
        /// <param name="point">Точка, чья координата в той же системе координат, что и примитив.</param>
        /// <returns>Геодезическая или евклидова дистанция - в зависимости от типа проекции системы координат примитива.</returns>
        public static double Distance(Primitive primitive, PointD point)
        {
            PointD nearestPoint;
            return Distance(primitive, point, out nearestPoint);
        }

        /// <summary>
        /// Определить дистанцию от точки до примитива.
        /// </summary>
        /// <param name="primitive">Примитив. Примитивы типа Point не поддерживаются, а также примитивы без системы координат.</param>
        /// <param name="point">Точка, чья координата в системе координат, определяемой через <paramref name="coordinateSystemCode"/>.</param>
        /// <param name="coordinateSystemCode">Код системы координат из справочника EPSG.</param>
        /// <returns>Геодезическая или евклидова дистанция - в зависимости от типа проекции системы координат, задаваемой через <paramref name="coordinateSystemCode"/>.</returns>
        public static double Distance(Primitive primitive, PointD point, int coordinateSystemCode)
        {
            PointD nearestPoint;
            return Distance(primitive, point, coordinateSystemCode, out nearestPoint);
        }

        /// <summary>
        /// Определить дистанцию от точки до примитива.
        /// </summary>
        /// <param name="primitive">Примитив. Примитивы типа Point не поддерживаются, а также примитивы без системы координат.</param>
        /// <param name="point">Точка, чья координата в той же системе координат, что и примитив.</param>
        /// <param name="coordinateSystem">Система координат, в которой заданы примитив и точка.</param>
        /// <returns>Геодезическая или евклидова дистанция - в зависимости от типа проекции системы координат, задаваемой через <paramref name="coordinateSystem"/>.</returns>
        public static double Distance(Primitive primitive, PointD point, CoordinateSystem coordinateSystem)
        {
            PointD nearestPoint;
            return Distance(primitive, point, coordinateSystem, out nearestPoint);
        }

        /// <summary>
        /// Определить дистанцию от точки до примитива.
        /// </summary>
        /// <param name="primitive">Примитив. Примитивы типа Point не поддерживаются, а также примитивы без системы координат.</param>
        /// <param name="point">Точка, чья координата в той же системе координат, что и примитив.</param>
        /// <param name="nearestPoint">Выходной параметр - точка на примитиве, ближайшая к входной точке.</param>
        /// <returns>Геодезическая или евклидова дистанция - в зависимости от типа проекции системы координат примитива.</returns>
        public static double Distance(Primitive primitive, PointD point, out PointD nearestPoint)
        {
            // A primitive with no coordinate system is measured in plain planar units with no
            // correction. The result comes back as float precision through PointF.
            if (primitive.CoordinateSystemCode == 0)
            {
                PointF fnearestPoint;
                var result = PrimitiveOp.GetDistance(out fnearestPoint, (PointF)point, primitive);
                nearestPoint = (PointD)fnearestPoint;
                return result;
            }
            else
            {
                return Distance(primitive, point, primitive.CoordinateSystemCode, out nearestPoint);
            }
        }

        /// <summary>
        /// Определить дистанцию от точки до примитива.
        /// </summary>
        /// <param name="primitive">Примитив. Примитивы типа Point не поддерживаются, а также примитивы без системы координат.</param>
        /// <param name="point">Точка, чья координата в системе координат, заданной через параметр <paramref name="coordinateSystemCode"/>.</param>
        /// <param name="coordinateSystemCode">Код системы координат из справочника EPSG, в котором задана  <paramref name="point">точка</paramref>.</param>
        /// <param name="nearestPoint">Выходной параметр - точка на примитиве, ближайшая к входной точке.</param>
        /// <returns>Геодезическая или евклидова дистанция - в зависимости от типа проекции системы координат примитива.</returns>
        public static double Distance(Primitive primitive, PointD point, int coordinateSystemCode, out PointD nearestPoint)
        {
            // The overloads that take a code reject 0, while the primitive-only overloads treat 0
            // as planar.
            if (coordinateSystemCode == 0)
            {
                throw new ArgumentException("Задан недопустимый код системы коодринат", "coordinateSystemCode");
            }
            else if (CoordinateSystem.IsGeodetic(coordinateSystemCode))
            {
                // Geodetic input is handled by measuring in Web Mercator. The recursive call lands
                // in the same-system branch and applies the scale correction there, so the result
                // is in metres.
                var toWebMercator = GeoTransform.FromCodes(coordinateSystemCode, WEB_MERCATOR);
                var fromWebMercator = GeoTransform.FromCodes(WEB_MERCATOR, coordinateSystemCode);
                var webMercatorPoint = toWebMercator.Transform(point);
                if (primitive.CoordinateSystemCode == 0)
                {
                    // Чтобы избежать избыточных преобразований, рассчитываем, что для примитива без системы координат,
                    // координаты его над подразумеваются указанными в той же системе координат, что и точка.
                    primitive = primitive.Clone();
                    primitive.CoordinateSystemCode = coordinateSystemCode;
                }
                PointD webMercatorPointOnPrimitive;
                var webMercatorResult = Distance(primitive, webMercatorPoint, WEB_MERCATOR, out webMercatorPointOnPrimitive);
                // A zero distance means the point lies on the primitive. Returning the input point
                // avoids the rounding error of a round trip through Web Mercator.
                if (webMercatorResult == 0)
                {
                    nearestPoint = point;
                }
                else
                {
                    // The nearest point comes back in the caller's geodetic system so that it
                    // matches the input point.
                    nearestPoint = fromWebMercator.Transform(webMercatorPointOnPrimitive);
                }
                return webMercatorResult;
            }
            else if (primitive.CoordinateSystemCode == 0 || primitive.CoordinateSystemCode == coordinateSystemCode)
            {
                PointF fNearestPoint;
                var result = PrimitiveOp.GetDistance(out fNearestPoint, (PointF)point, primitive);
                nearestPoint = (PointD)fNearestPoint;
                if (coordinateSystemCode == WEB_MERCATOR)
                {
                    // Planar distances in Web Mercator are stretched by 1/cos(latitude).
                    // Multiplying by the local scale factor at the query point converts them to
                    // approximate ground metres.
                    result *= GetScaleCorrectionCoefficient(point, WEB_MERCATOR);
                }
                return result;
            }
            else
            {
                var transform = GeoTransform.FromCodes(primitive.CoordinateSystemCode, coordinateSystemCode);
                var transformedPrimitive = transform.Transform(primitive);
                // After the transform the primitive carries coordinateSystemCode, so the recursion
                // ends in the same-system branch.
                return Distance(transformedPrimitive, point, coordinateSystemCode, out nearestPoint);
            }
        }

        /// <summary>
        /// Определить дистанцию от точки до примитива.
        /// </summary>
        /// <param name="primitive">Примитив. Примитивы типа Point не поддерживаются, а также примитивы без системы координат.</param>
        /// <param name="point">Точка, чья координата в системе координат, заданной через параметр <paramref name="coordinateSystem"/>.</param>
        /// <param name="coordinateSystem">Система координат, в которой задана <paramref name="point">точка</paramref>.</param>
        /// <param name="nearestPoint">Выходной параметр - точка на примитиве, ближайшая к входной точке.</param>
        /// <returns>Геодезическая или евклидова дистанция - в зависимости от типа проекции системы координат примитива.</returns>
        public static double Distance(Primitive primitive, PointD point, CoordinateSystem coordinateSystem, out PointD nearestPoint)
        {
            if (coordinateSystem.Authority != CoordinateSystemAuthority.EPSG)
            {
                throw new ArgumentException(string.Format(
                    "Не поддерживаются системы координат в пространстве {0}", coordinateSystem.Authority));
            }
            return Distance(primitive, point, coordinateSystem.Code, out nearestPoint);
        }

        #endregion

        #region Length

        /// <summary>
        /// Определить длину геодезической линии или контура.
        /// </summary>
        /// <param name="primitive">Примитив, определяющий линию или полигон. Примитивы типа Point не поддерживаются.</param>
        /// <returns>Длина геодезической линии в метрах.</returns>
        /// <remarks>
        /// Примечание: метод может быть использован -
        /// <list type="bullet">
        /// <item><description>для определения геодезической длины геодезических линий;</description></item>
        /// <item><description>для определения геодезического периметра геодезических полигонов;</description></item>
        /// <item><description>для определения «длины» или «периметра» в евклидовом пространстве.</description></item>
        /// </list>
        /// </remarks>
        public static double Length(Primitive primitive)
        {
            // A primitive with no code gives a planar perimeter in its own units, the same as
            // projected systems do.
            if (primitive.CoordinateSystemCode == 0)
            {
                // This method applies no Web Mercator scale correction, so a 3857 primitive
                // returns projected units rather than ground metres.
                return PrimitiveOp.GetPerimeter(primitive);
            }
            else if (CoordinateSystem.IsGeodetic(primitive.CoordinateSystemCode))
            {
                return _GetGeoLength(primitive);
            }
            else
            {
                return PrimitiveOp.GetPerimeter(primitive);
            }
        }

        /// <summary>
        /// Определить длину геодезической линии или контура.
        /// </summary>
        /// <param name="primitive">Примитив, определяющий линию или полигон. Примитивы типа Point не поддерживаются.</param>
        /// <param name="coordinateSystemCode">Код системы координат, в которой задан примитив.</param>
        /// <returns>
        /// Геодезическая или евклидова длина - в зависимости от типа проекции системы координат, задаваемой через <paramref name="coordinateSystemCode"/>.
        /// </returns>
        public static double Length(Primitive primitive, int coordinateSystemCode)
        {
            if (coordinateSystemCode == 0)
            {
                throw new ArgumentException("coordinateSystemCode");
            }
            else if (primitive.CoordinateSystemCode == 0 ||
                     primitive.CoordinateSystemCode == coordinateSystemCode)
            {
                // The geodetic check uses the requested code. A primitive with no code is
                // therefore read in that system.
                if (CoordinateSystem.IsGeodetic(coordinateSystemCode))
                {
                    return _GetGeoLength(primitive);
                }
                else
                {
                    return PrimitiveOp.GetPerimeter(primitive);
                }
            }
            else
            {
                var transform = GeoTransform.FromCodes(primitive.CoordinateSystemCode, coordinateSystemCode);
                var transformedPrimitive = transform.Transform(primitive);
                if (CoordinateSystem.IsGeodetic(coordinateSystemCode))
                {
                    return _GetGeoLength(transformedPrimitive);
                }
                else
                {
                    return PrimitiveOp.GetPerimeter(transformedPrimitive);
                }
            }
        }

        /// <summary>
        /// Определить длину геодезической линии или контура.
        /// </summary>
        /// <param name="points">Последовательность точек линии или контура.</param>
        /// <param name="coordinateSystemCode">Код системы координат, в которой задан примитив.</param>
        /// <returns>
        /// Геодезическая или евклидова длина - в зависимости от типа проекции системы координат, задаваемой через <paramref name="coordinateSystemCode"/>.
        /// </returns>
        public static double Length(IEnumerable<PointD> points, int coordinateSystemCode)
        {
            if (CoordinateSystem.IsGeodetic(coordinateSystemCode))
            {
                return _GetGeoLength(points);
            }
            else
            {
                // Non-geodetic point sequences are measured planarly with no Web Mercator
                // correction, unlike Distance between two points.
                return _GetLength(points);
            }
        }

        /// <summary>
        /// Определить длину геодезической линии или контура.
        /// </summary>
        /// <param name="points">Последовательность точек линии или контура.</param>
        /// <param name="coordinateSystemCode">Код системы координат, в которой задан примитив.</param>
        /// <returns>
        /// Геодезическая или евклидова длина - в зависимости от типа проекции системы координат, задаваемой через <paramref name="coordinateSystemCode"/>.
        /// </returns>
        public static double Length(IEnumerable<PointF> points, int coordinateSystemCode)
        {
            if (CoordinateSystem.IsGeodetic(coordinateSystemCode))
            {
                return _GetGeoLength(points.Select(point => (PointD)point));
            }
            else
            {
                return _GetLength(points.Select(point => (PointD)point));
            }
        }

        /// <summary>
        /// Определить длину геодезической линии или контура.
        /// </summary>
        /// <param name="primitive">Примитив, определяющий линию или полигон. Примитивы типа Point не поддерживаются.</param>
        /// <param name="coordinateSystem">Система координат, в которой задан примитив.</param>
        /// <returns>
        /// Геодезическая или евклидова длина - в зависимости от типа проекции системы координат, задаваемой через <paramref name="coordinateSystem"/>.
        /// </returns>
        public static double Length(Primitive primitive, CoordinateSystem coordinateSystem)
        {
            if (coordinateSystem.Authority != CoordinateSystemAuthority.EPSG)
            {
                throw new NotImplementedException();
            }
            return Length(primitive, coordinateSystem.Code);
        }

        /// <summary>
        /// Определить длину геодезической линии или контура.
        /// </summary>
        /// <param name="points">Последовательность точек линии или контура.</param>
        /// <param name="coordinateSystem">Система координат, в которой задан примитив.</param>
        /// <returns>
        /// Геодезическая или евклидова длина - в зависимости от типа проекции системы координат, задаваемой через <paramref name="coordinateSystem"/>.
        /// </returns>
        public static double Length(IEnumerable<PointD> points, CoordinateSystem coordinateSystem)
        {
            if (CoordinateSystem.IsGeodetic(coordinateSystem.Code))
            {
                return _GetGeoLength(points);
            }
            else
            {
                return _GetLength(points);
            }
        }

        /// <summary>
        /// Определить длину геодезической линии или контура.
        /// </summary>
        /// <param name="points">Последовательность точек линии или контура.</param>
        /// <param name="coordinateSystem">Система координат, в которой задан примитив.</param>
        /// <returns>
        /// Геодезическая или евклидова длина - в зависимости от типа проекции системы координат, задаваемой через <paramref name="coordinateSystem"/>.
        /// </returns>
        public static double Length(IEnumerable<PointF> points, CoordinateSystem coordinateSystem)
        {
            if (CoordinateSystem.IsGeodetic(coordinateSystem.Code))
            {
                return _GetGeoLength(points.Select(point => (PointD)point));
            }
            else
            {
                return _GetLength(points.Select(point => (PointD)point));
            }
        }

        /// <summary>
        /// Определить длину геодезической линии или контура.
        /// </summary>
        /// <param name="primitive">Примитив, определяющий линию или полигон. Примитивы типа Point не поддерживаются.</param>
        /// <param name="geoTransform">Трансформация координат, задающая систему координат примитива.</param>
        /// <returns>
        /// Геодезическая или евклидова длина - в зависимости от типа проекции системы координат, задаваемой через <paramref name="geoTransform"/>.
        /// </returns>
        public static double Length(Primitive primitive, GeoTransform geoTransform)
        {
            var transformedPrimitive = geoTransform.Transform(primitive);
            if (CoordinateSystem.IsGeodetic(geoTransform.DestinationCS))
            {
                return _GetGeoLength(transformedPrimitive);
            }
            else
            {
                return PrimitiveOp.GetPerimeter(transformedPrimitive);
            }
        }

        /// <summary>
        /// Определить длину геодезической линии или контура.
        /// </summary>
        /// <param name="points">Последовательность точек линии или контура.</param>
        /// <param name="geoTransform">Трансформация координат, задающая систему координат <paramref name="points">точек</paramref>.</param>
        /// <returns>
        /// Геодезическая или евклидова длина - в зависимости от типа проекции системы координат, задаваемой через <paramref name="geoTransform"/>.
        /// </returns>
        public static double Length(IEnumerable<PointD> points, GeoTransform geoTransform)
        {
            // The Select is lazy, so the transform runs while the sum is computed and again if the
            // sequence is enumerated twice.
            var transformedPoints = points.Select(point => geoTransform.Transform(point));
            if (CoordinateSystem.IsGeodetic(geoTransform.DestinationCS))
            {
                return _GetGeoLength(transformedPoints);
            }
            else
            {
                return _GetLength(transformedPoints);
            }
        }

        /// <summary>
        /// Определить длину геодезической линии или контура.
        /// </summary>
        /// <param name="points">Последовательность точек линии или контура.</param>
        /// <param name="geoTransform">Трансформация координат, задающая систему координат <paramref name="points">точек</paramref>.</param>
        /// <returns>
        /// Геодезическая или евклидова длина - в зависимости от типа проекции системы координат, задаваемой через <paramref name="geoTransform"/>.
        /// </returns>
        public static double Length(IEnumerable<PointF> points, GeoTransform geoTransform)
        {
            var transformedPoints = points.Select(point => geoTransform.Transform((PointD)point));
            if (CoordinateSystem.IsGeodetic(geoTransform.DestinationCS))
            {
                return _GetGeoLength(transformedPoints);
            }
            else
            {
                return _GetLength(transformedPoints);
            }
        }

        #endregion

        #region Perimeter

        /// <summary>
        /// Определить периметр полигона.
        /// </summary>
        /// <param name="polygon">Примитив типа Polygon.</param>
        /// <returns>Геодезическая или евклидова длина - в зависимости от системы координат примитива.</returns>
        public static double Perimeter(Primitive polygon)
        {
            if (polygon.GeometryType != GeometryType.Polygon)
            {
                throw new InvalidOperationException(string.Format(
                    "Операция не определена для типа геометрии {0}", polygon.GeometryType));
            }
            else
            if (polygon.CoordinateSystemCode == 0)
            {
                return PrimitiveOp.GetPerimeter(polygon);
            }
            else if (CoordinateSystem.IsGeodetic(polygon.CoordinateSystemCode))
            {
                return _GetGeoLength(polygon);
            }
            else
            {
                return PrimitiveOp.GetPerimeter(polygon);
            }
        }

        /// <summary>
        /// Определить периметр полигона.
        /// </summary>
        /// <param name="polygon">Примитив типа Polygon.</param>
        /// <param name="coordinateSystemCode">Код системы координат, в которой задан <paramref name="polygon">многоугольник</paramref>.</param>
        /// <returns>
        /// Геодезическая или евклидова длина - в зависимости от типа проекции системы координат, задаваемой через <paramref name="coordinateSystemCode"/>.
        /// </returns>
        public static double Perimeter(Primitive polygon, int coordinateSystemCode)
        {
            if (polygon.GeometryType != GeometryType.Polygon)
            {
                throw new InvalidOperationException(string.Format(
                    "Операция не определена для типа геометрии {0}", polygon.GeometryType));
            }
            else if (coordinateSystemCode == 0)
            {
                throw new ArgumentException("coordinateSystemCode");
            }
            else if (polygon.CoordinateSystemCode == 0 ||
                     polygon.CoordinateSystemCode == coordinateSystemCode)
            {
                if (CoordinateSystem.IsGeodetic(coordinateSystemCode))
                {
                    return _GetGeoLength(polygon);
                }
                else
                {
                    return PrimitiveOp.GetPerimeter(polygon);
                }
            }
            else
            {
                var transform = GeoTransform.FromCodes(polygon.CoordinateSystemCode, coordinateSystemCode);
                var transformedPrimitive = transform.Transform(polygon);
                if (CoordinateSystem.IsGeodetic(coordinateSystemCode))
                {
                    return _GetGeoLength(transformedPrimitive);
                }
                else
                {
                    return PrimitiveOp.GetPerimeter(transformedPrimitive);
                }
            }
        }

        /// <summary>
        /// Определить периметр многоугольника.
        /// </summary>
        /// <param name="contour">Последовательность точек контура многоугольника.</param>
        /// <param name="coordinateSystemCode">Код системы координат, в которой задан примитив.</param>
        /// <returns>
        /// Геодезическая или евклидова длина - в зависимости от типа проекции системы координат, задаваемой через <paramref name="coordinateSystemCode"/>.
        /// </returns>
        public static double Perimeter(IEnumerable<PointD> contour, int coordinateSystemCode)
        {
            if (CoordinateSystem.IsGeodetic(coordinateSystemCode))
            {
                return _GetGeoLength(contour, true);
            }
            else
            {
                return _GetLength(contour, true);
            }
        }

        /// <summary>
        /// Определить периметр многоугольника.
        /// </summary>
        /// <param name="contour">Последовательность точек контура многоугольника.</param>
        /// <param name="coordinateSystemCode">Код системы координат, в которой задан примитив.</param>
        /// <returns>
        /// Геодезическая или евклидова длина - в зависимости от типа проекции системы координат, задаваемой через <paramref name="coordinateSystemCode"/>.
        /// </returns>
        public static double Perimeter(IEnumerable<PointF> contour, int coordinateSystemCode)
        {
            if (CoordinateSystem.IsGeodetic(coordinateSystemCode))
            {
                return _GetGeoLength(contour.Select(point => (PointD)point), true);
            }
            else
            {
                return _GetLength(contour.Select(point => (PointD)point), true);
            }
        }

        /// <summary>
        /// Определить периметр полигона.
        /// </summary>
        /// <param name="polygon">Примитив типа Polygon.</param>
        /// <param name="coordinateSystem">Система координат, в которой задан <paramref name="polygon">многоугольник</paramref>.</param>
        /// <returns>
        /// Геодезическая или евклидова длина - в зависимости от типа проекции системы координат, задаваемой через <paramref name="coordinateSystem"/>.
        /// </returns>
        public static double Perimeter(Primitive polygon, CoordinateSystem coordinateSystem)
        {
            if (polygon.GeometryType != GeometryType.Polygon)
            {
                throw new InvalidOperationException(string.Format(
                    "Операция не определена для типа геометрии {0}", polygon.GeometryType));
            }
            else if (coordinateSystem.Authority != CoordinateSystemAuthority.EPSG)
            {
                throw new NotImplementedException();
            }
            else
            {
                return Length(polygon, coordinateSystem.Code);
            }
        }

        /// <summary>
        /// Определить периметр многоугольника.
        /// </summary>
        /// <param name="contour">Последовательность точек контура многоугольника.</param>
        /// <param name="coordinateSystem">Код системы координат, в которой задан примитив.</param>
        /// <returns>
        /// Геодезическая или евклидова длина - в зависимости от типа проекции системы координат, задаваемой через <paramref name="coordinateSystem"/>.
        /// </returns>
        public static double Perimeter(IEnumerable<PointD> contour, CoordinateSystem coordinateSystem)
        {
            if (CoordinateSystem.IsGeodetic(coordinateSystem.Code))
            {
                return _GetGeoLength(contour, true);
            }
            else
            {
                return _GetLength(contour, true);
            }
        }

        /// <summary>
        /// Определить периметр многоугольника.
        /// </summary>
        /// <param name="contour">Последовательность точек контура многоугольника.</param>
        /// <param name="coordinateSystem">Код системы координат, в которой задан примитив.</param>
        /// <returns>
        /// Геодезическая или евклидова длина - в зависимости от типа проекции системы координат, задаваемой через <paramref name="coordinateSystem"/>.
        /// </returns>
        public static double Perimeter(IEnumerable<PointF> contour, CoordinateSystem coordinateSystem)
        {
            if (CoordinateSystem.IsGeodetic(coordinateSystem.Code))
            {
                return _GetGeoLength(contour.Select(point => (PointD)point), true);
            }
            else
            {
                return _GetLength(contour.Select(point => (PointD)point), true);
            }
        }

        /// <summary>
        /// Определить периметр полигона.
        /// </summary>
        /// <param name="polygon">Примитив типа Polygon.</param>
        /// <param name="geoTransform">Трансформация координат, задающая систему координат примитива.</param>
        /// <returns>
        /// Геодезическая или евклидова длина - в зависимости от типа проекции системы координат, задаваемой через <paramref name="geoTransform"/>.
        /// </returns>
        public static double Perimeter(Primitive polygon, GeoTransform geoTransform)
        {
            if (polygon.GeometryType != GeometryType.Polygon)
            {
                throw new InvalidOperationException(string.Format(
                    "Операция не определена для типа геометрии {0}", polygon.GeometryType));
            }
            var transformedPrimitive = geoTransform.Transform(polygon);
            if (CoordinateSystem.IsGeodetic(geoTransform.DestinationCS))
            {
                return _GetGeoLength(transformedPrimitive);
            }
            else
            {
                return PrimitiveOp.GetPerimeter(transformedPrimitive);
            }
        }

        /// <summary>
        /// Определить периметр многоугольника.
        /// </summary>
        /// <param name="contour">Последовательность точек контура многоугольника.</param>
        /// <param name="geoTransform">Трансформация координат, задающая систему координат <paramref name="contour">контура</paramref>.</param>
        /// <returns>
        /// Геодезическая или евклидова длина - в зависимости от типа проекции системы координат, задаваемой через <paramref name="geoTransform"/>.
        /// </returns>
        public static double Perimeter(IEnumerable<PointD> contour, GeoTransform geoTransform)
        {
            var transformedContour = contour.Select(point => geoTransform.Transform(point));
            if (CoordinateSystem.IsGeodetic(geoTransform.DestinationCS))
            {
                return _GetGeoLength(transformedContour, true);
            }
            else
            {
                return _GetLength(transformedContour, true);
            }
        }

        /// <summary>
        /// Определить периметр многоугольника.
        /// </summary>
        /// <param name="contour">Последовательность точек контура многоугольника.</param>
        /// <param name="geoTransform">Трансформация координат, задающая систему координат <paramref name="contour">контура</paramref>.</param>
        /// <returns>
        /// Геодезическая или евклидова длина - в зависимости от типа проекции системы координат, задаваемой через <paramref name="geoTransform"/>.
        /// </returns>
        public static double Perimeter(IEnumerable<PointF> contour, GeoTransform geoTransform)
        {
            var transformedContour = contour.Select(point => geoTransform.Transform((PointD)point));
            if (CoordinateSystem.IsGeodetic(geoTransform.DestinationCS))
            {
                return _GetGeoLength(transformedContour, true);
            }
            else
            {
                return _GetLength(transformedContour, true);
            }
        }

        #endregion

        #region Area

        /// <summary>
        /// Определить площадь полигона.
        /// </summary>
        /// <param name="polygon">Примитив, определяющий площадь.</param>
        /// <returns>
        /// Геодезическая или евклидова площадь - в зависимости от типа проекции системы координат полигона.
        /// </returns>
        public static double Area(Primitive polygon)
        {
            if (polygon.CoordinateSystemCode == 0)
            {
                return PrimitiveOp.GetArea(polygon);
            }
            else
            {
                return Area(polygon, polygon.CoordinateSystemCode);
            }
        }

        /// <summary>
        /// Определить площадь полигона.
        /// </summary>
        /// <param name="polygon">Примитив, определяющий площадь.</param>
        /// <param name="coordinateSystemCode">Система координат, в которой задан полигон.</param>
        /// <returns>
        /// Геодезическая или евклидова площадь - в зависимости от типа проекции заданной системы координат.
        /// </returns>
        public static double Area(Primitive polygon, int coordinateSystemCode)
        {
            if (coordinateSystemCode == 0)
            {
                throw new ArgumentException("coordinateSystemCode");
            }
            else if (CoordinateSystem.IsGeodetic(coordinateSystemCode))
            {
                GeoTransform transform;
                if (polygon.CoordinateSystemCode == 0)
                {
                    // A polygon with no code is taken to be in the requested geodetic system.
                    transform = GeoTransform.FromCodes(coordinateSystemCode, WEB_MERCATOR);
                }
                else
                {
                    transform = GeoTransform.FromCodes(polygon.CoordinateSystemCode, WEB_MERCATOR);
                }
                // Geodetic polygons are measured by projecting them to Web Mercator. The
                // GeoTransform overload then applies the squared scale factor.
                return Area(polygon, transform);
            }
            else if (coordinateSystemCode == WEB_MERCATOR)
            {
                if (polygon.CoordinateSystemCode == WEB_MERCATOR || polygon.CoordinateSystemCode == 0)
                {
                    // Area scales with the square of the linear factor. A single factor taken at
                    // the centre assumes the polygon spans little latitude, so tall polygons get a
                    // biased area.
                    var areaScaleCorrectionFactor = GetScaleCorrectionCoefficient(PrimitiveOp.GetCenter(polygon), WEB_MERCATOR);
                    return PrimitiveOp.GetArea(polygon) * _Sqr(areaScaleCorrectionFactor);
                }
                else
                {
                    var transform = GeoTransform.FromCodes(polygon.CoordinateSystemCode, WEB_MERCATOR);
                    return Area(polygon, transform);
                }
            }
            else
            {
                if (polygon.CoordinateSystemCode == 0 ||
                    polygon.CoordinateSystemCode == coordinateSystemCode)
                {
                    return PrimitiveOp.GetArea(polygon);
                }
                else
                {
                    var transform = GeoTransform.FromCodes(polygon.CoordinateSystemCode, coordinateSystemCode);
                    return Area(polygon, transform);
                }
            }
        }

        /// <summary>
        /// Определить площадь полигона.
        /// </summary>
        /// <param name="polygon">Примитив, определяющий площадь.</param>
        /// <param name="coordinateSystem">Система координат, в которой задан полигон.</param>
        /// <returns>
        /// Геодезическая или евклидова площадь - в зависимости от типа проекции заданной системы координат.
        /// </returns>
        public static double Area(Primitive polygon, CoordinateSystem coordinateSystem)
        {
            if (coordinateSystem.Authority != CoordinateSystemAuthority.EPSG)
            {
                throw new ArgumentException("Система координат должна принадлежать справочнику EPSG", "coordinateSystem");
            }
            return Area(polygon, coordinateSystem.Code);
        }

        /// <summary>
        /// Определить площадь полигона.
        /// </summary>
        /// <param name="polygon">Примитив, определяющий площадь.</param>
        /// <param name="geoTransform">Трансформация координат, задающая систему координат полигона.</param>
        /// <returns>
        /// Геодезическая или евклидова площадь - в зависимости от типа проекции заданной системы координат.
        /// </returns>
        public static double Area(Primitive polygon, GeoTransform geoTransform)
        {
            // A polygon with no code is accepted and assumed to be in the transform's source
            // system.
            if (polygon.CoordinateSystemCode != 0 && polygon.CoordinateSystemCode != geoTransform.SourceCS.Code)
            {
                throw new ArgumentException(
                    "Система координат примитива отличается от исходной системы координат преобразования",
                    "geoTransform");
            }
            else if (CoordinateSystem.IsGeodetic(geoTransform.DestinationCS))
            {
                throw new InvalidOperationException();
            }
            else
            {
                var transformedPrimitive = geoTransform.Transform(polygon);
                if (geoTransform.DestinationCS.Code == WEB_MERCATOR)
                {
                    var areaScaleCorrectionFactor = GetScaleCorrectionCoefficient(PrimitiveOp.GetCenter(transformedPrimitive), WEB_MERCATOR);
                    return PrimitiveOp.GetArea(transformedPrimitive) * _Sqr(areaScaleCorrectionFactor);
                }
                else
                {
                    return PrimitiveOp.GetArea(transformedPrimitive);
                }
            }
        }

        #endregion

        /// <summary>
        /// Расчёт азимута от точки к точке в евклидовом пространстве.
        /// </summary>
        /// <param name="fromPoint">Начальная точка</param>
        /// <param name="toPoint">Конечная точка</param>
        /// <returns>Азимут от начальной точки к конечной в градусах</returns>
        /// <remarks>Север — 0°, восток — 90°, юг — 180°, запад - 270°:
        /// <code>
        ///             0
        ///             ⬆️
        /// 
        /// 270° ⬅️              ➡️ 90°
        ///             ⬇️
        ///            180°
        /// </code>
        /// </remarks>
        public static double Azimuth(PointD fromPoint, PointD toPoint)
        {
            var deltaX = toPoint.X - fromPoint.X;
            var deltaY = toPoint.Y - fromPoint.Y;
            // Atan2 measures counterclockwise from the +X axis. Subtracting from 90° turns that
            // into a clockwise bearing from +Y, so north is 0°. Example: dx = 1, dy = 0 gives 90 −
            // 0 = 90°.
            var coreAzimuth = 90.0 - Math.Atan2(deltaY, deltaX) * 180.0 / Math.PI;
            // The raw value lies in (−90°, 270°], so only the negative case can occur. Adding 360°
            // maps it into [0°, 360°). Coincident points give Atan2(0, 0) = 0, which yields 90°.
            if (coreAzimuth < 0.0)
            {
                // Линия, соединяющая точки, находится в области запада
                coreAzimuth += 360.0;
            }
            else if (coreAzimuth > 360.0)
            {
                coreAzimuth -= 360.0;
            }
            return coreAzimuth;
        }

        /// <summary>
        /// Определить азимут между двумя точками
        /// </summary>
        /// <param name="fromPoint">Координаты первой точки</param>
        /// <param name="toPoint">Координаты второй точки</param>
        /// <param name="coordinateSystem">Система координат, в которой заданы точки <paramref name="fromPoint"/>  и <paramref name="toPoint"/>.</param>
        /// <returns>Азимут между двумя точками в градусах (east = 90°, south = 180°, west = 270°, north = 0° или 360°)</returns>
        public static double Azimuth(PointD fromPoint, PointD toPoint, CoordinateSystem coordinateSystem)
        {
            if (coordinateSystem.Type == CoordinateSystemType.Geodetic)
            {
                // The enum check on Type and IsGeodetic in the other overload decide "geodetic" by
                // different means.
                return Azimuth(fromPoint.X, fromPoint.Y, toPoint.X, toPoint.Y);
            }
            else
            {
                return Azimuth(fromPoint, toPoint);
            }
        }

        /// <summary>
        /// Определить азимут между двумя точками
        /// </summary>
        /// <param name="fromPoint">Координаты первой точки</param>
        /// <param name="toPoint">Координаты второй точки</param>
        /// <param name="coordinateSystemCode">Код системы координат по справочнику EPSG, в которой заданы точки <paramref name="fromPoint"/>  и <paramref name="toPoint"/>.</param>
        /// <returns>Азимут между двумя точками в градусах (east = 90°, south = 180°, west = 270°, north = 0° или 360°)</returns>
        public static double Azimuth(PointD fromPoint, PointD toPoint, int coordinateSystemCode)
        {
            if (CoordinateSystem.IsGeodetic(coordinateSystemCode))
            {
                return Azimuth(fromPoint.X, fromPoint.Y, toPoint.X, toPoint.Y);
            }
            else
            {
                return Azimuth(fromPoint, toPoint);
            }
        }

        /// <summary>
        /// Определить азимут между двумя точками
        /// </summary>
        /// <param name="fromLongitude">Долгота первой точки в градусах</param>
        /// <param name="fromLatitude">Широта первой точки в градусах</param>
        /// <param name="toLongitude">Долгота второй точки в градусах</param>
        /// <param name="toLatitude">Широта второй точки в градусах</param>
        /// <returns>Азимут между двумя точками в градусах (east = 90°, south = 180°, west = 270°, north = 0° или 360°)</returns>
        public static double Azimuth(double fromLongitude, double fromLatitude, double toLongitude, double toLatitude)
        {
            // Web Mercator is undefined near the poles, so latitudes beyond ±85.06° are refused
            // rather than projected.
            if (fromLatitude > MAX_WEB_MERCATOR_LATITUDE || toLatitude > MAX_WEB_MERCATOR_LATITUDE)
            {
                throw new NotImplementedException("Обеспечить использование другой системы координат");
            }
            else if (fromLatitude < -MAX_WEB_MERCATOR_LATITUDE || toLatitude < -MAX_WEB_MERCATOR_LATITUDE)
            {
                throw new NotImplementedException("Обеспечить использование другой системы координат");
            }
            else
            {
                // This is a grid azimuth in Web Mercator. The projection is conformal, so the
                // local angle matches the initial bearing on the ground. It is not the
                // great-circle azimuth over long distances.
                return Azimuth(
                    _FromWgs84ToWebMercator.Transform(new PointD(fromLongitude, fromLatitude)),
                    _FromWgs84ToWebMercator.Transform(new PointD(toLongitude, toLatitude)));
            }
        }

        #region SplitLine

        //     .       .      .       .    point
        // 0   . 1     . 2    .       .
        // o-----------o------------------o
        //         head        tail
        // result.SplitIndex = 1;

        /// <summary>
        /// Точка последовательности, после которой производится разбивка линии.
        /// </summary>
        /// <param name="line">Линия</param>
        /// <param name="point">Точка разбивки линии</param>
        /// <param name="isReturnSplittedParts">Возвращать ли фрагменты линии</param>
        /// <returns>Результат разбивки линии</returns>
        /// <remarks>
        /// <para>
        /// Геометрия линии является последовательностью сегментов. Каждый сегмент одновременно является головной
        /// частью линии (начиная с головы линии) одних длины и хвостовой частью линии (заканчивая хвостом линии) других длины.
        /// </para>
        /// <para>
        /// Разбивка производится так, что заданная точка разбивки принадлежит границе или внутренности головной и хвостовой части линии.
        /// </para>
        /// <para>
        /// На линии выбирается точка, проецирующаяся на заданную точку разбивки и находящаяся на наименьшем расстоянии до неё.
        /// Если точка разбивки проецируется на линию вне её сегментов, или совпадает с одной из её вершин, или является ближайшей
        /// к нескольким сегментам линии, и между этими сегментами ярусами располагаются другие сегменты, то в случае разбивки внутри
        /// геометрии линии проецирующая точка выбирается ближе к голове линии. То есть, если точка разбивки находится непосредственно
        /// перед вершиной линии, то она прикладывается к хвостовой части (границей которой является эта вершина), если непосредственно
        /// за вершиной - то к головной.
        /// </para>
        /// </remarks>
        public static SplitLineResult SplitLine(Primitive line, PointD point, bool isReturnSplittedParts = false)
        {
            // A line with no coordinate system is split in its own planar units. Part lengths stay
            // as PrimitiveOp returns them.
            if (line.CoordinateSystemCode == 0)
            {
                var result = PrimitiveOp.SplitLine(line, point);
                if (isReturnSplittedParts)
                {
                    result.Head = _SplitHead(line, result.SplitIndex, result.SplitRatio, 0);
                    result.Tail = _SplitTail(line, result.SplitIndex, result.SplitRatio, 0);
                }
                return result;
            }
            else
            {
                return SplitLine(line, point, line.CoordinateSystemCode, isReturnSplittedParts);
            }
        }

        /// <summary>
        /// Точка последовательности, после которой производится разбивка линии.
        /// </summary>
        /// <param name="line">Линия</param>
        /// <param name="point">Точка разбивки линии</param>
        /// <param name="isReturnSplittedParts">Возвращать ли фрагменты линии</param>
        /// <param name="coordinateSystemCode">Код системы координат, в которой задана точка разбивки линии.</param>
        /// <returns>Результат разбивки линии</returns>
        // Имеем контур: body = [p_0, p_1, p_2, p_3, p_4, p_5, p_6, p_0]
        //
        //                p_0=p_7
        //                p_6   p_1
        //              .   .....   .
        //              .           .
        //              . p_5       .
        //              o--       p_2
        //              .^ .--o---- .
        //            . .  . . p    .
        //            . .  . +------<p_3
        //            . .  .        .
        //              o--+--------o
        //             p_4  +
        //                  +--
        //             b).  ^. a)
        // a) split point `p` takes place in part `[p_2, p_3, p']`;
        // b) `SplitIndex` takes value 2 in returned object `SplitLineResult`.
        public static SplitLineResult SplitLine(Primitive line, PointD point, int coordinateSystemCode, bool isReturnSplittedParts = false)
        {
            // Code 0 means "no coordinate system" throughout this class, so it cannot act as the
            // target system here.
            if (coordinateSystemCode == 0)
            {
                throw new ArgumentException("Не задана система координат", "coordinateSystemCode");
            }
            SplitLineResult result;
            double meterizeCorrector;
            if (CoordinateSystem.IsGeodetic(coordinateSystemCode))
            {
                // Splitting is done in Web Mercator, because PrimitiveOp works in planar
                // coordinates. Degrees would distort the nearest-point search.
                var toWebMercator = GeoTransform.FromCodes(coordinateSystemCode, WEB_MERCATOR);
                var fromWebMercator = GeoTransform.FromCodes(WEB_MERCATOR, coordinateSystemCode);
                var splitPointWebMercator = toWebMercator.Transform(point);
                Primitive projectedPrimitive;
                // A line already in Web Mercator is used as it stands. A line with no code is
                // assumed to be in the requested geodetic system.
                if (line.CoordinateSystemCode == WEB_MERCATOR)
                {
                    projectedPrimitive = line;
                }
                else if (line.CoordinateSystemCode == 0 || line.CoordinateSystemCode == coordinateSystemCode)
                {
                    projectedPrimitive = toWebMercator.Transform(line);
                }
                else
                {
                    projectedPrimitive = GeoTransform.FromCodes(line.CoordinateSystemCode, WEB_MERCATOR).Transform(line);
                }
                result = PrimitiveOp.SplitLine(projectedPrimitive, splitPointWebMercator);
                // The corrector is measured at the projected split point, not at the input point,
                // because the scale factor expects Web Mercator coordinates.
                meterizeCorrector = GetScaleCorrectionCoefficient(splitPointWebMercator, WEB_MERCATOR);
                // Only the split point is carried back to the requested system. The index and
                // ratio refer to segments, so they stay valid without conversion.
                result.SplitPoint = fromWebMercator.Transform(result.SplitPoint);
            }
            else if (coordinateSystemCode == WEB_MERCATOR)
            {
                Primitive projectedPrimitive;
                if (line.CoordinateSystemCode == 0 || line.CoordinateSystemCode == coordinateSystemCode)
                {
                    projectedPrimitive = line;
                }
                else
                {
                    projectedPrimitive = GeoTransform.FromCodes(line.CoordinateSystemCode, WEB_MERCATOR).Transform(line);
                }
                result = PrimitiveOp.SplitLine(projectedPrimitive, point);
                meterizeCorrector = GetScaleCorrectionCoefficient(point, WEB_MERCATOR);
            }
            else
            {
                Primitive projectedLine = line;
                if (!(line.CoordinateSystemCode == 0 || line.CoordinateSystemCode == coordinateSystemCode))
                {
                    projectedLine = GeoTransform.FromCodes(line.CoordinateSystemCode, coordinateSystemCode).Transform(line);
                    // Projected systems other than Web Mercator get no scale correction. A value
                    // of 1.0 later suppresses the length recomputation.
                    meterizeCorrector = 1.0;
                }
                else
                {
                    meterizeCorrector = 1.0;
                }
                result = PrimitiveOp.SplitLine(projectedLine, point);
            }
            if (isReturnSplittedParts)
            {
                // The parts are cut from the original line using the index and ratio found on its
                // projected copy. This relies on the projection keeping vertex order and count,
                // and on the ratio being applied linearly in the line's own coordinates.
                result.Head = _SplitHead(line, result.SplitIndex, result.SplitRatio, coordinateSystemCode);
                result.Tail = _SplitTail(line, result.SplitIndex, result.SplitRatio, coordinateSystemCode);
                // Lengths are recomputed from the output parts only when a scale correction
                // applies, which happens in the geodetic and Web Mercator branches. In other
                // projections the lengths are left as PrimitiveOp.SplitLine produced them.
                if (meterizeCorrector != 1.0)
                {
                    result.HeadLength = Length(result.Head);
                    result.TailLength = Length(result.Tail);
                }
            }
            else if (meterizeCorrector != 1.0)
            {
                // Only the first part of the line is measured, and SplitIndex + 1 must be a valid
                // vertex index. Lengths are computed from the vertices in coordinateSystemCode,
                // which matches line's own coordinates only when the line has no code or the same
                // code.
                var points = line[0].Points;
                var splittedSegmentLength = Distance(points[result.SplitIndex], points[result.SplitIndex + 1], coordinateSystemCode);
                // Head length is the vertices 0..SplitIndex plus SplitRatio of the split segment.
                // Example: SplitIndex = 1, segment length 100 m and SplitRatio = 0.25 give
                // length(p0,p1) + 25 m.
                result.HeadLength = _GetLength(points, 0, result.SplitIndex + 1, coordinateSystemCode) + splittedSegmentLength * result.SplitRatio;
                // The tail starts at vertex SplitIndex + 1, so it gets the remaining 1 −
                // SplitRatio of the split segment plus everything after it.
                result.TailLength = _GetLength(points, result.SplitIndex + 1, points.Length - (result.SplitIndex + 1), coordinateSystemCode)
                    + splittedSegmentLength * (1.0 - result.SplitRatio);
            }
            return result;
        }

        /// <summary>
        /// Точка последовательности, после которой производится разбивка линии
        /// </summary>
        /// <param name="line">Линия</param>
        /// <param name="point">Точка разбивки линии</param>
        /// <param name="coordinateSystem">Система координат, в которой задана точка разбивки линии</param>
        /// <param name="isReturnSplittedParts">Возвращать ли фрагменты линии</param>
        /// <returns>Результат разбивки линии</returns>
        public static SplitLineResult SplitLine(Primitive line, PointD point, CoordinateSystem coordinateSystem, bool isReturnSplittedParts = false)
        {
            if (coordinateSystem.Authority != CoordinateSystemAuthority.EPSG)
            {
                throw new ArgumentException("Система координат должна быть в пространстве имён EPSG");
            }
            return SplitLine(line, point, coordinateSystem.Code, isReturnSplittedParts);
        }

        #endregion

        /// <summary>
        /// Определить коэффициент коррекции масштаба для заданной точки, проецирующейся в систему координат WebMercator (95-900913)
        /// </summary>
        /// <param name="point">Координата точки в проекции <see cref="WebMercator">WebMercator</see></param>
        /// <param name="coordinateSystemCode">Код системы координат из справочника EPSG.</param>
        /// <returns>Коэффициент коррекции масштаба</returns>
        public static double GetScaleCorrectionCoefficient(PointD point, int coordinateSystemCode)
        {
            var transform = GeoTransform.FromCodes(coordinateSystemCode, WGS84);
            // The half-span is in projected units. It must be small enough that scale is nearly
            // constant across the cross, but large enough that float rounding in the transform
            // does not swamp the distances.
            const double delta = 1000.0;
            var pts = new PointD[]
                {
                   new PointD(point.X - delta, point.Y),   // schirot-vostok-zapad
                   new PointD(point.X + delta, point.Y),
                   new PointD(point.X, point.Y - delta),  // zeridian-sever-yug
                   new PointD(point.X, point.Y + delta),
                };
            // The transform works on the array in place, so pts holds geodetic longitude and
            // latitude from here on. That is the input GeoDistance expects.
            transform.Transform(pts, 0, -1);
            var result = GeoDistance(pts[0], pts[1]);
            var safe = GeoDistance(pts[2], pts[3]);
            // The factor is the geometric mean of the east-west and north-south ground lengths of
            // a 2000-unit cross, divided by the 2000-unit span. Each ground length is about
            // 2·delta·k, so the result is k, the number of metres per projected unit at this
            // point. Example: at 60° latitude each arm spans about 1000 m of ground over 2000
            // units, so the result is about 0.5.
            return Math.Sqrt(result * safe) / (2 * delta);
        }

        /// <summary>
        /// Определить коэффициент коррекции масштаба для заданной точки, проецирующейся в систему координат WebMercator (95-900913)
        /// </summary>
        /// <param name="point">Координата точки в проекции <see cref="WebMercator">WebMercator</see></param>
        /// <param name="coordinateSystem">Система координат, в которой задана точка.</param>
        /// <returns>Коэффициент коррекции масштаба</returns>
        public static double GetScaleCorrectionCoefficient(PointD point, CoordinateSystem coordinateSystem)
        {
            if(coordinateSystem.Authority != CoordinateSystemAuthority.EPSG)
            {
                throw new ArgumentException("Система координат должна принадлежать справочнику EPSG", "coordinateSystem");
            }
            return GetScaleCorrectionCoefficient(point, coordinateSystem.Code);
        }

        #endregion

        #region Private methods

        #region SplitLine implementation methods

        /// <summary>
        /// Головная часть линии
        /// </summary>
        /// <param name="primitive">Линия</param>
        /// <param name="splitIndex">Последний сегмент головной части линии, который использовался для её разбивки</param>
        /// <param name="splitRatio">Отношение, в котором сегмент был разбит</param>
        /// <param name="coordinateSystemCode">Код системы координат, в которой задана линия.</param>
        /// <returns>Головная часть линии</returns>
        private static Primitive _SplitHead(Primitive primitive, int splitIndex, double splitRatio, int coordinateSystemCode)
        {
            // Only single-part lines can be split. The ratio must be a fraction of one segment.
            if (splitRatio < 0d || splitRatio > 1d)
            {
                throw new ArgumentOutOfRangeException();
            }
            else if (primitive.Count != 1)
            {
                throw new InvalidOperationException();
            }
            var body = primitive[0];
            // The head keeps vertices 0..splitIndex, plus one interpolated point if the split lies
            // inside the segment. A ratio of 0 means the split falls on vertex splitIndex itself.
            var size = splitIndex + 1;
            if (splitRatio > 0d)
            {
                ++size;
            }
            var points = new PointF[size];
            Array.Copy(body.Points, 0, points, 0, splitIndex + 1);
            if (splitRatio > 0d)
            {
                var head = body[splitIndex];
                var tail = body[splitIndex + 1];
                // This point is interpolated linearly in the line's own coordinates, then narrowed
                // to float. Example: head (0,0), tail (10,0) and ratio 0.3 give (3,0).
                points[splitIndex + 1] = new PointF((float)(head.X + (tail.X - head.X) * splitRatio),
                    (float)(head.Y + (tail.Y - head.Y) * splitRatio));
            }
            // The output polyline is labelled with the requested code, so its points are
            // transformed into that system when the line carries another non-zero code.
            if (primitive.CoordinateSystemCode != 0 && primitive.CoordinateSystemCode != coordinateSystemCode)
            {
                var transform = GeoTransform.FromCodes(primitive.CoordinateSystemCode, coordinateSystemCode);
                for (var i = 0; i < points.Length; i++)
                {
                    points[i] = (PointF)transform.Transform((PointD)points[i]);
                }
            }
            return PrimitiveFactory.Polyline(coordinateSystemCode, points);
        }

        /// <summary>
        /// Хвостовая часть линии
        /// </summary>
        /// <param name="primitive">Линия</param>
        /// <param name="splitIndex">Последний сегмент головной части линии, который использовался для её разбивки</param>
        /// <param name="splitRatio">Отношение, в котором сегмент был разбит</param>
        /// <param name="coordinateSystemCode">Код системы координат, в которой задана линия.</param>
        /// <returns>Хвостовая часть линии</returns>
        private static Primitive _SplitTail(Primitive primitive, int splitIndex, double splitRatio, int coordinateSystemCode)
        {
            if (splitRatio < 0d || splitRatio > 1d)
            {
                throw new ArgumentOutOfRangeException();
            }
            else if (primitive.Count != 1)
            {
                throw new InvalidOperationException();
            }
            var body = primitive[0].Points;
            PointF[] points;
            // A ratio below 1 makes the tail start at the interpolated point followed by vertices
            // splitIndex+1 onward. A ratio of exactly 1 starts it at vertex splitIndex+1, with no
            // duplicate point.
            if (splitRatio < 1d)
            {
                // The count is 1 interpolated point plus body.Length − splitIndex − 1 remaining
                // vertices.
                points = new PointF[body.Length - splitIndex];
                var head = body[splitIndex];
                var tail = body[splitIndex + 1];
                points[0] = new PointF((float)(head.X + (tail.X - head.X) * splitRatio),
                    (float)(head.Y + (tail.Y - head.Y) * splitRatio));
                Array.Copy(body, splitIndex + 1, points, 1, points.Length - 1);
            }
            else
            {
                points = new PointF[body.Length - splitIndex - 1];
                Array.Copy(body, splitIndex + 1, points, 0, points.Length);
            }
            if (primitive.CoordinateSystemCode != 0 && primitive.CoordinateSystemCode != coordinateSystemCode)
            {
                var transform = GeoTransform.FromCodes(primitive.CoordinateSystemCode, coordinateSystemCode);
                for (var i = 0; i < points.Length; i++)
                {
                    points[i] = (PointF)transform.Transform((PointD)points[i]);
                }
            }
            return PrimitiveFactory.Polyline(coordinateSystemCode, points);
        }

        #endregion

        private static double _GetGeoLength(Primitive primitive)
        {
            bool isPolygon;
            if (primitive.GeometryType == GeometryType.Polygon)
            {
                isPolygon = true;
            }
            else if (primitive.GeometryType == GeometryType.Polyline)
            {
                isPolygon = false;
            }
            else if (primitive.GeometryType == GeometryType.Point)
            {
                throw new InvalidOperationException("Операция вычисления длины не определена для точечного типа геометрии");
            }
            else
            {
                throw new ArgumentException("Недопустимы тип геометрии", "primitive");
            }
            // Every part is summed, including inner rings of a polygon. A polygon perimeter
            // therefore includes its holes.
            var result = 0.0;
            foreach (Part part in primitive)
            {
                for (var pix = 1; pix < part.Count; pix++)
                {
                    result += GeoDistance(part[pix - 1], part[pix]);
                }
                // The closing edge is added only for polygons with at least two vertices. Example:
                // a 3-vertex ring adds 3 edges, and a single vertex adds 0.
                if (isPolygon && part.Count >= 2)
                {
                    result += GeoDistance(part[part.Count - 1], part[0]);
                }
            }
            return result;
        }

        /// <summary>
        /// The points are enumerated once, so a lazy sequence is transformed only once.
        /// </summary>
        private static double _GetGeoLength(IEnumerable<PointD> points, bool isCloseContour = false)
        {
            var result = 0.0;
            var firstPoint = PointD.Empty;
            var previousPoint = PointD.Empty;
            var i = 0;
            foreach (var point in points)
            {
                if (i == 0)
                {
                    firstPoint = point;
                }
                else
                {
                    result += GeoDistance(previousPoint, point);
                }
                previousPoint = point;
                ++i;
            }
            // The closing edge needs at least two points. An empty or single-point sequence gives
            // 0.
            if (isCloseContour && i >= 2)
            {
                result += GeoDistance(previousPoint, firstPoint);
            }
            return result;
        }

        private static double _GetLength(IEnumerable<PointD> points, bool isCloseContour = false)
        {
            var result = 0.0;
            var firstPoint = PointD.Empty;
            var previousPoint = PointD.Empty;
            var i = 0;
            foreach (var point in points)
            {
                if (i == 0)
                {
                    firstPoint = point;
                }
                else
                {
                    result += Distance(previousPoint, point);
                }
                previousPoint = point;
                ++i;
            }
            if (isCloseContour && i >= 2)
            {
                result += Distance(previousPoint, firstPoint);
            }
            return result;
        }

        /// <summary>
        /// This measures the polyline through points[start .. start+size−1]. A size below 2 has no
        /// segments and yields 0.
        /// </summary>
        private static double _GetLength(IList<PointF> points, int start, int size, int coordinateSystemCode)
        {
            if (size < 2)
            {
                return 0.0;
            }
            var result = 0.0;
            if (CoordinateSystem.IsGeodetic(coordinateSystemCode))
            {
                for (var i = 1; i < size; i++)
                {
                    result += GeoDistance(points[start + i - 1], points[start + i]);
                }
            }
            else
            {
                // Web Mercator segments are measured on the sphere after converting each vertex
                // once. Each transform is reused for two adjacent segments.
                if (coordinateSystemCode == WEB_MERCATOR)
                {
                    var currentWgsPoint = _FromWebMercatorToWgs84.Transform(points[start]);
                    for (var i = 1; i < size; i++)
                    {
                        var prevWgsPoint = currentWgsPoint;
                        currentWgsPoint = _FromWebMercatorToWgs84.Transform(points[start + i]);
                        result += GeoDistance(prevWgsPoint, currentWgsPoint);
                    }
                }
                else
                {
                    for (var i = 1; i < size; i++)
                    {
                        result += Distance(points[start + i - 1], points[start + i]);
                    }
                }
            }
            return result;
        }

        private static double _Deg2Rad(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }

        private static double _Sqr(double num)
        {
            return num * num;
        }

        #endregion
    }
}
