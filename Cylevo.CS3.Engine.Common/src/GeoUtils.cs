using System;
using Cylevo.InterMap.Geometry;

namespace Cylevo.CS3.Engine.Common
{
    public static class GeoUtils
    {
        /// <summary>
        /// Средний радиус Земли в метрах
        /// </summary>
        private const double EARTH_RAD = 6371009d;

        /// <summary>
        /// Возвращает квадрат числа
        /// </summary>
        private static double sqr(double value)
        {
            return value * value;
        }

        /// <summary>
        /// Возвращает расстояние между двумя точками на сфере
        /// </summary>
        /// <param name="latitude1">Широта первой точки в градусах</param>
        /// <param name="latitude2">Широта второй точки в градусах</param>
        /// <param name="longitude1">Долгота первой точки в градусах</param>
        /// <param name="longitude2">Долгота второй точки в градусах</param>
        /// <returns>Расстояние между точками на сфере</returns>
        public static double GetDistance(double latitude1, double latitude2, double longitude1, double longitude2)
        {
            // The result is the great-circle distance in metres on a sphere with radius EARTH_RAD,
            // using the atan2 form of the central angle.
            double phi1 = GradToRadian(latitude1);
            double phi2 = GradToRadian(latitude2);
            double lam1 = GradToRadian(longitude1);
            double lam2 = GradToRadian(longitude2);

            double phi1Sin = Math.Sin(phi1);
            double phi1Cos = Math.Cos(phi1);
            double phi2Sin = Math.Sin(phi2);
            double phi2Cos = Math.Cos(phi2);
            double lam1Sin = Math.Sin(lam2 - lam1);
            double lam1Cos = Math.Cos(lam2 - lam1);

            // The y term is the squared sine and x is the cosine of the central angle, and atan2
            // of the two keeps precision for both very near and nearly opposite points.
            double y = sqr(phi2Cos * lam1Sin) + sqr(phi1Cos * phi2Sin - phi1Sin * phi2Cos * lam1Cos);
            double x = phi1Sin * phi2Sin + phi1Cos * phi2Cos * lam1Cos;
            double delta = Math.Atan2(Math.Sqrt(y), x);

            return EARTH_RAD * delta;
        }
        
        /// <summary>
        /// Возвращает значение в радианах
        /// </summary>
        /// <param name="grad">Градус</param>
        public static double GradToRadian(double grad)
        {
            return (grad * Math.PI) / 180.0;
        }
    }
}
