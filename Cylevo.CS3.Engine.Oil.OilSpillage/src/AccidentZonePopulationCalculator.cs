/*
 * Estimates the objects and population affected by an oil spillage by searching settlement and
 * building layers inside two zones: the spillage zone and the oil trace. Each zone's WKT is parsed
 * in the task's coordinate system and reprojected to the default system when the two differ. It is
 * then widened by the building search tolerance and passed to an AffectedObjectCalculator. Trace
 * results are appended after the spillage-zone results, skipping any Id already collected.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Cylevo.CS3.Engine.Common.Calculators;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Model.Oil.OilSpillage;
using Cylevo.InterMap.Geometry;

namespace Cylevo.CS3.Engine.Oil.OilSpillage
{
    public class AccidentZonePopulationCalculator
    {
        public AffectedObject[] Calculate(IGeoService geoProvider, OilSpillageTask task)
        {
            var populationList = new List<AffectedObject>();

            // With no spillage zone this block is skipped, and the list stays empty until the
            // trace adds to it.
            if (task.Result.SpillageZoneWkt != null)
            {
                // The spillage zone is searched with two property sets: settlement plus buildings
                // with full settlement population, then the buildings layer alone.
                var calculator = new AffectedObjectCalculator
                {
                    AffectedObjectCalculatorProperties = new List<AffectedObjectCalculatorProperties>
                    {
                        new AffectedObjectCalculatorProperties
                        {
                            SettlementLayerName = CommonSettings.Instance.TaskSettings.OilSpillageTask.SettlementLayer,
                            BuildingsLayerName = CommonSettings.Instance.TaskSettings.OilSpillageTask.BuildingsLayerName,
                            UseFullSettlementPopulation = true
                        },

                        new AffectedObjectCalculatorProperties()
                        {
                            BuildingsLayerName = CommonSettings.Instance.TaskSettings.OilSpillageTask.BuildingsLayerName
                        }
                    }
                };

                var geom = Primitive.FromWkt(task.Result.SpillageZoneWkt, task.Result.CoordSystemCode);
                if (task.Result.CoordSystemCode != CommonSettings.Instance.DefaultCS)
                {
                    geom = geoProvider.Transform(geom, task.Result.CoordSystemCode, CommonSettings.Instance.DefaultCS);
                }
                // Buffering happens after reprojection, so the tolerance is measured in
                // default-system units.
                geom = PrimitiveOp.Buffer(geom, (float)CommonSettings.Instance.TaskSettings.OilSpillageTask.BuildingSearchTolerance, PrimitiveOp.BufferDefaultQuality);

                // This replaces the empty list rather than appending to it.
                populationList = calculator.Calculate(task.InputData.AccidentDateTime, geom, CommonSettings.Instance.DefaultCS);
            }

            if (task.Result.OilTraceWkt != null)
            {
                // The trace reads the settlement layer from the water-pollution settings and
                // excludes buildings, but it uses the oil-spillage buffer tolerance.
                var calculator = new AffectedObjectCalculator();
                calculator.AffectedObjectCalculatorProperties = new List<AffectedObjectCalculatorProperties>
                {
                    new AffectedObjectCalculatorProperties
                    {
                        SettlementLayerName = CommonSettings.Instance.TaskSettings.WaterPollutionTask.SettlementLayerName,
                        IncludeBuilding = false,
                        UseFullSettlementPopulation = true
                    }
                };

                var geom = Primitive.FromWkt(task.Result.OilTraceWkt, task.Result.CoordSystemCode);
                if (task.Result.CoordSystemCode != CommonSettings.Instance.DefaultCS)
                {
                    geom = geoProvider.Transform(geom, task.Result.CoordSystemCode, CommonSettings.Instance.DefaultCS);
                }
                geom = PrimitiveOp.Buffer(geom, (float)CommonSettings.Instance.TaskSettings.OilSpillageTask.BuildingSearchTolerance, PrimitiveOp.BufferDefaultQuality);
                var oilPopulationList = calculator.Calculate(task.InputData.AccidentDateTime, geom, CommonSettings.Instance.DefaultCS).ToArray();
                // An object found in both zones keeps its spillage-zone entry and is not added
                // twice.
                populationList.AddRange(oilPopulationList.Where(o => !populationList.Select(s => s.Id).Contains(o.Id)));
            }
            Trace.TraceInformation(@"Определение количества пострадавших завершено.");
            // This is an empty array when both WKT values are null.
            return populationList.ToArray();
        }        

    }

}
