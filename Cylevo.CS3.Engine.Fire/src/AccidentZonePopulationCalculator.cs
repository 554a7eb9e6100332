/*
 * Counts people and buildings inside a fire's accident zone by handing a zone polygon to
 * AffectedObjectCalculator, configured with a settlement-plus-buildings layer pass and a
 * buildings-only pass. The first overload takes the widest non-empty people zone from a
 * FireResult. It also plugs in a callback that estimates open-area casualties with
 * CreateAffectedPeople. The second overload uses a given FireZone and gives no open-area callback,
 * so no open-area casualties are estimated.
 */
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Engine.Common.Calculators;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.Fire;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using System;
using System.Diagnostics;
using System.Linq;

namespace Cylevo.CS3.Engine.Fire
{
    public class AccidentZonePopulationCalculator
    {
        /// <summary>
        /// Returns an empty array when the result has no non-empty people zone; otherwise the zone
        /// with the largest Radius is used.
        /// </summary>
        public AffectedObject[] GetAccidentZonePopulation(FireResult result, dynamic extendedData, IGeoService geoService,
            double? densityOpPopulationOnOpenArea, DateTime dateTime)
        {
            var fireZone = result.PeopleZones.Where(z => !z.IsEmpty).OrderByDescending(z => z.Radius).FirstOrDefault();
            if (fireZone == null)
                return new AffectedObject[] { };
            // The dynamic extendedData is passed on as the medical-loss polygon and must be a
            // Primitive at run time for CreateAffectedPeople to bind.
            var medicalLossZone = extendedData;
            var affectedObjectCalculator = new AffectedObjectCalculator
            {
                AffectedObjectCalculatorProperties = new System.Collections.Generic.List<AffectedObjectCalculatorProperties>
                {
                    new AffectedObjectCalculatorProperties
                    {
                        SettlementLayerName = CommonSettings.Instance.TaskSettings.PoolFireTask.SettelmentLayer,
                        BuildingsLayerName = CommonSettings.Instance.TaskSettings.PoolFireTask.BuildingsLayerName,
                        AffectedPeopleBriefInOpenAreaCalculator = (openArea, densityOfPopulation, affectedPeopleInfo) =>
                        {
                            // A density supplied by the layer wins; the caller's density is only a
                            // fallback, and with neither the brief is returned unchanged.
                            if (!densityOfPopulation.HasValue)
                                densityOfPopulation = densityOpPopulationOnOpenArea;

                            return (densityOfPopulation.HasValue) ? CreateAffectedPeople(result, medicalLossZone, openArea,
                                densityOfPopulation ?? 0, affectedPeopleInfo) : affectedPeopleInfo;
                        }
                    },
                    new AffectedObjectCalculatorProperties
                    {
                        BuildingsLayerName = CommonSettings.Instance.TaskSettings.PoolFireTask.BuildingsLayerName,
                        AffectedPeopleBriefInOpenAreaCalculator = (openArea, densityOfPopulation, affectedPeopleInfo) =>
                        {
                            if (!densityOfPopulation.HasValue)
                                densityOfPopulation = densityOpPopulationOnOpenArea;
                            return (densityOfPopulation.HasValue) ? CreateAffectedPeople(result, medicalLossZone, openArea,
                                densityOfPopulation ?? 0, affectedPeopleInfo) : affectedPeopleInfo;
                        }
                    }
                }
            };

            return affectedObjectCalculator.Calculate(dateTime, Primitive.FromWkt(fireZone.Wkt, fireZone.CoordSystemCode),
                fireZone.CoordSystemCode).ToArray();
        }

        /// <summary>
        /// Needs no FireResult, since the layer passes carry no casualty callback.
        /// </summary>
        public AffectedObject[] GetAccidentZonePopulation(IGeoService geoService, FireZone fireZone, DateTime dateTime)
        {

            var affectedObjectCalculator = new AffectedObjectCalculator
            {
                AffectedObjectCalculatorProperties = new System.Collections.Generic.List<AffectedObjectCalculatorProperties>
                {
                    new AffectedObjectCalculatorProperties
                    {
                        SettlementLayerName = CommonSettings.Instance.TaskSettings.PoolFireTask.SettelmentLayer,
                        BuildingsLayerName = CommonSettings.Instance.TaskSettings.PoolFireTask.BuildingsLayerName,
                    },
                    new AffectedObjectCalculatorProperties
                    {
                        BuildingsLayerName = CommonSettings.Instance.TaskSettings.PoolFireTask.BuildingsLayerName
                    }
                }
            };

            return affectedObjectCalculator.Calculate(dateTime, Primitive.FromWkt(fireZone.Wkt, fireZone.CoordSystemCode),
                fireZone.CoordSystemCode).ToArray();
        }

        /// <summary>
        /// Adds estimated killed and injured counts for one open area to the brief and returns it,
        /// creating the brief when null.
        /// </summary>
        static AffectedPeopleBrief CreateAffectedPeople(FireResult result, Primitive medicalLossZone,
            Primitive settlementOpenArea, double densityPopulationInOpenArea,
            AffectedPeopleBrief affectedPeopleInfo)
        {
            var cs = CommonSettings.Instance.DefaultCS;
            if (affectedPeopleInfo == null)
                affectedPeopleInfo = new AffectedPeopleBrief();
            var probabilityZones = result.PeopleProbabilityZones.Where(z => !z.IsEmpty);
            // Total people = ceiling(area of medical-loss zone ∩ open area × density / 1,000,000);
            // e.g. 2,500,000 × 1000 / 1e6 gives 2500.
            var affectedPeopleFullCount = (int)Math.Ceiling(PrimitiveOp.GetArea(PrimitiveOp.Intersection(medicalLossZone, settlementOpenArea)) * densityPopulationInOpenArea / 1000000.0);
            double unrecoverableLossSquare = 0;
            // Starts as an empty geometry so the first probability zone subtracts nothing.
            Primitive unrecoverableLossZone = new Primitive(GeometryType.NullType, 0);
            foreach (var probabilityZone in probabilityZones)
            {
                // Zone values are percentages, so 50 becomes 0.5.
                var prob = probabilityZone.Value / 100.0;
                var probabilityPrimitive = Primitive.FromWkt(probabilityZone.Wkt, probabilityZone.CoordSystemCode);
                // Zones in another coordinate system are reprojected to the default one before
                // they are clipped to the open area, which they must share a system with.
                if (probabilityZone.CoordSystemCode != cs)
                {
                    IGeoTransform transform = GeoTransform.FromCodes(probabilityZone.CoordSystemCode, cs);
                    probabilityPrimitive = probabilityPrimitive.Transform(transform);
                }
                var t = PrimitiveOp.Intersection(probabilityPrimitive, settlementOpenArea);
                try
                {
                    // Removes the previous zone's clipped area so the ring between zones is
                    // counted once at this zone's probability; e.g. a 500,000 ring at 0.5 with
                    // density 1000 adds 250.
                    var p = PrimitiveOp.Substruction(t, unrecoverableLossZone);
                    unrecoverableLossSquare += PrimitiveOp.GetArea(p) * prob * densityPopulationInOpenArea / 1000000.0;
                }
                catch (Exception exc)
                {
                    // A failed geometry step skips only this zone's contribution; the loop
                    // continues.
                    Trace.TraceError("Не удалось вычислить безвозвратные потери для зоны "
                        + probabilityZone.Title + ". " + exc.Message);
                }
                // Only the previous zone's clipped area is kept, not a union of all earlier zones,
                // and it is updated even when the subtraction failed.
                unrecoverableLossZone = t;
            }
            // Rounded up once after summing, not per zone.
            var unrecoverableLossCount = (int)Math.Ceiling(unrecoverableLossSquare);
            // Everyone in the medical-loss area not counted as killed is counted as injured.
            var unrecoverableLossBriefCount = affectedPeopleFullCount - unrecoverableLossCount;
            // Counts are added to any existing values, so repeated calls for several open areas
            // accumulate into the same brief.
            affectedPeopleInfo.Casualties.Killed = affectedPeopleInfo.Casualties.Killed != null ? affectedPeopleInfo.Casualties.Killed + unrecoverableLossCount : unrecoverableLossCount;
            affectedPeopleInfo.Casualties.Injured = affectedPeopleInfo.Casualties.Injured != null ? affectedPeopleInfo.Casualties.Injured + unrecoverableLossBriefCount : unrecoverableLossBriefCount;
            return affectedPeopleInfo;
        }
    }
}
