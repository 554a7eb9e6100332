/*
 * Computes crew, vehicle, skimmer and boom figures for an oil spill from task input, using
 * configured defaults for any parameter that is zero or negative. When the land area is missing,
 * it is derived from the damage zone WKT and written back into inputData, so the caller's object
 * changes. The result is what OilSpillageOperationConstructor turns into operations.
 */
using System;
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Configurations.Tasks;
using Cylevo.CS3.Engine.Common;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Model.Oil.OilSpillage;
using Cylevo.InterMap.Geometry;

namespace Cylevo.CS3.Engine.Oil.OilSpillage
{
    public static class RequiredForcesAndEquipmentCalculator
    {
        private const string COMMON_SETTINGS_SECTION_NAME = "Cylevo.Configuration";
        private static OilSpillageTaskElement _taskSettings = CommonSettings.Instance == null 
            ? null
            : CommonSettings.Instance.TaskSettings.OilSpillageTask;
        private const string TASK_NAME = "Разлив нефти";

        /// <summary>
        /// coordSystemCode is the system the area is measured in; the zone is transformed into it
        /// only when the input uses a different code. CommonSettings.Instance must be set, since
        /// the defaults and both coefficients are read from it.
        /// </summary>
        public static RequiredForcesAndEquipment Calculate(RequiredForcesAndEquipmentTaskInputData inputData,
            IGeoService geoService, int coordSystemCode)
        {
            var result = new RequiredForcesAndEquipment();

            // Для рассчёта нам надо знать площадь загрязнения на земле.
            // Если ее нет, то рассчитаем ее из WKT.
            if (inputData.LandDamageZoneArea <= 0)
            {
                var landDamageZone = Cylevo.InterMap.Geometry.Primitive.FromWkt(
                    inputData.LandDamageZoneWkt, 0);
                if (!landDamageZone.IsEmpty)
                {
                    if (coordSystemCode != inputData.CoordSystemCode)
                    {
                        landDamageZone = geoService.Transform(landDamageZone, inputData.CoordSystemCode, coordSystemCode);
                    }
                    // Площадь задается в гектарах (м² / 10000).
                    inputData.LandDamageZoneArea = PrimitiveOp.GetArea(landDamageZone) / 10000;
                }
                else
                {
                    // An empty zone gives area 0, which makes the perimeter and both vehicle
                    // counts 0 further down.
                    inputData.LandDamageZoneArea = 0;
                }
            }

            var oilSkimmerPerformance = 0d;
            // This and the next three parameters follow the same rule: a value of 0 or less is
            // replaced by the configured default.
            if (inputData.OilSkimmerPerformance <= 0)
            {
                oilSkimmerPerformance = CommonSettings.Instance.TaskSettings.OilSpillageTask.OilSkimmerPerformance;
            }
            else
            {
                oilSkimmerPerformance = inputData.OilSkimmerPerformance;
            }

            var currentSpeed = 0d;
            if (inputData.RiverAverageStreamSpeed <= 0)
            {
                currentSpeed = CommonSettings.Instance.TaskSettings.OilSpillageTask.RiverAverageStreamSpeed;
            }
            else
            {
                currentSpeed = inputData.RiverAverageStreamSpeed;
            }

            var river = 0d;
            if (inputData.RiverAverageWidth <= 0)
            {
                river = CommonSettings.Instance.TaskSettings.OilSpillageTask.RiverAverageWidth;
            }
            else
            {
                river = inputData.RiverAverageWidth;
            }

            var T = 0d;
            if (inputData.OperationTime <= 0)
            {
                T = CommonSettings.Instance.TaskSettings.OilSpillageTask.OperationTime;
            }
            else
            {
                T = inputData.OperationTime;
            }

            // угол, под которым формируется бон
            var alpha = 60.0;

            // Thresholds are checked in ascending order and each later match overrides the earlier
            // one. Speed up to 0.2 keeps 60°, up to 0.5 gives 40°, up to 0.7 gives 30°, and above
            // that 20°.
            if (currentSpeed > 0.2)
            {
                alpha = 40.0;
            }

            if (currentSpeed > 0.5)
            {
                alpha = 30.0;
            }

            if (currentSpeed > 0.7)
            {
                alpha = 20.0;
            }

            double Kk = CommonSettings.Instance.TaskSettings.OilSpillageTask.CoefficientCollectionOfOil;
            double Ku = CommonSettings.Instance.TaskSettings.OilSpillageTask.CoefficientUseOfEquipment;

            // Required skimmer throughput is the volume scaled by Kk divided by the working time
            // scaled by Ku. The count rounds up, so a throughput of 25 with a unit performance of
            // 10 gives 3 skimmers.
            result.TotalPerformanceOilSkimmer = (inputData.OilVolume * Kk) / (T * Ku);

            // количество нефтесборных устройств
            result.TotalOilSkimmerQuantity = (int)Math.Ceiling(
                result.TotalPerformanceOilSkimmer / oilSkimmerPerformance);

            // Длина периметра загрязнения зоны земли.
            var perimeter = Math.Sqrt(inputData.LandDamageZoneArea * 10000/ Math.PI) * 2 * Math.PI;
            
            // The perimeter is that of a circle with the same area: 1 ha gives a radius of about
            // 56.4 m and a perimeter of about 354.5 m. That yields 124.1 here and 29.5 on the next
            // line.
            var soilWaterEffluent = 0.7 * perimeter / 2;
            var bulldozerEffluent = 0.25 * perimeter / 3;

            // With the 1 ha example and T = 8: 124.1 × 0.7 / 240 ≈ 0.36 rounds up to 1 bulldozer,
            // and the excavator line gives 20.7 / 224, also 1.
            result.BulldozerQuantity =
                (int)Math.Ceiling(soilWaterEffluent * 0.7 // допустим 70% бульдозер работает
                / (T * 30)); // производительность бульдозера

            result.ExcavatorQuantity =
                (int)Math.Ceiling(bulldozerEffluent * 0.7
                / (T * 28)); // производительность погрузчика

            // Two workers per vehicle plus one, so zero vehicles still give one person, and 1 + 1
            // vehicles give 5.
            result.PersonellQuantityForLocalizationSpill = ((result.BulldozerQuantity + result.ExcavatorQuantity) * 2) + 1;

            // 2.5 per skimmer plus 0.5, rounded up: 3 skimmers give 8 and 2 give 6.
            result.PersonellQuantityForCollectSpilledOil = (int)Math.Ceiling(
                result.TotalOilSkimmerQuantity * 2.5 + 0.5);

            result.PersonellQuantityForDeliveryEquipment = 3;

            result.AllForceQuantity = result.PersonellQuantityForLocalizationSpill +
                                      result.PersonellQuantityForCollectSpilledOil +
                                      result.PersonellQuantityForDeliveryEquipment;
            
            // Boom lengths are set only when a watercourse is polluted; otherwise they keep
            // whatever the new result object holds.
            if (inputData.WatecoursePollutionVolume > 0)
            {
                // The boom spans the river at angle alpha. A width of 50 m at 30° gives 2 × 50 /
                // 0.5 = 200 m of boom and 2 × 50 × cos 30° ≈ 86.6 m of shore protection.
                result.OilBoomLength = 2 * river / Math.Sin(GeoUtils.GradToRadian(alpha));
                result.ShoreProtectionLength = 2 * river * Math.Cos(GeoUtils.GradToRadian(alpha));
            }
            // The effective values after defaults are stored, so the operation builder uses the
            // same time that was used here.
            result.PerformanceOilSkimmer = oilSkimmerPerformance;

            result.OperationTime = T;

            return result;
        }
    }
}
