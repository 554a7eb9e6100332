using System;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using Xunit;

namespace Cylevo.Tests.CoordinateSystems
{
    public class GeoOpTests
    {
        private const double A = 6378137.0;
        private const double F = 1 / 298.257223563;

        [Fact]
        public void DistanceBetweenGeodeticPoints()
        {
            var moscow = new PointD(37.6173, 55.7558);
            var petersburg = new PointD(30.3141, 59.9386);

            var distance = GeoOp.Distance(moscow, petersburg, 4326);

            // Гаверсинус на сфере радиуса 6372795 м (радиус GeoOp)
            double p1 = moscow.Y * Math.PI / 180, p2 = petersburg.Y * Math.PI / 180;
            double dl = (petersburg.X - moscow.X) * Math.PI / 180;
            double h = Math.Pow(Math.Sin((p2 - p1) / 2), 2) + Math.Cos(p1) * Math.Cos(p2) * Math.Pow(Math.Sin(dl / 2), 2);
            Assert.Equal(2 * 6372795.0 * Math.Asin(Math.Sqrt(h)), distance, 3);

            // На эллипсоиде WGS 84: 635779.781 м (geod +ellps=WGS84 -I, PROJ 9.1.1); сфера даёт -0.2 %
            Assert.InRange(distance / 635779.781, 0.995, 1.0);
        }

        [Fact]
        public void AreaOfGeodeticPolygon()
        {
            // Трапеция 0.1° x 0.1° у 55° с.ш. в Web Mercator (меридианы и параллели в ней - прямые)
            var corners = new[] { new PointD(37.0, 55.0), new PointD(37.1, 55.0), new PointD(37.1, 55.1), new PointD(37.0, 55.1) };
            GeoTransform.FromCodes(4326, 3857).Transform(corners);
            var polygon = PrimitiveFactory.Polygon(3857, corners);

            var area = GeoOp.Area(polygon);

            // Площадь трапеции на эллипсоиде: a²(1-e²)/2 · Δλ · (q(φ2) - q(φ1)),
            // q(φ) = sinφ/(1-e²sin²φ) + ln((1+e·sinφ)/(1-e·sinφ))/(2e); GeoOp считает на сфере (-0.4 %)
            double e2 = F * (2 - F), e = Math.Sqrt(e2);
            Func<double, double> q = deg =>
            {
                var s = Math.Sin(deg * Math.PI / 180);
                return s / (1 - e2 * s * s) + Math.Log((1 + e * s) / (1 - e * s)) / (2 * e);
            };
            var expected = A * A * (1 - e2) / 2 * (0.1 * Math.PI / 180) * (q(55.1) - q(55.0));
            Assert.InRange(area / expected, 0.99, 1.0);
        }

        [Fact]
        public void AzimuthOfGeodeticPoints()
        {
            // На восток по параллели - 90°, на север по меридиану - 0°
            Assert.Equal(90.0, GeoOp.Azimuth(new PointD(37, 55), new PointD(38, 55), 4326), 6);
            Assert.Equal(0.0, GeoOp.Azimuth(new PointD(37, 55), new PointD(37, 56), 4326), 6);
        }
    }
}
