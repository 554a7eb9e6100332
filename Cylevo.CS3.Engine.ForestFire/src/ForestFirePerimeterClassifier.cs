/*
 * Splits the perimeter of a fire zone given as WKT into front, rear and flank lengths relative to
 * the wind. ClassifyPerimeter keeps only rings with positive signed area via _GetComponents, then
 * walks every edge of each ring, including the closing edge from the last point back to the first,
 * and takes each edge's normal angle from _NormalAngle. Front length comes from projecting edges
 * perpendicular to the spread vector, rear length from normals near the opposite direction, and
 * flanks from the remainder. Angles are radians throughout and are compared with _AngleDist, which
 * folds differences into the range 0 to π.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Cylevo.CS3.Model.ForestFire;
using Cylevo.InterMap.Geometry;

namespace Cylevo.CS3.Engine.ForestFire
{
    /// <summary>
    /// Классификатор перимитра по фронтам пожаров.
    /// </summary>
    public class ForestFirePerimeterClassifier
    {
        #region Constants

        /// <summary>
        /// Максимальный угол отклонения сегментов начиная от тыла пожара, принадлежащих его тылу.
        /// </summary>
        private const double REAR_ANGLE_DELTA_THRESHOLD = 45 * Math.PI / 180;

        #endregion Constants

        #region Methods

        /// <summary>
        /// Классификация периметра пожара по его фронтам (фронт, тыл и поликайвка).
        /// </summary>
        /// <param name="fireZoneWkt">Периметр зоны пожара.</param>
        /// <param name="windDirection">Направление ветра.</param>
        /// <param name="time">Время от начала пожара.</param>
        public ForestFirePerimeter ClassifyPerimeter(string fireZoneWkt, double windDirection, double time)
        {
            ForestFirePerimeter forestFirePerimeter = new ForestFirePerimeter();
            Primitive zone = Primitive.FromWkt(fireZoneWkt, 0);
            Primitive[] components = _GetComponents(zone);

            // Turns the wind direction in degrees into the angle of the unit vector (nx, ny) used
            // below as the spread direction; for example windDirection 0 gives -π/2, so (nx, ny) =
            // (0, -1), and windDirection 90 gives exactly -π.
            double direction = -(windDirection + 90) * Math.PI / 180;

            // Angles outside [-π, π] are shifted by whole turns; e.g. windDirection 270 gives -2π,
            // Round(-1) = -1, so direction becomes 0. Angles already in range are left unchanged.
            if (direction < -Math.PI || direction > Math.PI)
            {
                direction -= Math.Round(direction / (2 * Math.PI)) * 2 * Math.PI;
            }

            double nx = Math.Cos(direction);
            double ny = Math.Sin(direction);

            double frontLength = 0;
            double rearLength = 0;
            double fullLength = 0;

            var segments = new List<Segment>();

            foreach (Primitive component in components)
            {
                // Each component is a single-ring polygon built in _GetComponents with positive
                // signed area, so its first part is the whole ring and the right-hand normal from
                // _NormalAngle points out of it.
                Part initialPart = component.First();

                // Starting from the last point makes the first edge the closing edge back to point
                // 0, so every edge of the ring is visited once.
                var prevPoint = initialPart[initialPart.Count - 1];
                for (int i = 0; i < initialPart.Count; i++)
                {
                    var pprevPoint = prevPoint;
                    prevPoint = initialPart[i];

                    double dx = prevPoint.X - pprevPoint.X;
                    double dy = prevPoint.Y - pprevPoint.Y;
                    double length = Math.Sqrt(dx * dx + dy * dy);
                    double normAngle = _NormalAngle(dx, dy);

                    fullLength += length;

                    // projVal equals minus the dot product of the normal (dy, -dx) with (nx, ny):
                    // it is negative when the normal has a component along the spread direction,
                    // and its size is the edge length times the cosine between them, e.g. a
                    // 10-unit edge whose normal is 60° off gives -5.
                    double projVal = _GetProjection(dx, dy, nx, ny);
                    // Only the negative signed projection onto the wind normal counts as front.
                    // This is a projected length, not the segment length.
                    if (projVal < 0)
                    {
                        frontLength -= projVal;
                    }

                    // A segment is rear when its outward normal is within 45° of the direction
                    // opposite the wind. Its whole length is added.
                    if (_AngleDist(normAngle, direction + Math.PI) < REAR_ANGLE_DELTA_THRESHOLD)
                    {
                        // Front and rear never share an edge: a rear normal lies within 45° of the
                        // opposite direction, so its dot product with (nx, ny) is negative and
                        // projVal is positive.
                        rearLength += length;
                    }

                    // Collects each edge's length and normal angle as floats, the form
                    // _GetAngleDeltaThreshold takes.
                    segments.Add(new Segment { Length = (float)length, Angle = (float)normAngle });
                }
            }

            forestFirePerimeter.ZoneWkt = fireZoneWkt;
            forestFirePerimeter.Time = time;
            forestFirePerimeter.Perimeter = fullLength;
            forestFirePerimeter.FrontLength = frontLength;
            forestFirePerimeter.RearLength = rearLength;
            // Flanks are whatever remains after front and rear.
            forestFirePerimeter.FlangsLength = fullLength - frontLength - rearLength;

            return forestFirePerimeter;
        }

        /// <summary>
        /// Turns each part whose signed area from _GetContourArea is positive into a separate
        /// polygon; parts with zero or negative area, such as rings wound the other way, are
        /// dropped.
        /// </summary>
        private Primitive[] _GetComponents(Primitive zone)
        {
            var components = new List<Primitive>();

            foreach (var part in zone)
            {
                if (_GetContourArea(part.Points) > 0)
                {
                    components.Add(PrimitiveFactory.Polygon(part.Points));
                }
            }

            return components.ToArray();
        }

        /// <summary>
        /// Signed shoelace area by a triangle fan from point 0: the first two iterations add zero,
        /// then each step adds the cross product for triangle (0, i-1, i). contour[1] is read
        /// unconditionally, so a part needs at least two points. For the square
        /// (0,0),(1,0),(1,1),(0,1) the steps add 0, 0, 1, 1 and the result is 1.
        /// </summary>
        private double _GetContourArea(PointF[] contour)
        {
            int n = contour.Length;
            double sum = 0;

            var xa = contour[0].X;
            var ya = contour[0].Y;
            var xb = contour[1].X;
            var yb = contour[1].Y;

            for (int i = 0; i < n; i++)
            {
                float xc = contour[i].X;
                float yc = contour[i].Y;

                var z = (xb - xc) * (yb - ya) - (yb - yc) * (xb - xa);
                sum += z;

                xb = xc;
                yb = yc;
            }

            return sum * 0.5;
        }

        /// <summary>
        /// Returns dx·ny − dy·nx, the edge projected onto (ny, −nx), which is (nx, ny) turned 90°
        /// clockwise.
        /// </summary>
        private double _GetProjection(double dx, double dy, double nx, double ny)
        {
            return dx * ny - dy * nx;
        }

        /// <summary>
        /// Sorts segments by the angular distance of their normal from direction and sums lengths
        /// until lengthThreshold is reached; the result is the mean distance of the crossing
        /// segment and its previous neighbour when the threshold falls in its first half, or its
        /// next neighbour otherwise, clamped at the list ends. Example: lengths 10 and 10 with
        /// threshold 16 give 10 + 5 &lt; 16, so segments 0 and 1 are averaged. An empty list or a
        /// total below the threshold returns π/4.
        /// </summary>
        private double _GetAngleDeltaThreshold(List<Segment> segments, double direction, double lengthThreshold)
        {
            var sortedSegments = segments
                .OrderBy(segment => _AngleDist(segment.Angle, direction))
                .ToList();

            double length = 0;
            for (int i = 0; i < sortedSegments.Count; i++)
            {
                var segment = sortedSegments[i];

                if (length + segment.Length >= lengthThreshold)
                {
                    if (length + segment.Length * 0.5 < lengthThreshold)
                    {
                        var prevSegment = sortedSegments[Math.Max((i - 1), 0)];
                        return (_AngleDist(segment.Angle, direction) +
                                _AngleDist(prevSegment.Angle, direction)) * 0.5;
                    }
                    
                    var nextSegment = sortedSegments[Math.Min((i + 1), sortedSegments.Count - 1)];
                        return (_AngleDist(segment.Angle, direction) +
                                _AngleDist(nextSegment.Angle, direction)) * 0.5;
                }

                length += segment.Length;
            }

            return Math.PI / 4;
        }

        /// <summary>
        /// Фильтрует часть границы зоны согласно заданному фильтру.
        /// </summary>
        /// <param name="zone">Границы зоны.</param>
        /// <param name="filter">Фильтр.</param>
        private Primitive _FilterPerimeter(Primitive zone, Func<double, bool> filter)
        {
            Primitive border = new Primitive(GeometryType.Polyline, 0);
            var prevPoints = new List<PointF>();

            // Walks every edge of each part, closing edge included, and gathers consecutive edges
            // whose normal angle passes filter into one run, starting with the first edge's start
            // point; a failing edge stores the run as a polyline part. The run is not cleared
            // between parts, so an open run continues into the next part.
            foreach (Part part in zone)
            {
                PointF prevPoint = part[part.Count - 1];

                for (int i = 0; i < part.Count; i++)
                {
                    PointF point1 = prevPoint;

                    prevPoint = part[i];

                    float dx = prevPoint.X - point1.X;
                    float dy = prevPoint.Y - point1.Y;
                    double normalAngle = _NormalAngle(dx, dy);

                    if (filter(normalAngle))
                    {
                        if (prevPoints.Count == 0)
                        {
                            prevPoints.Add(point1);
                        }

                        prevPoints.Add(prevPoint);
                    }
                    else if (prevPoints.Count > 0)
                    {
                        border.AddPart(prevPoints.ToArray());
                        prevPoints.Clear();
                    }
                }
            }

            // Stores the run still open after the last edge.
            if (prevPoints.Count > 0)
            {
                border.AddPart(prevPoints.ToArray());
                prevPoints.Clear();
            }

            return border;
        }

        /// <summary>
        /// Absolute angular difference folded into [0, π]; e.g. 3 and −3 differ by 6, which becomes
        /// 6 − 2π ≈ −0.28 and then 0.28.
        /// </summary>
        private double _AngleDist(double firstAngle, double secondAngle)
        {
            double result = Math.Abs(firstAngle - secondAngle);

            for (; result > Math.PI; result -= 2 * Math.PI)
            {
                // nothing
            }

            return Math.Abs(result);
        }

        /// <summary>
        /// Angle of (dy, −dx), the edge turned 90° clockwise; an edge (1, 0) gives −π/2.
        /// </summary>
        private double _NormalAngle(double dx, double dy)
        {
            return Math.Atan2(-dx, dy);
        }

        #endregion Methods

        #region Classes

        /// <summary>
        /// Edge length and normal angle as floats, sorted and summed in _GetAngleDeltaThreshold.
        /// </summary>
        private struct Segment
        {
            #region Properties

            #region Public

            public float Length
            {
                get;
                set;
            }

            public float Angle
            {
                get;
                set;
            }

            #endregion Public

            #endregion Properties
        }

        #endregion Classes
    }
}
