using System;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using Xunit;

namespace Cylevo.Tests.CoordinateSystems
{
    public class GeoTransformTests
    {
        private static readonly PointD Moscow = new PointD(37.6173, 55.7558);

        [Fact]
        public void Wgs84ToProjectedAndBack()
        {
            var p = GeoTransform.FromCodes(4326, 3857).Transform(Moscow);

            // Web Mercator: x = R·λ, y = R·ln(tg(π/4 + φ/2)), R = 6378137 м
            const double R = 6378137.0;
            double lambda = Moscow.X * Math.PI / 180.0, phi = Moscow.Y * Math.PI / 180.0;
            Assert.Equal(R * lambda, p.X, 3);
            Assert.Equal(R * Math.Log(Math.Tan(Math.PI / 4 + phi / 2)), p.Y, 3);

            var back = GeoTransform.FromCodes(3857, 4326).Transform(p);
            Assert.Equal(Moscow.X, back.X, 9);
            Assert.Equal(Moscow.Y, back.Y, 9);

            var transform = GeoTransform.FromCodes(4326, 32637);

            // На осевом меридиане зоны 37 (39°) на экваторе - ложное смещение (500000, 0)
            var origin = transform.Transform(new PointD(39, 0));
            Assert.Equal(500000.0, origin.X, 6);
            Assert.Equal(0.0, origin.Y, 6);

            // Ожидаемое значение: cs2cs (PROJ 9.1.1) EPSG:4326 -> EPSG:32637
            p = transform.Transform(Moscow);
            Assert.Equal(413224.1377, p.X, 2);
            Assert.Equal(6179766.9539, p.Y, 2);

            back = GeoTransform.FromCodes(32637, 4326).Transform(p);
            Assert.Equal(Moscow.X, back.X, 8);
            Assert.Equal(Moscow.Y, back.Y, 8);
        }

        [Fact]
        public void FromCodeGivesGeodeticAndProjectedSystems()
        {
            var wgs84 = CoordinateSystem.FromCode(4326);
            Assert.IsAssignableFrom<GeodeticCoordinateSystem>(wgs84);
            Assert.Equal(CoordinateSystemType.Geodetic, wgs84.Type);
            Assert.True(CoordinateSystem.IsGeodetic(4326));

            // Гаусс-Крюгер (поперечный Меркатор): ось X - на север, Y - на восток
            var gk = CoordinateSystem.FromCode(28467);
            Assert.IsAssignableFrom<ProjectedCoordinateSystem>(gk);
            Assert.Equal(CoordinateSystemType.Projected, gk.Type);
            Assert.Equal("Pulkovo 1942 / Gauss-Kruger 7N", gk.Name);
            Assert.Equal(GeoAxis.North, gk.XAxis);
            Assert.True(CoordinateSystem.IsProjected(28467));
        }

        [Fact]
        public void FromCodeUnknownCodeThrows()
        {
            Assert.Throws<ProjectionEngineException>(() => CoordinateSystem.FromCode(999999));
        }

        [Fact]
        public void OldEngineTransformsByDatumShiftChain()
        {
#pragma warning disable CS0618
            // Справочники ProjectEngine (.dat): WGS 84 -> Pulkovo 1942 / Гаусс-Крюгер 7N через EPSG:15865
            var transform = GeoTransform.FromCodes(4326, 28467, 15865);
#pragma warning restore CS0618
            Assert.Single(transform.TransformChain);

            // Ожидаемое значение: cs2cs (PROJ 9.1.1) +datum=WGS84 -> tmerc lon_0=39 krass +towgs84 EPSG:15865
            var p = transform.Transform(Moscow);
            Assert.Equal(413307.415, p.X, 1);
            Assert.Equal(6182341.214, p.Y, 1);
        }

        [Fact]
        public void OldEngineShiftsByCoordinateFrameParameters()
        {
            // ГОСТ Р 51794-2008 СК-42 -> WGS 84 (EPSG:5044, метод Coordinate Frame): dX 23,57, dY -140,95,
            // dZ -79,8 м; wx 0, wy -0,35, wz -0,79"; m -0,22 ppm. Применяется в обратном направлении (WGS 84 -> СК-42).
            var parameters = new DatumTransformParameters(5044, "Pulkovo 1942 to WGS 84 (20)", "", ProjectEngine.Datums[6284], ProjectEngine.Datums[6326],
                DatumTransformType.CoordinateFrame, 23.57, -140.95, -79.8, 0, -0.35, -0.79, -0.22, "", 0, 0, 0);
#pragma warning disable CS0618
            var transform = GeoTransform.Construct(ProjectEngine.GeodeticCSDictionary[4326], ProjectEngine.ProjectedCSDictionary[28467], parameters);
#pragma warning restore CS0618

            // Ожидаемое значение: cct (PROJ 9.1.1) cart WGS84 -> inv helmert convention=coordinate_frame
            // (параметры выше) -> inv cart krass -> tmerc lon_0=39 x_0=500000 krass
            var p = transform.Transform(Moscow);
            Assert.Equal(413305.557, p.X, 1);
            Assert.Equal(6182341.067, p.Y, 1);
        }
    }
}
