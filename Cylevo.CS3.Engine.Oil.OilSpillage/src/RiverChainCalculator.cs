/*
 * Builds a chain of short river segments starting from a spill point, using river polylines from a
 * map layer. ConnectRivers repeatedly asks _FindRiver for the nearest river not yet used and
 * splits that river's first geometry at the nearest point. It turns the second part into
 * RiverSegment records carrying the river's name, width and speed, then continues from the river's
 * last vertex. Each river id goes into an ignore set so that no object is chained twice, and the
 * loop stops when no unused river is found. Only the first search uses the wider query area, and
 * only it may fall back to a ground-weighted approach path.
 */
using System;
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Engine.Common;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Model.Oil.OilSpillage;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Geometry.Utilities;
using Cylevo.InterMap.Grids;
using System.Collections.Generic;
using System.Linq;
using MapObject = Cylevo.InterMap.MapObject;

namespace Cylevo.CS3.Engine.Oil.OilSpillage
{
    public class RiverChainCalculator
    {
        /// <summary>
        /// Coordinate system for the layer query; the start point and the tolerances are taken in
        /// its units.
        /// </summary>
        public int CoordinateSystemCode { get; set; }

        /// <summary>
        /// Read from CommonSettings when the object is created, so the settings must be loaded
        /// before construction.
        /// </summary>
        public double RiverSearchTolerance { get; set; } =
            CommonSettings.Instance.TaskSettings.OilSpillageTask.RiverSeachTolerance;

        /// <summary>
        /// Used only to size the query area of the first search.
        /// </summary>
        public double FirstRiverSearchTolerance { get; set; } =
            10000;

        /// <summary>
        /// Multiplier for path length over ground in the fallback score: one unit of land costs as
        /// much as ten of water.
        /// </summary>
        private const double GROUND_DISTANCE_WEIGHT = 10;

        public double DefaultRiverSpeed { get; set; } =
            CommonSettings.Instance.TaskSettings.OilSpillageTask.RiverAverageStreamSpeed;
        public double DefaultRiverWidth { get; set; } =
            CommonSettings.Instance.TaskSettings.OilSpillageTask.RiverAverageWidth;

        public string RiverLayerName { get; set; } =
            CommonSettings.Instance.TaskSettings.OilSpillageTask.RiverLayer;
        /// <summary>
        /// Semantic attribute names; setting one to null skips the lookup and uses the default.
        /// </summary>
        public string RiverNameField { get; set; } = "NAME";
        public string RiverWidthField { get; set; } = "WIDTH";
        public string RiverSpeedField { get; set; } = "SPEED";

        public RiverSegment[] ConnectRivers(PointD startPoint, IGeoService geoService)
        {
            var chain = new List<RiverSegment>();

            PointD currentPoint = startPoint;

            // Holds the ids already chained, which also keeps the river just followed from being
            // found again at its own end point.
            var riverIdsToIgnore = new HashSet<string>();
            var divider = new PolylineSplitter();

            bool isFirstPoint = true;
            MapObject riverObject;
            while ((riverObject = _FindRiver(currentPoint, geoService, riverIdsToIgnore, isFirstPoint, out PointD nearestPointOnRiver)) != null)
            {
                riverIdsToIgnore.Add(riverObject.Id);

                // Only the first primitive of the geometry is followed.
                var riverPoints = riverObject.Geometry.First().Points;
                divider.DivideLine(out var firstPart, out var secondPart, riverPoints, nearestPointOnRiver.ToPointF());

                var riverName = RiverNameField == null
                    ? null
                    : riverObject.Semantics.TryGetValue(RiverNameField, (string)null);
                var riverWidth = RiverWidthField == null
                    ? DefaultRiverWidth
                    : riverObject.Semantics.TryGetValue(RiverWidthField, DefaultRiverWidth);
                var riverSpeed = RiverSpeedField == null
                    ? DefaultRiverSpeed
                    : riverObject.Semantics.TryGetValue(RiverSpeedField, DefaultRiverSpeed);

                // Each consecutive vertex pair becomes one segment; duplicate vertices give zero
                // length and are dropped.
                for (int i = 1; i < secondPart.Length; i++)
                {
                    var p0 = secondPart[i - 1];
                    var p1 = secondPart[i];

                    var length = Math.Sqrt(_Sqr(p1.X - p0.X) + _Sqr(p1.Y - p0.Y));
                    if (length != 0)
                    {
                        chain.Add(new RiverSegment
                        {
                            RiverName = riverName,
                            Length = length,
                            LineWKT = PrimitiveFactory.Polyline(new[] { p0, p1 }).ToWkt(),
                            Width = riverWidth,
                            Speed = riverSpeed,
                        });
                    }
                }
                // The next search starts from the river's last vertex and uses the normal
                // tolerance.
                currentPoint = (PointD)riverPoints.Last();
                isFirstPoint = false;
            }
            // Empty when no river qualifies near the start point.
            return chain.ToArray();
        }

        private MapObject _FindRiver(PointD point, IGeoService geoService, HashSet<string> riverIdsToIgnore, bool isFirstPoint,
            out PointD nearestPointOnRiver)
        {
            // The first search from the spill point queries a wider area than the later hops
            // between rivers.
            var searchTolerance = isFirstPoint ? FirstRiverSearchTolerance : RiverSearchTolerance;
            var extent = new ExtentF(point.ToPointF(),
                (float)searchTolerance * 2f, (float)searchTolerance * 2f, 0);
            var riverObjects = geoService.GetObjects(RiverLayerName, extent, CoordinateSystemCode, null);

            // Even on the first search, a direct match must be closer than RiverSearchTolerance.
            // Rivers that lie only inside the wider query area fall through to the weighted search
            // below.
            var minDistance = RiverSearchTolerance;
            MapObject nearestRiver = null;
            nearestPointOnRiver = PointD.Empty;
            foreach (var riverObject in riverObjects)
            {
                if (!riverIdsToIgnore.Contains(riverObject.Id))
                {
                    var distance = PrimitiveOp.GetDistance(out var currentNearestPointOnRiver, point.ToPointF(), riverObject.Geometry);
                    if (distance < minDistance)
                    {
                        minDistance = distance;
                        nearestRiver = riverObject;
                        nearestPointOnRiver = (PointD)currentNearestPointOnRiver;
                    }
                }
            }

            // The fallback reuses the same candidate list and replaces plain distance with the
            // ground-weighted score.
            if (isFirstPoint && nearestRiver == null)
            {
                // если точка разлива вообще не нашла подходящей реки, а скорее всего это точка на земле (или на берегу реки)
                // то надо попытаться отыскать короткий отрезок до реки из точки на земле.
                var groundMap = geoService.GetCoveringBlockGridF(GeoLayerType.Ground, CoordinateSystemCode, 30, 256, 32000000);

                // Reset so that any scored candidate can win; the waterLength check below still
                // caps the water part.
                minDistance = double.PositiveInfinity;

                foreach (var riverObject in riverObjects)
                {
                    if (!riverIdsToIgnore.Contains(riverObject.Id))
                    {
                        var distance = PrimitiveOp.GetDistance(out var currentNearestPointOnRiver, point.ToPointF(), riverObject.Geometry);
                        if (distance != 0) // это было бы слишком просто - нам не подошли бы точки на самой реке
                        {
                            // бежим от источника разлива к реке
                            var dx = currentNearestPointOnRiver.X - point.X;
                            var dy = currentNearestPointOnRiver.Y - point.Y;

                            // нормируем вектор к единичной длине
                            dx /= distance;
                            dy /= distance;

                            // разбиваем отрезок от источника к реке на шаги длиной около 5
                            var roughStep = (int)Math.Round(distance / 5);
                            // The step count is distance / 5 rounded, so each step stays near 5: a
                            // distance of 23 gives 5 steps of 4.6, sampled at 2.3, 6.9, 11.5, 16.1
                            // and 20.7. At a distance of 2.5 or less the count rounds to 0, the
                            // step becomes infinite, nothing is sampled and the whole path counts
                            // as water.
                            var step = distance / roughStep;

                            var groundLength = 0.0; // длина весового отрезка на земле

                            // Samples sit at the middle of each step, so neither the start point
                            // nor the river point is tested.
                            var offset = step * 0.5;

                            while (offset < distance)
                            {
                                var testPoint = new PointD(point.X + (dx * offset), point.Y + (dy * offset));
                                var height = groundMap.GetNearest(testPoint);
                                // A nonzero ground height counts the whole step as land.
                                if (height != 0)
                                {
                                    groundLength += step;
                                }

                                offset += step;
                            }

                            // The rest of the straight path that was not counted as land.
                            var waterLength = distance - groundLength;

                            // Это та величина, которую мы будем минимизировать.
                            var resultValue = waterLength + groundLength * GROUND_DISTANCE_WEIGHT;


                            // Идея в том, чтобы минимизировать РАССТОЯНИЕ до реки, чтобы играло, но учитывать и точки на земле по пути,
                            // на которые нам ОЧЕНЬ не хочется натыкаться - чтобы не натыкаться на узкие булавки, которые через землю внутрь реки воткнулись
                            if (waterLength < RiverSearchTolerance && resultValue < minDistance)
                            {
                                // For example, a distance of 20 with 5 on ground scores 15 + 5 ×
                                // 10 = 65. The lowest score wins.
                                minDistance = resultValue;
                                nearestRiver = riverObject;
                                nearestPointOnRiver = (PointD)currentNearestPointOnRiver;
                            }
                        }
                    }
                }
            }

            // Null when nothing qualified, which ends the loop in ConnectRivers;
            // nearestPointOnRiver is then PointD.Empty.
            return nearestRiver;
        }

        private double _Sqr(double x)
        {
            return x * x;
        }
    }
}
