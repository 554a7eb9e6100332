/*
 * Exposes the forest-fire calculations through a service. The constructor builds relief and geo
 * providers from configuration and copies calculation settings into static properties of
 * ForestFireModule. CreateTask hands out a pre-filled task, and ExecuteTask runs the module on a
 * task synchronously. The remaining methods forward to calculators and pass the geo provider where
 * they need it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Engine.Common.Calculators;
using Cylevo.CS3.Engine.Common.Helpers;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Engine.ForestFire;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.ForestFire;
using Cylevo.CS3.Model.Operations;

namespace Cylevo.CS3.Service.Wcf.ForestFire
{
    public class ForestFireService : IForestFireService
    {
        #region fields

        private readonly IReliefService _reliefService;
        private readonly IGeoService _geoService;

        #endregion

        public ForestFireService()
        {
            // Providers are resolved once per instance from configuration and are reused by every
            // later call on this instance.
            _reliefService = ProviderHelpers.ReliefServiceFromConfig();
            _geoService = ProviderHelpers.GeoServiceFromConfig();
            // These properties are static, so each new service instance overwrites them for every
            // user of ForestFireModule, not only for this instance.
            ForestFireModule.CalculationDistance = CommonSettings.Instance.TaskSettings.ForestFireTask.CalculationDistance;
            ForestFireModule.IsLimitByReliefExtent = CommonSettings.Instance.TaskSettings.ForestFireTask.IsLimitByReliefExtent;
        }

        public ForestFireTask CreateTask()
        {
            // The result is an editable template: input coordinates are treated as WGS 84, and the
            // detection time is the server's current local time.
            var result = new ForestFireTask
            {
                InputData =  new ForestFireInputData
                {
                    FirePlaceWkt = string.Empty,
                    FireType = ForestFireType.GroundFire,
                    ForestType = ForestType.Arborous,
                    MaxRadius = 20000,
                    Time = TimeSpan.FromHours(24),
                    StepTime = 1,
                    IsUseMapForestType = false,
                    InputCoordSystemCode = (int)EpsgCodes.Wgs84,
                    DetectionDateTime = DateTime.Now,
                    StepX = 50,
                    StepY = 50,
                }
            };

            // The template starts with one weather record, dated at the detection time.
            result.InputData.Weathers.Add(new Weather
            {
                DateTime = result.InputData.DetectionDateTime,
                Wind = new Wind
                {
                    Direction = 0,
                    Speed = 2,
                },
                FireHazard = Weather.FireHazardClass.Explosive
            });

            return result;
        }

        public ForestFireTask ExecuteTask(ForestFireTask task)
        {
            if (task == null)
            {
                throw new ArgumentNullException("task");
            }

            // Blocks until the asynchronous calculation finishes, and a failure surfaces from Wait
            // as an AggregateException. The same task object is returned, carrying whatever the
            // module wrote into it.
            ForestFireModule.CalculateAsync(task, _reliefService, _geoService).Wait();

            return task;
        }

        public ForestFireRequiredForces CalculateRequiredForcesAndEquipment(Weather.FireHazardClass fireHazardClass, ForestFireType forestFireType, double windSpeed, double area)
        {
            return ForestFireRequiredForcesCalculator.Calculate(fireHazardClass, forestFireType, windSpeed, area);
        }

        public Operation[] PreparePreliminargOperationList(ForestFireTask forestFireTask, TimeSpan durationOperation)
        {
            return ForestFireRequiredForcesCalculator.PreparePreliminaryOperationList(forestFireTask, _geoService, durationOperation);
        }

        public AccidentZonePopulation[] EstimateAccidentZonePopulation(string zoneWkt, int coordSystemCode, DateTime accidentDateTime)
        {
            Trace.WriteLine("Определяем количество потерпевших в зоне ЧС.");
            var result = new List<AccidentZonePopulation>();
            // A null or empty zone returns an empty array and logs a warning instead of throwing.
            if (string.IsNullOrEmpty(zoneWkt))
            {
                Trace.TraceWarning("Зона ЧС не задана.");
                return result.ToArray();
            }
            var settlementLayerName = CommonSettings.Instance.TaskSettings.ForestFireTask.SettelmentLayer;
            var buildingsLayerName = CommonSettings.Instance.TaskSettings.ForestFireTask.BuildingsLayerName;
            // The settlement and building layer names come from configuration, so the layers that
            // are queried can change without a code change.
            var calculationResult = AccidentZonePopulationCalculator.Calculate(_geoService,settlementLayerName,buildingsLayerName,zoneWkt,coordSystemCode,accidentDateTime);

            return calculationResult.ToArray();
        }
    }
}
