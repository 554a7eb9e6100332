/*
 * Estimates how many people an explosion kills and injures, using the building damage zones in an
 * ExplosionResult. Calculate turns each non-empty zone into a circle in the default coordinate
 * system and keeps them in result order. It passes the last circle as the search area to
 * AccidentZonePopulationCalculator, together with a callback. For each map object, the callback
 * walks the zones in that order, subtracting each intersection from what remains of the object so
 * that a piece is counted only once. It then adds fixed shares of that piece's population by
 * destruction degree.
 */
#region

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Engine.Common.Calculators;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.Explosion;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using GeometryType = Cylevo.InterMap.Geometry.GeometryType;

#endregion

namespace Cylevo.CS3.Engine.Explosion
{
    /// <summary>
    /// Калькулятор численности погибших и пострадавших
    /// </summary>
    public static class CasualtiesCalculator
    {
        public static AccidentZonePopulation[] Calculate(ExplosionResult result, IGeoService geoService, DateTime dateTime)
        {
            // The same coordinate system code is used for the zone centers and is passed on to the
            // population calculator, so zones and map objects share one coordinate system.
            int cs = CommonSettings.Instance.DefaultCS;
            
            // Исходные данные для расчета
            var task = CommonSettings.Instance.TaskSettings.ExplosionTask;

            var buildingDamageZones = new List<KeyValuePair<BuildingDestructionDegree, Primitive>>();

            foreach (BuildingDamageZone zone in result.BuildingDamageZones)
            {
                if (!zone.IsEmpty)
                {
                    // The first point of the first part of the zone geometry becomes the circle
                    // center, and zone.Radius gives the circle's size.
                    PointF center = Primitive.FromWkt(zone.Wkt)[0][0];
                    center = geoService.Transform(center, result.CoordSystemCode, cs);
                    buildingDamageZones.Add(new KeyValuePair<BuildingDestructionDegree, Primitive>(zone.DestructionDegree,
                                                                                                   PrimitiveFactory.Circle(center, (float) zone.Radius, GeometryType.Polygon)));
                }
            }
            string damageZonesWkt = "POLYGON EMPTY";
            if(buildingDamageZones.Any())
            {
                // Only the circle of the last non-empty zone is the search area; with no non-empty
                // zones, "POLYGON EMPTY" is passed instead.
                damageZonesWkt = buildingDamageZones.Last().Value.ToWkt();
            }

            return AccidentZonePopulationCalculator.Calculate(
                geoService,
                task.SettlementLayerName,
                task.BuildingsLayerName,
                damageZonesWkt,
                cs,
                dateTime,
                (mapObject, population) =>
                GetAffectedPeopleBief(mapObject, population, buildingDamageZones)).ToArray();
        }

        private static AffectedPeopleBrief GetAffectedPeopleBief(MapObject mapObject, int population, List<KeyValuePair<BuildingDestructionDegree, Primitive>> buildingDamageZones)
        {
            DetailedCasualties peopleBief = new DetailedCasualties { Killed = 0, SeriouslyInjured = 0, SlightlyInjured = 0 };
            // that holds the part of the object not yet claimed by an earlier zone;
            // mapObject.Geometry itself stays whole for the area ratio below.
            Primitive that = mapObject.Geometry.Clone();
            foreach (var buildingDamageZone in buildingDamageZones)
            {
                Primitive inter = PrimitiveOp.Intersection(that, buildingDamageZone.Value);
                if (that.GeometryType == GeometryType.Point)
                {
                    if (!inter.IsEmpty)
                    {
                        // A point object hit by a zone is replaced with a new Polygon primitive,
                        // so later zones intersect that instead of the original point.
                        that = new Primitive(GeometryType.Polygon);
                    }
                }
                else
                {
                    that = PrimitiveOp.Substruction(that, inter);
                }
                if (!inter.IsEmpty)
                {
                    double area = 1;
                    double part = 1;
                    // For point objects or point intersections, part stays 1 and the whole
                    // population is counted for that zone.
                    if (mapObject.Geometry.GeometryType != GeometryType.Point && inter.GeometryType != GeometryType.Point)
                    {
                        area = PrimitiveOp.GetArea(mapObject.Geometry);
                        part = PrimitiveOp.GetArea(inter) / area;
                    }
                    // Example: population 250 with an intersection covering 40% of the object's
                    // area gives part 0.4 and countPopulation 100; Heavy then adds 60 killed, 37
                    // seriously and 3 slightly injured.
                    int countPopulation = (int) Math.Round(population*part);
                    switch (buildingDamageZone.Key)
                    {
                        case BuildingDestructionDegree.Heavy:
                            peopleBief.Killed += (int) Math.Round(countPopulation*0.6);
                            peopleBief.SeriouslyInjured += (int) Math.Round(countPopulation*0.37);
                            peopleBief.SlightlyInjured += (int) Math.Round(countPopulation*0.03);
                            break;
                        case BuildingDestructionDegree.Average:
                            peopleBief.Killed += (int) Math.Round(countPopulation*0.49);
                            peopleBief.SeriouslyInjured += (int) Math.Round(countPopulation*0.34);
                            peopleBief.SlightlyInjured += (int) Math.Round(countPopulation*0.17);
                            break;
                        // Weak shares add up to 0.39 and Slight to only 0.05, so the rest of the
                        // people in these zones are not counted as casualties.
                        case BuildingDestructionDegree.Weak:
                            peopleBief.Killed += (int)Math.Round(countPopulation * 0.09);
                            peopleBief.SeriouslyInjured += (int)Math.Round(countPopulation * 0.1);
                            peopleBief.SlightlyInjured += (int)Math.Round(countPopulation * 0.2);
                            break;
                        case BuildingDestructionDegree.Slight:
                            peopleBief.SlightlyInjured += (int)Math.Round(countPopulation * 0.05);
                            break;
                    }
                }
            }
            // Only Casualties is filled in on the returned brief.
            return new AffectedPeopleBrief { Casualties = peopleBief};
        }
    }
}
