/*
 * Estimates people, vehicles and water needed to put out a forest fire and turns the estimate into
 * a list of operations. Calculate converts an area to hectares, looks up crew and machine counts
 * in ForestFireRequiredForcesDataTable and scales water per hectare by fire type.
 * PreparePreliminaryOperationList takes the last zone of a finished task, brings it into the
 * default coordinate system, picks the weather nearest to the modelled moment and builds the
 * operations, calling ForestFirePerimeterClassifier through CalculateForestFireFrontLength to get
 * the front length for ForestFireType.Lower fires. A task without a result yields an empty array.
 */
using System;
using System.Linq;

using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.ForestFire;
using Cylevo.CS3.Model.Operations;
using Cylevo.InterMap.Geometry;

namespace Cylevo.CS3.Engine.ForestFire
{
    /// <summary>
    /// Предварительные расчеты сил и средств для ликвидации зоны лесного пожара.
    /// </summary>
    public static class ForestFireRequiredForcesCalculator
    {
        #region Constants

        /// <summary>
        /// Минимальное необходимое количество воды при низовом пожаре.
        /// </summary>
        private const int LOWER_FIRE_MIN_WATER_QAUNTITY = 60000;

        /// <summary>
        /// Максимальное необходимое количество воды при низовом пожаре.
        /// </summary>
        private const int LOWER_FIRE_MAX_WATER_QAUNTITY = 90000;

        /// <summary>
        /// Минимальное необходимое количество воды при верховом пожаре.
        /// </summary>
        private const int UPPER_FIRE_MIN_WATER_QAUNTITY = 600000;

        /// <summary>
        /// Минимальное необходимое время выполнения работ при обошвении кромки пожара.
        /// </summary>
        private const int DURATION_OPERATION = 120;

        #endregion Constants

        #region Methods

        /// <summary>
        /// Метод расчета сил и средств, необходимых для ликвидации лесного пожара.
        /// </summary>
        /// <param name="fireHazardClass">Класс пожарной опасности.</param>
        /// <param name="forestFireType">Вид пожара.</param>
        /// <param name="windSpeed">Скорость ветра.</param>
        /// <param name="area">Площадь.</param>
        public static ForestFireRequiredForces Calculate(
            Weather.FireHazardClass fireHazardClass,
            ForestFireType forestFireType,
            double windSpeed,
            double area)
        {
            ForestFireRequiredForces requiredForces = new ForestFireRequiredForces();

            // Dividing by 10,000 turns square metres into hectares; e.g. 25,000 gives 2.5, the
            // value used both for the table lookup and for water.
            double hectare = area * 0.0001;
            ForestFireRequiredForcesTableValue[] fireRequiredForceValues = ForestFireRequiredForcesDataTable.GetValues(
                fireHazardClass,
                windSpeed,
                hectare);

            // With no matching table rows the result is returned as constructed, so machine,
            // people and water limits all keep their defaults.
            if (fireRequiredForceValues.Length == 0)
            {
                return requiredForces;
            }

            // Two rows give a range: each limit takes the smaller and larger value of machines and
            // of people separately, so the two limits may come from different rows.
            if (fireRequiredForceValues.Length == 2)
            {
                requiredForces.MachinesQuantity.LowerLimit =
                    Math.Min(fireRequiredForceValues[0].MachinesQuantity, fireRequiredForceValues[1].MachinesQuantity);
                requiredForces.PeopleQuantity.LowerLimit =
                    Math.Min(fireRequiredForceValues[0].PeopleQuantity, fireRequiredForceValues[1].PeopleQuantity);

                requiredForces.MachinesQuantity.UpperLimit =
                    Math.Max(fireRequiredForceValues[0].MachinesQuantity, fireRequiredForceValues[1].MachinesQuantity);
                requiredForces.PeopleQuantity.UpperLimit =
                    Math.Max(fireRequiredForceValues[0].PeopleQuantity, fireRequiredForceValues[1].PeopleQuantity);
            }
            else
            {
                // One row, or more than two, fills only the lower limits from the first row; the
                // upper limits keep their defaults.
                requiredForces.MachinesQuantity.LowerLimit = fireRequiredForceValues[0].MachinesQuantity;
                requiredForces.PeopleQuantity.LowerLimit = fireRequiredForceValues[0].PeopleQuantity;
            }

            double minRequiredWaterQuantity = 0;
            double maxRequiredWaterQuantity = 0;

            // Water scales with hectares: for 2.5 ha an Upper fire gets 2.5 × 600,000 = 1,500,000
            // for both limits, while any other fire type gets 150,000 to 225,000.
            if (forestFireType == ForestFireType.Upper)
            {
                minRequiredWaterQuantity = maxRequiredWaterQuantity = hectare * UPPER_FIRE_MIN_WATER_QAUNTITY;
            }
            else
            {
                minRequiredWaterQuantity = hectare * LOWER_FIRE_MIN_WATER_QAUNTITY;
                maxRequiredWaterQuantity = hectare * LOWER_FIRE_MAX_WATER_QAUNTITY;
            }

            requiredForces.WaterQuantity.LowerLimit = minRequiredWaterQuantity;
            requiredForces.WaterQuantity.UpperLimit = maxRequiredWaterQuantity;

            return requiredForces;
        }

        /// <summary>
        /// Предварительная опека лесного пожара.
        /// </summary>
        /// <param name="forestFireTask">Задача "Лесной пожар".</param>
        /// <param name="geoService">Сервис для задач землеведения.</param>
        /// <param name="durationOperation">Время выполнения работ.</param>
        public static Operation[] PreparePreliminaryOperationList(
            ForestFireTask forestFireTask,
            IGeoService geoService,
            TimeSpan? durationOperation = null)
        {
            if (!forestFireTask.IsResult)
            {
                return new Operation[] { };
            }

            // Operations are expressed in the default coordinate system from common settings; when
            // no duration is given, 120 minutes from DURATION_OPERATION applies to every timed
            // operation below.
            int outputCoorSys = Configurations.CommonSettings.Instance.DefaultCS;
            if (!durationOperation.HasValue)
            {
                durationOperation = TimeSpan.FromMinutes(DURATION_OPERATION);
            }

            // Only the last zone of the result is used, and Last throws when Zones is empty. When
            // its coordinate system differs from the output one, both the geometry and the WKT are
            // replaced by the transformed version, so the area and the front length are measured
            // in the output system.
            ForestFireZone zone = forestFireTask.Result.Zones.Last();
            string wkt = zone.FireZoneWkt;
            Primitive zonePrimitive = Primitive.FromWkt(wkt, 0);

            if (zone.CoordSystemCode != outputCoorSys)
            {
                zonePrimitive = geoService.Transform(
                    zonePrimitive,
                    zone.CoordSystemCode,
                    outputCoorSys);
                wkt = zonePrimitive.ToWkt();
            }

            double area = PrimitiveOp.GetArea(zonePrimitive);

            // perimeter holds the zone's Time; it is only passed on as the time argument of
            // CalculateForestFireFrontLength, where it is stored on the classified perimeter and
            // does not enter the front length.
            double perimeter = zone.Time;
            // The modelled moment is detection time plus modelling time; the record with the
            // smallest absolute gap to it is chosen, and because OrderBy is stable the earlier
            // record wins a tie. First throws when Weathers is empty.
            DateTime forestFireTime = forestFireTask.InputData.DetectionDateTime.Add(forestFireTask.InputData.Time);
            Weather weather = forestFireTask.InputData.Weathers
                .Select(w => new { duration = w.DateTime.Subtract(forestFireTime).Duration(), weather = w })
                .OrderBy(o => o.duration)
                .First().weather;

            // The hazard class is searched only among records that carry one, so it may come from
            // a different record than the wind; when no record has it, the method throws just
            // below.
            var fireHazardWeather = forestFireTask.InputData.Weathers.Where(w => w.FireHazard.HasValue).Any() ?
                forestFireTask.InputData.Weathers
                .Where(w => w.FireHazard.HasValue)
                .Select(w => new { duration = w.DateTime.Subtract(forestFireTime).Duration(), weather = w })
                .OrderBy(o => o.duration)
                .First().weather.FireHazard : (Weather.FireHazardClass?)null;

            if (!fireHazardWeather.HasValue)
            {
                throw new NullReferenceException("Отсутствует класс пожарной опасности.");
            }

            // The wind checks apply only to the nearest record, and a direction is required even
            // though it is read only for Lower fires; all missing data is reported before any
            // operation is built.
            if (weather.Wind == null)
            {
                throw new NullReferenceException("Отсутствуют данные о ветре");
            }

            if (!weather.Wind.Direction.HasValue)
            {
                throw new NullReferenceException("Отсутствует значение направления ветра");
            }

            if (!weather.Wind.Speed.HasValue)
            {
                throw new NullReferenceException("Отсутствует значение скорости ветра");
            }

            double windSpeed = weather.Wind.Speed.Value;

            var operations = new System.Collections.Generic.List<Operation>();

            // The summary operation's Amount is the zone area in output-system units; the six
            // limits from Calculate are attached as people and vehicle entries and as water
            // resources in litres.
            var forestFireOperation = new Operation
            {
                Name = "Предварительный расчет сил и средств",
                Description = "Предварительный расчет сил и средств, необходимых для тушения лесных пожаров.",
                Amount = area,
                ForcesAndEquipment = new System.Collections.Generic.List<ResourceAmount>(),
                Resources = new System.Collections.Generic.List<ResourceAmount>()
            };

            // The same area goes to Calculate, which divides it by 10,000 before the table lookup
            // and the water scaling.
            ForestFireRequiredForces calculatedForces = Calculate(
                fireHazardWeather.Value,
                forestFireTask.InputData.FireType,
                windSpeed,
                area);

            forestFireOperation.ForcesAndEquipment.Add(new ResourceAmount
            {
                Amount = calculatedForces.PeopleQuantity.LowerLimit,
                Type = new ForceType
                {
                    Name = "Минимальное количество людей",
                    Description = "Минимальное количество людей по предварительной оценке, " +
                        "необходимое для ликвидации лесного пожара."
                }
            });

            forestFireOperation.ForcesAndEquipment.Add(new ResourceAmount
            {
                Amount = calculatedForces.PeopleQuantity.UpperLimit,
                Type = new ForceType
                {
                    Name = "Максимальное количество людей",
                    Description = "Максимальное количество людей по предварительной оценке " +
                        "необходимое, для ликвидации лесного пожара."
                }
            });

            forestFireOperation.ForcesAndEquipment.Add(new ResourceAmount
            {
                Amount = calculatedForces.MachinesQuantity.LowerLimit,
                Type = new VehicleType
                {
                    Name = "Минимальное количество техники",
                    Description = "Минимальное количество техники по предварительной оценке, " +
                        "необходимое для ликвидации лесного пожара."
                }
            });

            forestFireOperation.ForcesAndEquipment.Add(new ResourceAmount
            {
                Amount = calculatedForces.MachinesQuantity.UpperLimit,
                Type = new VehicleType
                {
                    Name = "Максимальное количество техники",
                    Description = "Максимальное количество техники по предварительной оценке, " +
                        "необходимое для ликвидации лесного пожара."
                }
            });

            forestFireOperation.Resources.Add(new ResourceAmount
            {
                Amount = calculatedForces.WaterQuantity.LowerLimit,
                Type = new ResourceType
                {
                    Name = "Минимальное количество воды",
                    Description = "Минимальное количество воды по предварительной оценке, " +
                        "необходимое для ликвидации лесного пожара.",
                    Units = "л",
                }
            });

            forestFireOperation.Resources.Add(new ResourceAmount
            {
                Amount = calculatedForces.WaterQuantity.UpperLimit,
                Type = new ResourceType
                {
                    Name = "Максимальное количество воды",
                    Description = "Максимальное количество воды по предварительной оценке, " +
                        "необходимое для ликвидации лесного пожара.",
                    Units = "л",
                }
            });

            operations.Add(forestFireOperation);

            // Edge operations are added only for Lower fires; both use the front length from the
            // classifier, computed on the transformed WKT with the wind direction in degrees.
            if (forestFireTask.InputData.FireType == ForestFireType.Lower)
            {
                double windDirection = weather.Wind.Direction.Value;

                double frontLength = CalculateForestFireFrontLength(
                    wkt,
                    perimeter,
                    windDirection);

                var coverInMuddyWater = new Operation
                {
                    Name = "Тушение захлестыванием",
                    Description = "Тушение кромки низового пожара по фронту захлестыванием.",
                    Suboperations = new System.Collections.Generic.List<Operation>(),
                    Duration = durationOperation,
                    Amount = frontLength,
                    ForcesAndEquipment = new System.Collections.Generic.List<ResourceAmount>()
                };

                // CalcAmounfByProductivity receives the front length and the operation duration,
                // while the crew type carries the productivity of 25 m/min.
                if (coverInMuddyWater.Amount.HasValue)
                {
                    ResourceAmount resource = new ResourceAmount
                    {
                        Type = new ForceType
                        {
                            Name = "Звено сводной команды ГО 4-8 чел.",
                            Productivity = 25,
                            ProductivityUnits = "м/мин"
                        }
                    };

                    resource.CalcAmounfByProductivity(
                        coverInMuddyWater.Amount.Value,
                        coverInMuddyWater.Duration.Value);

                    coverInMuddyWater.ForcesAndEquipment.Add(resource);
                }

                operations.Add(coverInMuddyWater);

                // Soil cover is a parent without a duration or resources of its own; the crew work
                // sits on its single suboperation, which uses the same front length and duration
                // at 5 m/min.
                var soilCoverOperation = new Operation
                {
                    Name = "Засыпка грунтом шириной 0,4-0,6 м.",
                    Description = "Засыпка кромки фронта зоны низового лесного пожара грунтом шириной 0,4-0,6 м.",
                    Suboperations = new System.Collections.Generic.List<Operation>(),
                    Amount = frontLength,
                    ForcesAndEquipment = new System.Collections.Generic.List<ResourceAmount>(),
                };

                var soilCoverByResourceOperation = new Operation
                {
                    Name = "Засыпка грунтом звеньями сводной команды ГО",
                    Description = "Засыпка кромки низового лесного пожара грунтом " +
                    "по фронту звеньями сводной команды ГО 4-8 чел.",
                    Amount = frontLength,
                    Duration = durationOperation,
                    ForcesAndEquipment = new System.Collections.Generic.List<ResourceAmount>()
                };

                if (soilCoverByResourceOperation.Amount.HasValue)
                {
                    ResourceAmount resource = new ResourceAmount
                    {
                        Type = new ForceType
                        {
                            Name = "Звено сводной команды ГО 4-8 чел.",
                            Productivity = 5,
                            ProductivityUnits = "м/мин"
                        }
                    };

                    resource.CalcAmounfByProductivity(
                        soilCoverByResourceOperation.Amount.Value,
                        soilCoverByResourceOperation.Duration.Value);

                    soilCoverByResourceOperation.ForcesAndEquipment.Add(resource);
                }

                soilCoverOperation.Suboperations.Add(soilCoverByResourceOperation);
                operations.Add(soilCoverOperation);
            }

            // Every result ends with this fire-seat operation, a parent with a duration and an
            // empty resource list, whose water suboperation covers the whole zone area with a
            // five-person squad at 0.5 ha/h.
            var forestFireOperationAmount = new Operation
            {
                Name = "Тушение очага пожара.",
                Description = "Тушение очага пожара.",
                Duration = durationOperation,
                Suboperations = new System.Collections.Generic.List<Operation>()
            };

            var waterForestFireOperation = new Operation
            {
                Name = "Тушение очага пожара водой.",
                Description = "Тушение очага пожара водой.",
                Amount = area,
                Duration = durationOperation,
                ForcesAndEquipment = new System.Collections.Generic.List<ResourceAmount>()
            };

            if (waterForestFireOperation.Amount.HasValue)
            {
                ResourceAmount resource = new ResourceAmount
                {
                    Type = new ForceType
                    {
                        Name = "Отделение пожаротушения ГО - 5 чел.",
                        Productivity = 0.5,
                        ProductivityUnits = "га/ч"
                    }
                };

                resource.CalcAmounfByProductivity(
                    waterForestFireOperation.Amount.Value,
                    waterForestFireOperation.Duration.Value);

                waterForestFireOperation.ForcesAndEquipment.Add(resource);
            }

            forestFireOperationAmount.ForcesAndEquipment = new System.Collections.Generic.List<ResourceAmount>();
            forestFireOperationAmount.Suboperations.Add(waterForestFireOperation);
            operations.Add(forestFireOperationAmount);

            // Result order: summary, then whipping and soil cover for Lower fires only, then
            // fire-seat extinguishing.
            return operations.ToArray();
        }

        /// <summary>
        /// Расчет длины емкости захлестывания.
        /// </summary>
        /// <param name="fireZoneWkt">Зона лесного пожара.</param>
        /// <param name="time">Время.</param>
        /// <param name="windDirection">Направление ветра.</param>
        /// <returns>Длину фронта лесного пожара.</returns>
        public static double CalculateForestFireFrontLength(string fireZoneWkt, double time, double windDirection)
        {
            // A new classifier is made per call and only FrontLength is returned, so time has no
            // effect on the result.
            var algorithm = new ForestFirePerimeterClassifier();
            ForestFirePerimeter perimeter = algorithm.ClassifyPerimeter(fireZoneWkt, windDirection, time);
            return perimeter.FrontLength;
        }

        #endregion Methods
    }
}
