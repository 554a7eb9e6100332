/*
 * Estimates the combined rubble left by an explosion. The medium and strong damage zones become
 * circles, and buildings from the buildings layer are fetched inside the strong circle, or inside
 * the medium one when the strong circle is empty. Each building goes through
 * RubbleVolumeCalculator, and the results are summed into one Rubbles object. Volume is weighted
 * by how much of each footprint lies in the medium circle, and the coefficient and height sums are
 * turned into averages at the end.
 */
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Model.Explosion;
using Cylevo.InterMap.Geometry;
using System.Linq;

namespace Cylevo.CS3.Engine.Explosion
{
    public static class TotalRubbleVolumeCalculator
    {

        public static Rubbles Calculate(ExplosionResult result, IGeoService geoService)
        {
            var taskSettings = CommonSettings.Instance.TaskSettings.ExplosionTask;

            Primitive primZoneA = new Primitive(GeometryType.Area);
            Primitive primZoneB = new Primitive(GeometryType.Area);

            foreach (var explosionZone in result.BuildingDamageZones)
            {
                if (!explosionZone.IsEmpty)
                {

                    // The centre is the first point of the zone's first WKT part. It is moved from
                    // the result's coordinate system into the default one so it matches the
                    // buildings-layer query, and a later zone of the same degree replaces an
                    // earlier circle.
                    var loadPoint = Primitive.FromWkt(explosionZone.Wkt)[0][0];
                    loadPoint = geoService.Transform(loadPoint, result.CoordSystemCode, CommonSettings.Instance.DefaultCS);
                    switch (explosionZone.DestructionDegree)
                    {
                        case BuildingDestructionDegree.Medium:
                            primZoneA = PrimitiveFactory.Circle(loadPoint, (float)explosionZone.Radius, GeometryType.Area);
                            break;
                        case BuildingDestructionDegree.Strong:
                            primZoneB = PrimitiveFactory.Circle(loadPoint, (float)explosionZone.Radius, GeometryType.Area);
                            break;
                    }

                }
            }
            var area = primZoneB.IsEmpty ? primZoneA : primZoneB;
            var buildings = geoService.GetIntersection(taskSettings.BuildingsLayerName, area,
                      CommonSettings.Instance.DefaultCS, null).ToArray();
            var rubbles = new Rubbles();
            foreach (var building in buildings)
            {
                // Buildings without a Level attribute are treated as two-level, and every building
                // is given height 3 through the constructor.
                var level = building.Semantics.TryGetValue<int>("Level", 2);
                var myBuilding = new Building(area: PrimitiveOp.GetArea(building.Geometry),
                                              perimeter: PrimitiveOp.GetPerimeter(building.Geometry),
                                              levelCount: level,
                                              height: 3);
                myBuilding.Type = building.Semantics.TryGetValue<BuildingType>("Type");
                myBuilding.Material = building.Semantics.TryGetValue<MaterialType>("Material");
                int t;
                if (building.Semantics.TryGetValue("NumberOfProtectiveStructures", out t))
                {
                    myBuilding.NumberOfProtectiveStructures = t;
                }
                var rubble = RubbleVolumeCalculator.CalculateRubble(myBuilding);

                // Each rubble length and width is divided by 1000 before multiplying, so the
                // summed area is in those scaled units.
                rubbles.TotalRubbleArea += (rubble.Length / 1000) * (rubble.Width / 1000);
                rubbles.AverageStructureCoefficient += rubble.StructureCoefficient;
                rubbles.ForcesRatioCoeff += rubble.ForcesRatioCoeff;
                var inters = PrimitiveOp.Intersection(building.Geometry, primZoneA);
                if (!inters.IsEmpty)
                {
                    // Volume inside the medium circle counts in full and the rest counts half. A
                    // volume of 600 with 40% of the footprint inside gives 240 + 180 = 420, while
                    // a building wholly outside adds 300.
                    var intersectionRelationa = PrimitiveOp.GetArea(inters) / myBuilding.Area;
                    var volumeOfIntersectionA = rubble.Volume * intersectionRelationa;
                    var volumeOutSide = rubble.Volume - volumeOfIntersectionA;
                    rubbles.LitteredProtectiveStructures += myBuilding.NumberOfProtectiveStructures;
                    rubbles.AverageRubbleHeight += rubble.Height;
                    rubbles.TotalRubbleVolume += volumeOfIntersectionA + (volumeOutSide * 0.5);
                }
                else
                {
                    rubbles.TotalRubbleVolume += rubble.Volume * 0.5;
                }
            }

            if (buildings.Length != 0)
            {
                rubbles.AverageStructureCoefficient = rubbles.AverageStructureCoefficient / buildings.Length;
                // The height sum covers only buildings touching the medium circle and is divided
                // by their protective-structure total, not by building count; it becomes 0 when
                // that total is 0. With no buildings, all sums are returned without averaging.
                rubbles.AverageRubbleHeight = rubbles.LitteredProtectiveStructures != 0 ? rubbles.AverageRubbleHeight / rubbles.LitteredProtectiveStructures : 0;
                rubbles.ForcesRatioCoeff = rubbles.ForcesRatioCoeff / buildings.Length;
            }

            return rubbles;
        }
    }
}
