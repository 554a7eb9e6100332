using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Geometry.Utilities;
using Xunit;

namespace Cylevo.Tests.Geometry
{
    /// <summary>
    /// Геометрия 071: WKT/WKB, наложение полигонов, буфер, упрощение, проверка попадания, триангуляция.
    /// </summary>
    public class GeometryTests
    {
        // Two 2x2 squares overlapping in the unit square [1,2]x[1,2].
        private static readonly Primitive A = Primitive.FromWkt("POLYGON((0 0, 2 0, 2 2, 0 2, 0 0))");
        private static readonly Primitive B = Primitive.FromWkt("POLYGON((1 1, 3 1, 3 3, 1 3, 1 1))");

        // A 4x4 square with a 2x2 hole: area 16 - 4 = 12.
        private static readonly Primitive Holed = Primitive.FromWkt("POLYGON((0 0, 4 0, 4 4, 0 4, 0 0), (1 1, 1 3, 3 3, 3 1, 1 1))");

        [Fact]
        public void WktRoundTrip()
        {
            const string wkt = "POLYGON ((0 0, 4 0, 4 4, 0 4, 0 0), (1 1, 1 3, 3 3, 3 1, 1 1))";
            Primitive polygon = Primitive.FromWkt(wkt, 4326);

            Assert.Equal(GeometryType.Polygon, polygon.GeometryType);
            Assert.Equal(4326, polygon.CoordinateSystemCode);
            Assert.Equal(2, polygon.Count);
            Assert.Equal(4, polygon[0].Count); // the closing point is not stored
            Assert.Equal(new ExtentF(0, 0, 4, 4, 4326), polygon.Extent);
            Assert.Equal(wkt, polygon.ToWkt());
        }

        [Fact]
        public void WkbRoundTripAndBigEndian()
        {
            Assembly assembly = typeof(Primitive).Assembly;
            object encoder = _Default(assembly, "Cylevo.InterMap.Geometry.Utilities.WkbPrimitiveEncoder");
            object decoder = _Default(assembly, "Cylevo.InterMap.Geometry.Utilities.WkbPrimitiveDecoder");

            byte[] wkb = (byte[])encoder.GetType().GetMethod("Encode", new[] { typeof(Primitive) }).Invoke(encoder, new object[] { Holed });
            Primitive decoded = (Primitive)decoder.GetType().GetMethod("Decode", new[] { typeof(byte[]) }).Invoke(decoder, new object[] { wkb });
            Assert.Equal(Holed.ToWkt(), decoded.ToWkt());

            // LINESTRING(1 2, -3 0.5) written big-endian by hand: byte order 0, type 2, 2 points.
            byte[] bigEndian =
            {
                0, 0, 0, 0, 2, 0, 0, 0, 2,
                0x3F, 0xF0, 0, 0, 0, 0, 0, 0, 0x40, 0x00, 0, 0, 0, 0, 0, 0,
                0xC0, 0x08, 0, 0, 0, 0, 0, 0, 0x3F, 0xE0, 0, 0, 0, 0, 0, 0,
            };
            MethodInfo decodeBytes = decoder.GetType().GetMethod("Decode", new[] { typeof(byte[]) });
            MethodInfo decodeStream = decoder.GetType().GetMethod("Decode", new[] { typeof(Stream) });
            Assert.Equal("LINESTRING (1 2, -3 0.5)", ((Primitive)decodeBytes.Invoke(decoder, new object[] { bigEndian })).ToWkt());
            Assert.Equal("LINESTRING (1 2, -3 0.5)", ((Primitive)decodeStream.Invoke(decoder, new object[] { new MemoryStream(bigEndian) })).ToWkt());
        }

        private static object _Default(Assembly assembly, string typeName)
        {
            return assembly.GetType(typeName).GetProperty("Default").GetValue(null);
        }

        [Fact]
        public void OverlayOfTwoSquares()
        {
            // Each square has area 4 and they share area 1.
            Assert.Equal(7, PrimitiveOp.Union(A, B).GetArea(), 6);
            Assert.Equal(1, PrimitiveOp.Intersection(A, B).GetArea(), 6);
            Assert.Equal(3, PrimitiveOp.Substruction(A, B).GetArea(), 6);
            Assert.Equal(6, PrimitiveOp.SymmetricDifference(A, B).GetArea(), 6);
            Assert.Equal("POLYGON ((1 1, 2 1, 2 2, 1 2, 1 1))", PrimitiveOp.Intersection(A, B).ToWkt());
        }

        [Fact]
        public void OverlayWithHoleAndSharedEdges()
        {
            // The strip x in [2,5], y in [-1,5] (area 18) covers half of the holed square:
            // in both: 8 - 2 = 6; holed only: 12 - 6 = 6; union: 12 + 18 - 6 = 24.
            Primitive strip = Primitive.FromWkt("POLYGON((2 -1, 5 -1, 5 5, 2 5, 2 -1))");
            Primitive union = PrimitiveOp.Union(Holed, strip);
            Assert.Equal(24, union.GetArea(), 6);
            Assert.Equal(2, union.Count); // outer ring and what is left of the hole
            Assert.Equal(6, PrimitiveOp.Intersection(Holed, strip).GetArea(), 6);
            Assert.Equal(6, PrimitiveOp.Substruction(Holed, strip).GetArea(), 6);

            // Squares sharing an edge merge into one ring; squares sharing a corner stay apart.
            Primitive left = Primitive.FromWkt("POLYGON((0 0, 1 0, 1 1, 0 1))");
            Primitive right = Primitive.FromWkt("POLYGON((1 0, 2 0, 2 1, 1 1))");
            Primitive diagonal = Primitive.FromWkt("POLYGON((1 1, 2 1, 2 2, 1 2))");
            Assert.Single(PrimitiveOp.Union(left, right));
            Assert.Equal(2, PrimitiveOp.Union(left, right).GetArea(), 6);
            Assert.Equal(2, PrimitiveOp.Union(left, diagonal).Count);
            Assert.Equal(1, PrimitiveOp.Union(left, left.Clone()).GetArea(), 6);
        }

        [Fact]
        public void OverlayFarFromOrigin()
        {
            // The processor shifts such coordinates to the origin and back.
            Primitive a = Primitive.FromWkt("POLYGON((5000000 6000000, 5000002 6000000, 5000002 6000002, 5000000 6000002))");
            Primitive b = Primitive.FromWkt("POLYGON((5000001 6000001, 5000003 6000001, 5000003 6000003, 5000001 6000003))");
            Assert.Equal("POLYGON ((5000001 6000001, 5000002 6000001, 5000002 6000002, 5000001 6000002, 5000001 6000001))", PrimitiveOp.Intersection(a, b).ToWkt());

            Primitive points = Primitive.FromWkt("MULTIPOINT((5000001 6000001), (5000009 6000009))");
            Assert.Equal("POINT (5000001 6000001)", PrimitiveOp.Intersection(a, points).ToWkt());
        }

        [Fact]
        public void BufferOfPointAndSegment()
        {
            // A point buffer with 72 round points is the inscribed 72-gon of radius 1:
            // area = 72/2 * sin(2*pi/72) = 36 * sin(5 deg).
            double roundArea = 36 * Math.Sin(Math.PI / 36);
            Assert.Equal(roundArea, PrimitiveOp.Buffer(Primitive.FromWkt("POINT(0 0)"), 1, 72).GetArea(), 4);

            // A segment of length 10 adds a 10 x 2 band between its two half-round caps.
            Assert.Equal(20 + roundArea, PrimitiveOp.Buffer(Primitive.FromWkt("LINESTRING(0 0, 10 0)"), 1, 72).GetArea(), 4);
        }

        [Fact]
        public void SimplifyPolyline()
        {
            // The middle points deviate by 0.01 from the chord (0,0)-(4,0), below the 0.1 allowed.
            PointF[] line = { new PointF(0, 0), new PointF(1, 0.01f), new PointF(2, 0), new PointF(3, -0.01f), new PointF(4, 0) };
            Assert.Equal(new[] { new PointF(0, 0), new PointF(4, 0) }, LineGeneralizator.GeneralizeLine(line, 0.1f));
            // With 0.001 only (2,0), which lies on the chord (1,0.01)-(3,-0.01), goes.
            Assert.Equal(new[] { line[0], line[1], line[3], line[4] }, LineGeneralizator.GeneralizeLine(line, 0.001f));
        }

        [Fact]
        public void SimplifyFallbackWithOnePermitLeft()
        {
            // The right side of the triangle is drawn twice; simplifying it fails, and the fallback
            // normalizes a copy. Only one semaphore permit is left, as on a single-core machine.
            var semaphore = (SemaphoreSlim)typeof(PrimitiveOp).GetField("_Semaphore", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            int held = Environment.ProcessorCount - 1;
            for (int i = 0; i < held; i++)
                semaphore.Wait();
            try
            {
                var task = Task.Run(() => PrimitiveOp.Simplify(Primitive.FromWkt("POLYGON((0 0, 3 0, 3 3, 3 0, 3 3, 0 0))"), 2));
                Assert.True(task.Wait(10000));
                Assert.Equal("POLYGON ((0 0, 3 0, 3 3, 0 0))", task.Result.ToWkt());
            }
            finally
            {
                if (held > 0)
                    semaphore.Release(held);
            }
        }

        [Fact]
        public void FailedRetryWithInfiniteCoordinateReturnsPermit()
        {
            // An infinite coordinate fails the first attempt, and the noise for the retry cannot be
            // computed. As many such operations as there are permits must leave others free to run.
            var infinite = new Primitive(GeometryType.Polygon);
            infinite.AddPart(new[] { new PointF(0, 0), new PointF(float.PositiveInfinity, 0), new PointF(0, 1) });
            for (int i = 0; i < Environment.ProcessorCount; i++)
                Assert.ThrowsAny<Exception>(() => PrimitiveOp.Union(A, infinite));
            var task = Task.Run(() => PrimitiveOp.Intersection(A, B));
            Assert.True(task.Wait(10000));
            Assert.Equal(1, task.Result.GetArea(), 6);
        }

        [Fact]
        public void PointInPolygonOverlayCheck()
        {
            // As the task service checks a point against the licensed area.
            Assert.True(PrimitiveOp.CheckForOverlay(Holed, Primitive.FromWkt("POINT(0.5 0.5)"), OverlayType.Intersect));
            Assert.False(PrimitiveOp.CheckForOverlay(Holed, Primitive.FromWkt("POINT(2 2)"), OverlayType.Intersect)); // in the hole
            Assert.False(PrimitiveOp.CheckForOverlay(Holed, Primitive.FromWkt("POINT(5 5)"), OverlayType.Intersect));

            Assert.True(PrimitiveOp.CheckForOverlay(Primitive.FromWkt("POINT(0.5 0.5)"), Holed, OverlayType.Within));
            Assert.True(PrimitiveOp.CheckForOverlay(A, B, OverlayType.Intersects));
            Assert.False(PrimitiveOp.CheckForOverlay(A, B, OverlayType.Inside));
            Assert.True(PrimitiveOp.CheckForOverlay(Primitive.FromWkt("POLYGON((1.5 1.5, 2.5 1.5, 2.5 2.5, 1.5 2.5))"), B, OverlayType.Inside));
            Assert.True(PrimitiveOp.CheckForOverlay(A, new ExtentD(-1, -1, 3, 3, 0), OverlayType.Inside));
            Assert.False(PrimitiveOp.CheckForOverlay(B, new ExtentD(-1, -1, 2, 2, 0), OverlayType.Inside));
        }

        [Fact]
        public void TriangulationOfPolygonWithHole()
        {
            PointF[,] triangles = Triangulator.BuildTriangulation(Holed);

            // 8 vertices and 1 hole give 8 + 2*1 - 2 = 8 triangles, covering area 12.
            Assert.Equal(8, triangles.GetLength(0));
            double area = 0;
            for (int i = 0; i < triangles.GetLength(0); i++)
            {
                area += Math.Abs((triangles[i, 1].X - triangles[i, 0].X) * (triangles[i, 2].Y - triangles[i, 0].Y)
                                 - (triangles[i, 1].Y - triangles[i, 0].Y) * (triangles[i, 2].X - triangles[i, 0].X)) / 2;
            }
            Assert.Equal(12, area, 6);
        }

        [Fact]
        public void NormalizeAndMeasures()
        {
            // A bow tie is split at its crossing (1,1) into two triangles of area 1 each.
            Primitive bowTie = Primitive.FromWkt("POLYGON((0 0, 2 2, 2 0, 0 2, 0 0))");
            Assert.True(PrimitiveOp.CheckForSelfCrosses(bowTie));
            PrimitiveOp.FullNormalize(bowTie);
            Assert.Equal(2, bowTie.Count);
            Assert.Equal(2, bowTie.GetArea(), 6);
            Assert.False(PrimitiveOp.CheckForSelfCrosses(A));

            Assert.Equal(12, Holed.GetArea(), 6);
            // A triangle (area 1) touching the square (area 4) at (0,1) is no hole of it.
            Assert.Equal(5, Primitive.FromWkt("MULTIPOLYGON(((0 0, 2 0, 2 2, 0 2, 0 0)), ((0 1, -1 0, -1 2, 0 1)))").GetArea(), 6);
            Assert.Equal(24, Holed.GetPerimeter(), 6); // 16 + 8
            Assert.Equal(new PointF(2, 2), Holed.GetCenter());

            PointF nearest;
            Assert.Equal(2, PrimitiveOp.GetDistance(out nearest, new PointF(6, 1), Holed), 6);
            Assert.Equal(new PointF(4, 1), nearest);
            // (0.5, 2) lies inside, 0.5 from the outer ring and 0.5 from the hole: its distance to the
            // polygon is 0 (053 burns such cells at time 0), the oriented one -0.5.
            Assert.Equal(-0.5, PrimitiveOp.GetOrientedDistance(out nearest, new PointF(0.5f, 2), Holed), 6);
            Assert.Equal(0, PrimitiveOp.GetDistance(out nearest, new PointF(0.5f, 2), Holed), 6);
        }

        [Fact]
        public void LinesAndPoints()
        {
            Assert.Equal("POINT (1 1)", PrimitiveOp.Intersection(Primitive.FromWkt("LINESTRING(0 0, 2 2)"), Primitive.FromWkt("LINESTRING(0 2, 2 0)")).ToWkt());
            Primitive line = Primitive.FromWkt("LINESTRING(-1 0.5, 2 0.5)");
            Assert.Equal("LINESTRING (0 0.5, 2 0.5)", PrimitiveOp.Intersection(A, line).ToWkt());
            Assert.Equal("LINESTRING (-1 0.5, 0 0.5)", PrimitiveOp.Substruction(line, A).ToWkt());
            Assert.Equal("MULTIPOINT ((0 0), (2 2))", PrimitiveOp.SymmetricDifference(Primitive.FromWkt("MULTIPOINT((0 0), (1 1))"), Primitive.FromWkt("MULTIPOINT((1 1), (2 2))")).ToWkt());
            Assert.Equal("MULTILINESTRING ((0 0, 4 0, 4 4, 0 4, 0 0), (1 1, 1 3, 3 3, 3 1, 1 1))", PrimitiveOp.BuildContours(Holed).ToWkt());
        }

        [Fact]
        public void ParallelRaysDoNotCross()
        {
            // Лучи вдоль y = 0 и y = 1 в одну сторону не встречаются; луч из (0, -1) через (1, 1) пересекает y = 0.
            Assert.False(Cylevo.InterMap.Helpers.PointsHelper.IsCrossingRays(new PointF(0, 0), new PointF(1, 0), new PointF(0, 1), new PointF(1, 1)));
            Assert.True(Cylevo.InterMap.Helpers.PointsHelper.IsCrossingRays(new PointF(0, 0), new PointF(1, 0), new PointF(0, -1), new PointF(1, 1)));
        }
    }
}
