/*
 * Computes area, perimeter, centroids and nearest distances for polygon, polyline and point
 * primitives on the plane, summing in double over float points. Area and polygon centroid weigh
 * each ring by _GetRingSign, which counts the other rings that contain it, so holes subtract
 * whatever their winding. Distance to a point scans every segment from _GetSegments and keeps the
 * closest projection; the polygon variants then ask ContourOperations.IsPointInsidePolygon whether
 * to return zero or a negative value. Distance between primitives tries vertex containment first,
 * then segment crossing, then endpoint-to-segment projections. No member keeps state between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Cylevo.InterMap.Geometry.Utilities;

namespace Cylevo.InterMap.Geometry.Implementation
{
    /// <summary>
    /// Метрики примитивов на плоскости: площадь, периметр, центр, расстояния.
    /// Контуры полигона заполняются по правилу чётности, как в <see cref="PrimitiveOp.IsPointInside"/>.
    /// </summary>
    internal class DistanceOperations
    {
        /// <summary>
        /// The class has no instance fields, so this one instance serves every caller.
        /// </summary>
        public static readonly DistanceOperations Instance = new DistanceOperations();

        #region Area, perimeter, center

        /// <summary>
        /// Площадь полигона: контур, лежащий в чётном числе других контуров, прибавляется, в нечётном — вычитается.
        /// </summary>
        public double GetAreaPolygon(Primitive polygon)
        {
            double area = 0;
            for (int i = 0; i < polygon.Count; i++)
            {
                // Abs makes winding irrelevant and the ring sign decides add or subtract: an outer
                // square 0..10 (100) with a hole 2..4 (4) gives 100 - 4 = 96.
                area += _GetRingSign(polygon, i) * Math.Abs(_GetSignedArea(polygon[i].Points));
            }

            return area;
        }

        public double GetPerimeterPolygon(Primitive polygon)
        {
            double perimeter = 0;
            foreach (Part part in polygon)
            {
                // Each part is treated as closed; the closing edge is added only for parts of more
                // than two points.
                perimeter += _GetLength(part.Points, true);
            }

            return perimeter;
        }

        public double GetPerimeterPolyline(Primitive polyline)
        {
            double length = 0;
            foreach (Part part in polyline)
            {
                // Parts are open here, so no edge from the last point back to the first is
                // counted.
                length += _GetLength(part.Points, false);
            }

            return length;
        }

        /// <summary>
        /// Центр масс площади полигона.
        /// </summary>
        public PointF GetCenterPolygon(Primitive polygon)
        {
            double area = 0, cx = 0, cy = 0;
            for (int i = 0; i < polygon.Count; i++)
            {
                PointF[] points = polygon[i].Points;
                // A ring with fewer than three points has no area and would break the fan below.
                if (points.Length < 3) continue;

                // Moments are taken about the first point for precision.
                double x0 = points[0].X, y0 = points[0].Y;
                double ringArea = 0, ringX = 0, ringY = 0;
                // Fans the ring into triangles (p0, pj, pj+1); det is twice the signed triangle
                // area, and (ax+bx)/3 is the triangle centroid relative to p0. For
                // (0,0),(3,0),(0,3): det = 9 and ringX = 27, so x = 27/3/9 = 1, giving (1,1).
                for (int j = 1; j < points.Length - 1; j++)
                {
                    double ax = points[j].X - x0, ay = points[j].Y - y0;
                    double bx = points[j + 1].X - x0, by = points[j + 1].Y - y0;
                    double det = ax * by - ay * bx;
                    ringArea += det;
                    ringX += det * (ax + bx);
                    ringY += det * (ay + by);
                }

                // A degenerate ring would add zero weight but could still shift nothing; skipping
                // it keeps the sign logic from seeing Math.Sign(0).
                if (ringArea == 0) continue;

                // A hole keeps a weight of the opposite sign to its outer ring whatever its order.
                double weight = _GetRingSign(polygon, i) * Math.Sign(ringArea);
                // weight * ringArea equals ringSign * |ringArea|, so area and moments share one
                // sign per ring; both are doubled, and the factor cancels in the division.
                area += weight * ringArea;
                // ringX / 3 is the moment about the first point; adding x0 * ringArea moves it
                // back to absolute coordinates.
                cx += weight * (ringX / 3 + x0 * ringArea);
                cy += weight * (ringY / 3 + y0 * ringArea);
            }

            // Zero area (all rings degenerate, or holes cancelling the outer rings) falls back to
            // the vertex mean, which throws if there are no points.
            if (area == 0)
            {
                return GetCenterPoint(polygon);
            }

            return new PointF((float)(cx / area), (float)(cy / area));
        }

        /// <summary>
        /// Центр масс отрезков линии.
        /// </summary>
        public PointF GetCenterPolyline(Primitive polyline)
        {
            double length = 0, cx = 0, cy = 0;
            foreach (Part part in polyline)
            {
                PointF[] points = part.Points;
                // Each segment counts at its midpoint, weighted by its length: (0,0)-(2,0) and
                // (2,0)-(2,4) give ((2*1 + 4*2)/6, (0 + 4*2)/6) = (1.67, 1.33).
                for (int i = 0; i < points.Length - 1; i++)
                {
                    double l = _Distance(points[i], points[i + 1]);
                    length += l;
                    cx += l * (points[i].X + points[i + 1].X) * 0.5;
                    cy += l * (points[i].Y + points[i + 1].Y) * 0.5;
                }
            }

            // Happens for single-point parts or repeated points; the vertex mean is used instead.
            if (length == 0)
            {
                return GetCenterPoint(polyline);
            }

            return new PointF((float)(cx / length), (float)(cy / length));
        }

        /// <summary>
        /// Среднее точек.
        /// </summary>
        public PointF GetCenterPoint(Primitive point)
        {
            double cx = 0, cy = 0;
            int count = 0;
            foreach (Part part in point)
            {
                // Repeated vertices are counted once per occurrence, so they pull the mean toward
                // themselves.
                foreach (PointF p in part.Points)
                {
                    cx += p.X;
                    cy += p.Y;
                    count++;
                }
            }

            if (count == 0)
            {
                // An empty primitive has no mean; callers falling back here from the centroid
                // methods get this exception too.
                throw new ArgumentException("Примитив не содержит точек");
            }

            return new PointF((float)(cx / count), (float)(cy / count));
        }

        #endregion

        #region Distance to a point

        /// <summary>
        /// Расстояние до полигона: 0 для точки внутри или на контуре; nearestPoint — ближайшая точка контура.
        /// </summary>
        public double GetDistancePolygon(out PointF nearestPoint, PointF point, Primitive polygon)
        {
            // The boundary distance is computed even for an inside point, so nearestPoint is still
            // the closest contour point when 0 is returned.
            double distance = _GetDistanceToLines(out nearestPoint, point, polygon, true);
            return ContourOperations.IsPointInsidePolygon(point, polygon, true) ? 0 : distance;
        }

        /// <summary>
        /// Расстояние до контура полигона, отрицательное для точки внутри.
        /// </summary>
        public double GetOrientedDistancePolygon(out PointF nearestPoint, PointF point, Primitive polygon)
        {
            double distance = _GetDistanceToLines(out nearestPoint, point, polygon, true);
            // Unlike GetDistancePolygon, the containment test is called with false and the
            // magnitude is kept, only negated.
            return ContourOperations.IsPointInsidePolygon(point, polygon, false) ? -distance : distance;
        }

        public double GetDistancePolyline(out PointF nearestPoint, PointF point, Primitive polyline)
        {
            return _GetDistanceToLines(out nearestPoint, point, polyline, false);
        }

        public double GetDistancePoint(out PointF nearestPoint, PointF point, Primitive points)
        {
            // An empty primitive returns positive infinity with nearestPoint left as PointF.Empty;
            // strict < keeps the first of equally near points.
            double best = double.PositiveInfinity;
            nearestPoint = PointF.Empty;
            foreach (Part part in points)
            {
                foreach (PointF p in part.Points)
                {
                    double d = _Distance(point, p);
                    if (d < best)
                    {
                        best = d;
                        nearestPoint = p;
                    }
                }
            }

            return best;
        }

        #endregion

        #region Distance between primitives

        public double GetMinDistancePolygonPolygon(out PointF aPoint, out PointF bPoint, Primitive a, Primitive b)
        {
            // Only vertices are tested, so the first call finds b's vertex inside a, the second
            // a's vertex inside b; edges that cross without a contained vertex are caught by the
            // crossing test in _GetMinDistanceLines.
            if (_IsAnyPointInside(out aPoint, b, a) || _IsAnyPointInside(out aPoint, a, b))
            {
                bPoint = aPoint;
                return 0;
            }

            return _GetMinDistanceLines(out aPoint, out bPoint, a, true, b, true);
        }

        public double GetMinDistancePolygonPolyline(out PointF aPoint, out PointF bPoint, Primitive a, Primitive b)
        {
            // A polyline vertex inside the polygon means they overlap; a crossing polyline without
            // such a vertex is handled by the segment test.
            if (_IsAnyPointInside(out aPoint, b, a))
            {
                bPoint = aPoint;
                return 0;
            }

            return _GetMinDistanceLines(out aPoint, out bPoint, a, true, b, false);
        }

        public double GetMinDistancePolygonPoint(out PointF aPoint, out PointF bPoint, Primitive a, Primitive b)
        {
            double best = double.PositiveInfinity;
            aPoint = bPoint = PointF.Empty;
            // Tries every vertex of b; the loop does not stop at zero, but later vertices cannot
            // beat it, so the first zero is kept.
            foreach (Part part in b)
            {
                foreach (PointF p in part.Points)
                {
                    // GetDistancePolygon уже даёт 0 для точки внутри; ближайшей тогда считается сама точка.
                    double d = GetDistancePolygon(out PointF nearest, p, a);
                    if (d == 0)
                    {
                        nearest = p;
                    }
                    if (d < best)
                    {
                        best = d;
                        aPoint = nearest;
                        bPoint = p;
                    }
                }
            }

            return best;
        }

        public double GetMinDistancePolylinePolyline(out PointF aPoint, out PointF bPoint, Primitive a, Primitive b)
        {
            return _GetMinDistanceLines(out aPoint, out bPoint, a, false, b, false);
        }

        public double GetMinDistancePolylinePoint(out PointF aPoint, out PointF bPoint, Primitive a, Primitive b)
        {
            // aPoint is the projection onto a's segments and bPoint the vertex of b that produced
            // it.
            double best = double.PositiveInfinity;
            aPoint = bPoint = PointF.Empty;
            foreach (Part part in b)
            {
                foreach (PointF p in part.Points)
                {
                    PointF nearest;
                    double d = _GetDistanceToLines(out nearest, p, a, false);
                    if (d < best)
                    {
                        best = d;
                        aPoint = nearest;
                        bPoint = p;
                    }
                }
            }

            return best;
        }

        public double GetMinDistancePointPoint(out PointF aPoint, out PointF bPoint, Primitive a, Primitive b)
        {
            // Compares every vertex of b with every vertex of a; empty input on either side
            // returns positive infinity.
            double best = double.PositiveInfinity;
            aPoint = bPoint = PointF.Empty;
            foreach (Part part in b)
            {
                foreach (PointF p in part.Points)
                {
                    PointF nearest;
                    double d = GetDistancePoint(out nearest, p, a);
                    if (d < best)
                    {
                        best = d;
                        aPoint = nearest;
                        bPoint = p;
                    }
                }
            }

            return best;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// +1 for a ring inside an even number of the other rings of the polygon, -1 for a hole.
        /// Rings may touch at vertices, so the middle of an edge that does not lie on the other
        /// ring is tested.
        /// </summary>
        private static int _GetRingSign(Primitive polygon, int index)
        {
            PointF[] ring = polygon[index].Points;
            bool isHole = false;
            // Example with nested rings A containing B containing C: B lies in A only and gets -1,
            // while C lies in A and B, toggles twice and gets +1, so it adds area back.
            for (int i = 0; i < polygon.Count; i++)
            {
                // Rings under three points cannot contain anything, and the ring never tests
                // against itself.
                if (i == index || polygon[i].Count < 3) continue;

                for (int k = 0; k < ring.Length; k++)
                {
                    PointF s = ring[k];
                    // The modulo makes the last edge run back to the first point.
                    PointF e = ring[(k + 1) % ring.Length];
                    bool isOnBoundary;
                    bool isInside = _IsInRing(new PointF((s.X + e.X) / 2, (s.Y + e.Y) / 2), polygon[i].Points, out isOnBoundary);
                    // The first edge midpoint that is clearly inside or outside decides for this
                    // other ring; if every midpoint lies on its boundary, the loop ends without
                    // toggling.
                    if (!isOnBoundary)
                    {
                        if (isInside) isHole = !isHole;
                        break;
                    }
                }
            }

            return isHole ? -1 : 1;
        }

        private static bool _IsInRing(PointF point, PointF[] ring, out bool isOnBoundary)
        {
            bool result = false;
            // Ray casting toward +X; j trails i, so the closing edge (last, first) is included.
            for (int i = 0, j = ring.Length - 1; i < ring.Length; j = i++)
            {
                PointF a = ring[j];
                PointF b = ring[i];
                double det = (double)(b.X - a.X) * (point.Y - a.Y) - (double)(b.Y - a.Y) * (point.X - a.X);
                // A zero cross product means the point is collinear with the edge, and the
                // bounding-box test limits it to the edge itself; the method then reports boundary
                // and returns false at once.
                if (det == 0 && Math.Min(a.X, b.X) <= point.X && point.X <= Math.Max(a.X, b.X) &&
                    Math.Min(a.Y, b.Y) <= point.Y && point.Y <= Math.Max(a.Y, b.Y))
                {
                    isOnBoundary = true;
                    return false;
                }

                // The half-open straddle test counts a vertex lying on the ray's line once; it
                // also guarantees a.Y != b.Y, so the division is defined.
                if ((a.Y > point.Y) != (b.Y > point.Y) &&
                    point.X < (double)(a.X - b.X) * (point.Y - b.Y) / (a.Y - b.Y) + b.X)
                {
                    result = !result;
                }
            }

            isOnBoundary = false;
            return result;
        }

        private static double _GetSignedArea(PointF[] ring)
        {
            // Fewer than three points enclose no area.
            if (ring.Length < 3) return 0;

            double x0 = ring[0].X, y0 = ring[0].Y;
            double area = 0;
            for (int i = 1; i < ring.Length - 1; i++)
            {
                // Fan shoelace from the first point: for (0,0),(2,0),(2,2),(0,2) the terms are 4
                // and 4, so the area is 8 * 0.5 = 4; counterclockwise order in y-up axes gives a
                // positive value.
                area += (ring[i].X - x0) * (ring[i + 1].Y - y0) - (ring[i].Y - y0) * (ring[i + 1].X - x0);
            }

            return area * 0.5;
        }

        private static double _GetLength(PointF[] points, bool isClosed)
        {
            double length = LineOp.Length(points);
            // With two points the closing edge would repeat the only segment, so it is skipped.
            if (isClosed && points.Length > 2)
            {
                length += _Distance(points[points.Length - 1], points[0]);
            }

            return length;
        }

        private static double _Distance(PointF a, PointF b)
        {
            double dx = b.X - a.X;
            double dy = b.Y - a.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// Ближайшая к точке точка отрезка.
        /// </summary>
        private static PointF _GetNearestOnSegment(PointF point, PointF s, PointF e)
        {
            double dx = e.X - s.X;
            double dy = e.Y - s.Y;
            double lengthSquared = dx * dx + dy * dy;
            // A zero-length segment has no direction; its single point is the answer.
            if (lengthSquared == 0) return s;

            // t is the projection along the segment, clamped to [0,1]: from (0,0) to (10,0), point
            // (3,5) gives t = 0.3 and (3,0), while point (-2,1) gives t = -0.2 and returns s.
            double t = ((point.X - s.X) * dx + (point.Y - s.Y) * dy) / lengthSquared;
            if (t <= 0) return s;
            if (t >= 1) return e;
            return new PointF((float)(s.X + t * dx), (float)(s.Y + t * dy));
        }

        private static IEnumerable<KeyValuePair<PointF, PointF>> _GetSegments(Primitive primitive, bool isClosed)
        {
            foreach (Part part in primitive)
            {
                PointF[] points = part.Points;
                // A lone point yields a degenerate segment so it still takes part in distances; an
                // empty part yields nothing.
                if (points.Length == 1)
                {
                    yield return new KeyValuePair<PointF, PointF>(points[0], points[0]);
                    continue;
                }

                for (int i = 0; i < points.Length - 1; i++)
                {
                    yield return new KeyValuePair<PointF, PointF>(points[i], points[i + 1]);
                }

                if (isClosed && points.Length > 2)
                {
                    yield return new KeyValuePair<PointF, PointF>(points[points.Length - 1], points[0]);
                }
            }
        }

        private static double _GetDistanceToLines(out PointF nearestPoint, PointF point, Primitive primitive, bool isClosed)
        {
            double best = double.PositiveInfinity;
            // With no segments the result is positive infinity and nearestPoint is PointF.Empty.
            nearestPoint = PointF.Empty;
            foreach (var segment in _GetSegments(primitive, isClosed))
            {
                PointF nearest = _GetNearestOnSegment(point, segment.Key, segment.Value);
                double d = _Distance(point, nearest);
                if (d < best)
                {
                    best = d;
                    nearestPoint = nearest;
                }
            }

            return best;
        }

        /// <summary>
        /// Наименьшее расстояние между отрезками двух примитивов; 0 в точке пересечения отрезков.
        /// </summary>
        private static double _GetMinDistanceLines(out PointF aPoint, out PointF bPoint, Primitive a, bool isAClosed, Primitive b, bool isBClosed)
        {
            double best = double.PositiveInfinity;
            aPoint = bPoint = PointF.Empty;
            // b's segments are materialised once, since they are walked again for every segment of
            // a.
            List<KeyValuePair<PointF, PointF>> bSegments = new List<KeyValuePair<PointF, PointF>>(_GetSegments(b, isBClosed));

            foreach (var sa in _GetSegments(a, isAClosed))
            {
                foreach (var sb in bSegments)
                {
                    PointF cross;
                    // The first crossing found ends the search with distance 0 and the crossing
                    // point in both outputs.
                    if (_GetSegmentsCross(out cross, sa.Key, sa.Value, sb.Key, sb.Value))
                    {
                        aPoint = bPoint = cross;
                        return 0;
                    }

                    // For segments that do not cross, the minimum is reached at an endpoint of one
                    // of them, so four endpoint projections cover it; collinear overlaps also
                    // reach 0 here.
                    _Improve(ref best, ref aPoint, ref bPoint, sa.Key, _GetNearestOnSegment(sa.Key, sb.Key, sb.Value));
                    _Improve(ref best, ref aPoint, ref bPoint, sa.Value, _GetNearestOnSegment(sa.Value, sb.Key, sb.Value));
                    // The refs are swapped so that bPoint gets sb's endpoint and aPoint its
                    // projection onto sa.
                    _Improve(ref best, ref bPoint, ref aPoint, sb.Key, _GetNearestOnSegment(sb.Key, sa.Key, sa.Value));
                    _Improve(ref best, ref bPoint, ref aPoint, sb.Value, _GetNearestOnSegment(sb.Value, sa.Key, sa.Value));
                }
            }

            return best;
        }

        private static void _Improve(ref double best, ref PointF first, ref PointF second, PointF candidateFirst, PointF candidateSecond)
        {
            double d = _Distance(candidateFirst, candidateSecond);
            if (d < best)
            {
                best = d;
                first = candidateFirst;
                second = candidateSecond;
            }
        }

        private static bool _GetSegmentsCross(out PointF cross, PointF s1, PointF e1, PointF s2, PointF e2)
        {
            double d = (double)(e1.X - s1.X) * (e2.Y - s2.Y) - (double)(e1.Y - s1.Y) * (e2.X - s2.X);
            cross = PointF.Empty;
            // d is the cross product of the two directions; parallel or collinear segments report
            // no crossing, and the projections handle them instead.
            if (d == 0) return false;

            double t = ((double)(s2.X - s1.X) * (e2.Y - s2.Y) - (double)(s2.Y - s1.Y) * (e2.X - s2.X)) / d;
            double u = ((double)(s2.X - s1.X) * (e1.Y - s1.Y) - (double)(s2.Y - s1.Y) * (e1.X - s1.X)) / d;
            // t and u are positions along each segment, with inclusive ends so touching endpoints
            // count: (0,0)-(2,2) and (0,2)-(2,0) give d = -8 and t = u = 0.5, crossing at (1,1).
            if (t < 0 || t > 1 || u < 0 || u > 1) return false;

            cross = new PointF((float)(s1.X + t * (e1.X - s1.X)), (float)(s1.Y + t * (e1.Y - s1.Y)));
            return true;
        }

        /// <summary>
        /// Whether a point of <paramref name="primitive"/> lies inside the polygon.
        /// </summary>
        private static bool _IsAnyPointInside(out PointF inside, Primitive primitive, Primitive polygon)
        {
            foreach (Part part in primitive)
            {
                foreach (PointF p in part.Points)
                {
                    // Returns the first vertex found inside and does not look at edges.
                    if (ContourOperations.IsPointInsidePolygon(p, polygon, true))
                    {
                        inside = p;
                        return true;
                    }
                }
            }

            inside = PointF.Empty;
            return false;
        }

        #endregion
    }
}
