/*
 * Builds a polygon from a forward arc and a shorter backward arc around one center. The forward
 * sector is centered on the azimuth. The backward sector faces the opposite way and is narrowed so
 * that the straight edges joining the two arcs meet the backward radius at right angles. Points on
 * each arc are spaced in proportion to NumPointsInCircle, and the polygon is tagged with
 * CoordinateSystemCode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cylevo.InterMap.Geometry;

namespace Cylevo.CS3.Engine.Common.Helpers
{
    /// <summary>
    /// Класс для создания зоны, состоящей из двух секторов.
    /// </summary>
    public class TwoSectorZoneBuilder
    {
        /// <summary>
        /// Lower bound on points per arc; it also keeps the step division in _AddSector away from
        /// zero.
        /// </summary>
        const int MIN_POINTS_IN_SECTOR = 3;

        /// <summary>
        /// Количество точек в круге для построения зоны.
        /// </summary>
        public int NumPointsInCircle { get; set; } = 100;

        /// <summary>
        /// Задает код системы координат формируемой зоны.
        /// </summary>
        public int CoordinateSystemCode { get; set; }

        /// <summary>
        /// Построить зону.
        /// </summary>
        /// <param name="center">Центр зоны.</param>
        /// <param name="azimuth">Азимут направления прямого сектора.</param>
        /// <param name="forwardSectorRadius">Радиус зоны в сторону действия.</param>
        /// <param name="backwardSectorRadius">Радиус зоны в обратном направлении.</param>
        /// <param name="forwardSectorSweepAngle">Угол сектора прямого направления в градусах.</param>
        public Primitive TwoSectorZone(PointD center, double azimuth, double forwardSectorRadius, double backwardSectorRadius, double forwardSectorSweepAngle = 90)
        {
            // The sweep must lie strictly between 0 and 360 degrees, the forward radius in [0,
            // 1e6], and the backward radius must not exceed the forward one.
            if (forwardSectorSweepAngle <= 0 || forwardSectorSweepAngle >= 360)
                throw new ArgumentOutOfRangeException("forwardSectorSweepAngle");
            if (forwardSectorRadius < 0 || forwardSectorRadius > 1e+6)
                throw new ArgumentOutOfRangeException("forwardSectorRadius");
            if (backwardSectorRadius < 0 || backwardSectorRadius > forwardSectorRadius)
                throw new ArgumentOutOfRangeException("backwardSectorRadius");

            // The compass azimuth, in degrees clockwise from north, becomes a math angle
            // counter-clockwise from the X axis; for example, azimuth 0 gives π/2, pointing along
            // +Y.
            var azimuthRadians = (90 - azimuth) * Math.PI / 180;
            var forwardSectorSweepAngleRadians = forwardSectorSweepAngle * Math.PI / 180;
            // Points scale with the arc's share of a full circle: a 90 degree sector with 100
            // points per circle gets ceil(25) = 25 points.
            int forwardSectorPointsCount = (int)Math.Ceiling(forwardSectorSweepAngleRadians * NumPointsInCircle / (Math.PI * 2));
            if (forwardSectorPointsCount < MIN_POINTS_IN_SECTOR)
                forwardSectorPointsCount = MIN_POINTS_IN_SECTOR;

            List<PointD> res = new List<PointD>();

            _AddSector(res, center, forwardSectorRadius, azimuthRadians - forwardSectorSweepAngleRadians / 2, forwardSectorSweepAngleRadians, forwardSectorPointsCount);

            // With arcAngle = acos(r / R), the edge from the end of the forward arc to the start
            // of the backward arc is perpendicular to the backward radius. For example, R = 1000
            // and r = 500 give 60 degrees, leaving 360 - 90 - 120 = 150 degrees and 42 points for
            // the backward arc. If both radii are 0 the ratio is NaN and no backward arc is added.
            var arcAngle = Math.Acos(backwardSectorRadius / forwardSectorRadius);

            double backwardSectorSweepAngleRadians = Math.PI * 2 - forwardSectorSweepAngleRadians - arcAngle * 2;
            // The backward arc is skipped when no angle is left for it, for example with a 300
            // degree forward sector and r = 0.
            if (backwardSectorSweepAngleRadians > 0)
            {
                int backwardSectorPointsCount = (int)Math.Ceiling(backwardSectorSweepAngleRadians * NumPointsInCircle / (Math.PI * 2));
                if (backwardSectorPointsCount < MIN_POINTS_IN_SECTOR)
                    backwardSectorPointsCount = MIN_POINTS_IN_SECTOR;

                _AddSector(res, center, backwardSectorRadius, azimuthRadians + Math.PI - backwardSectorSweepAngleRadians / 2, backwardSectorSweepAngleRadians, backwardSectorPointsCount);
            }

            // Points run in increasing angle, forward arc first and backward arc second, so the
            // ring goes counter-clockwise in X/Y terms.
            return PrimitiveFactory.Polygon(CoordinateSystemCode, res.ToArray());
        }

        /// <summary>
        /// Appends numPoints evenly spaced points from startAngle to startAngle + sweepAngle, both
        /// ends included. The radius is in the units of the center's coordinates, and a zero radius
        /// yields numPoints copies of the center.
        /// </summary>
        private void _AddSector(List<PointD> points, PointD center, double radius, double startAngle, double sweepAngle, int numPoints)
        {
            var angleStep = sweepAngle / (numPoints - 1);

            for (int i = 0; i < numPoints; i++)
            {
                var angle = startAngle + i * angleStep;
                points.Add(new PointD(center.X + Math.Cos(angle) * radius, center.Y + Math.Sin(angle) * radius));
            }
        }
    }
}
