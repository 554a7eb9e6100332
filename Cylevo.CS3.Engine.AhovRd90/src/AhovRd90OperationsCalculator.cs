/*
 * Builds the plan of forces and resources for a chemical-spill task as a flat array of Operation
 * objects. PrepareOperationList is the only entry point into the operation model: it fixes the
 * source duration in minutes, then requests neutralization of the spill, then water and other
 * liquid curtains, and finally gas-mask supply for the people inside the affected zone. Each
 * private builder looks the substance up again through the provider and falls back to
 * CommonSettings.Instance for time limits, tanker parameters and map layers. The obsolete public
 * methods repeat the neutralization and curtain arithmetic but return flat result objects instead
 * of operations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Engine.AhovRd90.Calculators;
using Cylevo.CS3.Engine.Common.Calculators;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Model.AhovRd90;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.Operations;
using Cylevo.InterMap.Geometry;

namespace Cylevo.CS3.Engine.AhovRd90
{
    /// <summary>
    /// Holds no state besides two unit strings, so one instance can serve many tasks; every default
    /// comes from CommonSettings.Instance at the moment of the call.
    /// </summary>
    public class AhovRd90OperationsCalculator
    {
        #region Свойства строитель

        /// <summary>
        /// Unit label for the substance amount on neutralization and curtain operations; the
        /// liquid-curtain parent instead takes its unit from the storage record.
        /// </summary>
        public string AhovAmountUnits { get; } = "т";
        public string NeutralizerAmountUnits { get; } = "т";

        #endregion

        #region Константы

        /// <summary>
        /// Производительность машины для постановки жидкостных завес,
        /// 0,2 т/мин
        /// </summary>
        private const double MachinePerformance = 0.2;

        /// <summary>
        /// Время срока доставки воды к месту производства аварийно-спасательных работ,
        /// 12 мин
        /// </summary>
        private const double CurtainMachineDeliveryTime = 12;

        /// <summary>
        /// Присадка для пожаротушения
        /// </summary>
        private const string WaterCurtainNeutralizer = "Вода";

        /// <summary>
        /// Единица измерения т
        /// </summary>
        private const string TonsUnit = "т";

        #endregion Константы

        #region Private methods

        /// <summary>
        /// Создание операции "Постановка водяных завес"
        /// </summary>
        /// <param name="inputData">Входные данные</param>
        /// <param name="durationExposureSource">Значение длительности источника (мин)</param>
        /// <param name="chemicalAgentProvider">Поставщик данных по веществам</param>
        /// <returns>операцию "Постановка водяных завес", если данные доступны, null иначе</returns>
        private Operation _CalculateWaterCurtainOperation(AhovRd90InputData inputData, double? durationExposureSource,
            IObjectProvider<ChemicalAgent> chemicalAgentProvider)
        {
            // The name lookup is repeated in every builder, so one PrepareOperationList call
            // queries the provider several times for the same substance.
            ChemicalAgent chemicalCharacteristics = chemicalAgentProvider.GetObject(inputData.Storage.ChemicalAgentName);

            // Нет характеристик вещества
            if (chemicalCharacteristics == null)
            {
                System.Diagnostics.Trace.TraceWarning("Не найдены характеристики вещества " +
                                                      inputData.Storage.ChemicalAgentName);
                return null;
            }

            // нет коэффициента соразмерности для водяной завесы
            if (double.IsNaN(chemicalCharacteristics.WaterCurtainAspectRatio))
            {
                return null;
            }

            // коэффициент отрицательный
            if (chemicalCharacteristics.WaterCurtainAspectRatio <= 0)
            {
                System.Diagnostics.Trace.TraceWarning(
                    "Коэффициент пропорциональности для водяных завес меньше или равен 0. Проверьте характеристики вещества " +
                    chemicalCharacteristics.Name);
                return null;
            }

            // The light-dependent factor is resolved from the accident time and position before
            // the duration is known, because the shared builder needs both.
            double kusl = Kusl(inputData.Latitude, inputData.Longitude, inputData.AccidentDateTime);
            // Null means the caller had no stored result; the duration is then derived from the
            // spill itself, and for gas storage that gives 0.
            if (!durationExposureSource.HasValue)
            {
                durationExposureSource =
                    GetDurationExposureSource(inputData, chemicalCharacteristics);
            }

            // Water is wrapped as an ad-hoc neutralizer carrying the substance's water-curtain
            // ratio, so one curtain formula serves both water and the liquids stored in the
            // substance record.
            var neutralizer = new Neutralizer
            {
                Name = WaterCurtainNeutralizer,
                AspectRatio = chemicalCharacteristics.WaterCurtainAspectRatio
            };

            // A zero duration, such as gas storage, would make the flow rate divide by zero, so no
            // water curtain is built.
            if (durationExposureSource.Value == 0)
            {
                return null;
            }

            // The builder names the operation after the neutralizer; the two assignments below
            // replace that name and description with the water-curtain title.
            Operation waterCurtainOperation = _ConstructLiquidCurtainOperation(neutralizer, durationExposureSource.Value,
                inputData.Storage.Mass, kusl);
            const string operationName = "Постановка водяных завес";
            waterCurtainOperation.Name = operationName;
            waterCurtainOperation.Description = operationName;

            return waterCurtainOperation;
        }

        /// <summary>
        /// Создает операции "Постановка жидкостных завес" по нейтрализаторам, кроме воды
        /// </summary>
        /// <param name="inputData">Данные для расчета задачи "Оценка обстановки на аварийных химически опасных объектах"</param>
        /// <param name="durationExposureSource">Длительность воздействия первичного облака в минутах</param>
        /// <param name="chemicalAgentProvider">Характеристики химических веществ</param>
        /// <returns>Операция "Постановка жидкостных завес" с подоперациями по нейтрализаторам</returns>
        private Operation _CalculateLiquidCurtainOperation(AhovRd90InputData inputData, double? durationExposureSource,
            IObjectProvider<ChemicalAgent> chemicalAgentProvider)
        {
            // Same lookup and null exit as the water-curtain builder, so a missing substance
            // yields null for both curtain kinds.
            ChemicalAgent chemicalCharacteristics = chemicalAgentProvider.GetObject(inputData.Storage.ChemicalAgentName);
            if (chemicalCharacteristics == null)
            {
                System.Diagnostics.Trace.TraceWarning("Не найдены характеристики вещества " +
                                                      inputData.Storage.ChemicalAgentName);
                return null;
            }

            if (!durationExposureSource.HasValue)
            {
                durationExposureSource =
                    GetDurationExposureSource(inputData, chemicalCharacteristics);
            }

            // Copied into a non-nullable local so the lambda below can capture a plain minutes
            // value.
            double timeOfCurtain = durationExposureSource.Value;

            if (timeOfCurtain == 0)
            {
                return null;
            }

            double kusl = Kusl(inputData.Latitude, inputData.Longitude, inputData.AccidentDateTime);

            // Keeps neutralizers meant for the same storage form (gas or liquid) and drops water,
            // which has its own builder; ToList lets the Count check and the Select below share
            // one filtering pass.
            var suitableNeutralizers = chemicalCharacteristics.Neutralizers.Where(neutralizer =>
                neutralizer.IsStorageFormGas == inputData.StorageFormGas &&
                !string.Equals(neutralizer.Name, WaterCurtainNeutralizer)).ToList();

            // Null rather than an empty parent, so PrepareOperationList can fall back to the water
            // curtain alone.
            if (suitableNeutralizers.Count == 0)
            {
                return null;
            }

            // The parent only groups children; its Amount and Units come straight from the storage
            // record, while each child carries the AhovAmountUnits label.
            var liquidCurtainOperation = new CyclicOperation
            {
                Name = "Постановка жидкостных завес",
                Description = "Постановка жидкостных завес",
                Amount = inputData.Storage.Mass,
                Units = inputData.Storage.StorageUnit,
                Suboperations = suitableNeutralizers.Select(
                    neutralizer =>
                    {
                        // Every child reuses the same duration, mass and light factor; only the
                        // neutralizer and its ratio differ.
                        Operation operation = _ConstructLiquidCurtainOperation(neutralizer, timeOfCurtain,
                            inputData.Storage.Mass, kusl);
                        operation.Status = OperationStatus.Parallel;
                        return operation;
                    }).ToList()
            };

            return liquidCurtainOperation;
        }

        private Operation _CalculateNeutralizationOperation(AhovRd90InputData inputData, double? durationExposureSource,
            IObjectProvider<ChemicalAgent> chemicalAgentProvider, double timeSinceAccident, ref double? timeToNeutralize,
            VehicleCharacteristics cisternCharacteristics = null)
        {
            System.Diagnostics.Trace.TraceInformation("Расчет сил и средств для обезвреживания разлива АХОВ");

            // A missing limit is taken from settings in minutes; because the parameter is by ref,
            // the caller's variable receives this default.
            if (!timeToNeutralize.HasValue)
            {
                timeToNeutralize =
                    CommonSettings.Instance.TaskSettings.AhovRd90Task.TimeToEliminate;
            }

            // Zero or negative limits throw; PrepareOperationList catches the exception, so
            // neutralization is left out while curtains and gas masks are still planned.
            if (timeToNeutralize <= 0)
                throw new Exception("Время, отведенное на обезвреживание, задано неверно");

            // Both a missing substance and an empty neutralizer list return null, and
            // PrepareOperationList then adds nothing for neutralization.
            ChemicalAgent chemicalCharacteristics = chemicalAgentProvider.GetObject(inputData.Storage.ChemicalAgentName);

            if (chemicalCharacteristics == null)
            {
                System.Diagnostics.Trace.TraceWarning("Не найдены характеристики вещества " +
                                                      inputData.Storage.ChemicalAgentName);
                System.Diagnostics.Trace.TraceInformation("Расчет сил и средств для обезвреживания разлива АХОВ завершен");
                return null;
            }

            if (chemicalCharacteristics.Neutralizers.Count == 0)
                return null;

            // With no tanker passed in, all four tanker figures come from settings; the object
            // exists only for this call.
            if (cisternCharacteristics == null)
            {
                cisternCharacteristics = new VehicleCharacteristics
                {
                    FillingTime =
                        CommonSettings.Instance.TaskSettings.AhovRd90Task.TruckWithNeutralizerFillingTime,
                    TravelTime =
                        CommonSettings.Instance.TaskSettings.AhovRd90Task.TruckWithNeutralizerTravelTime,
                    Volume = CommonSettings.Instance.TaskSettings.AhovRd90Task.TruckWithNeutralizerVolume,
                    WorkTime =
                        CommonSettings.Instance.TaskSettings.AhovRd90Task.TruckWithNeutralizerWorkTime
                };
            }

            // Unlike the curtain builders, a zero duration does not stop this method; it only
            // skips the evaporation correction of the mass below.
            if (!durationExposureSource.HasValue)
                durationExposureSource = GetDurationExposureSource(inputData, chemicalCharacteristics);

            // продолжительность цикла  - всегда рассчитывается для нейтрализации одним автомобилем
            var timeOfCistenrWorkCycle = Math.Ceiling(cisternCharacteristics.TravelTime +
                                                       cisternCharacteristics.FillingTime + cisternCharacteristics.WorkTime);

            // Limits shorter than one tanker cycle are raised to the cycle length so at least one
            // full round fits. Example: travel 20, filling 10 and work 15 give a 45-minute cycle;
            // a 30-minute limit becomes 45, and the caller sees 45 through ref.
            if (timeToNeutralize.Value < timeOfCistenrWorkCycle)
            {
                System.Diagnostics.Trace.TraceWarning($"Время, отведенное на нейтрализацию ({timeToNeutralize.Value} мин), " +
                                                      $"не может быть меньше времени цикла работы машины для нейтрализации ({timeOfCistenrWorkCycle} мин) " +
                                                      $"За время, отведенное на нейтрализацию, будет взято время цикла работы машины для нейтрализации");
                timeToNeutralize = timeOfCistenrWorkCycle;
            }

            // Lazy filter on storage form only; unlike the curtain lists, water is kept here if it
            // is listed as a neutralizer.
            IEnumerable<Neutralizer> supposedNeutralizers = chemicalCharacteristics.Neutralizers.Where(neutralizer =>
                neutralizer.IsStorageFormGas == inputData.StorageFormGas);

            // The remaining mass is computed once before the loop, since it does not depend on the
            // neutralizer.
            var massOfAHOVInTons = inputData.Storage.Mass;
            /* Если задана переменная расчета длительности воздействия источника характеристик АХОВ */
            if (durationExposureSource.Value != 0)
            {
                // Treats the spill as evaporating evenly over the source duration and subtracts
                // what has gone since the accident. Example: 10 t over 120 min is about 0.0833
                // t/min; 30 min later 10 − 2.5 = 7.5 t remain, rounded to 0.01 t and floored at 0.
                double massRateOfAhov = inputData.Storage.Mass / durationExposureSource.Value;
                massOfAHOVInTons = Math.Round(inputData.Storage.Mass - (timeSinceAccident * massRateOfAhov), 2);
                if (massOfAHOVInTons < 0)
                    massOfAHOVInTons = 0;
            }

            var operations = new List<Operation>();

            // Whole tanker cycles that fit in the allowed time. Example: 100 / 45 = 2.22,
            // truncated to 2 rounds; after the raise above, a positive cycle gives at least 1.
            var numRounds = (int) Math.Truncate(timeToNeutralize.Value / timeOfCistenrWorkCycle);

            // One suboperation is built per matching neutralizer with a usable ratio.
            foreach (Neutralizer neutralizer in supposedNeutralizers)
            {
                // Neutralizers without a ratio cannot be sized and are skipped, so the parent may
                // end with no suboperations.
                if (double.IsNaN(neutralizer.AspectRatio))
                    continue;

                // Needed neutralizer amount is remaining mass times the ratio. Example: 7.5 t × 2
                // = 15 t; with a 4 t tanker that is ceil(3.75) = 4 trips, and over 2 rounds ceil(4
                // / 2) = 2 tankers.
                var neutralizerVolume = massOfAHOVInTons * neutralizer.AspectRatio;

                // перекрытые переменные массса АХОВ в тоннах и время D перенесены выше - до цикла, чтобы не пересчитывать каждый цикл

                // получаем количество автоцистерн, посчитанное без учета времени, выделяемого для обезвреживания
                int cisternRoutQuantity = cisternCharacteristics.Volume > 0
                    ? (int) Math.Ceiling(neutralizerVolume / cisternCharacteristics.Volume)
                    : 0;

                // получаем количество автоцистерн, скорректированное по времени, выделяемому для обезвреживания
                int cisternQuantity = (int) Math.Ceiling((double) cisternRoutQuantity / numRounds);

                // Output rate of one tanker as its volume spread over its work time; example 4 /
                // 15 = 0.2667, stored rounded to 0.267 t/min.
                double cisternProductivity = cisternCharacteristics.Volume / cisternCharacteristics.WorkTime;

                // The tanker type describes the vehicle for the plan; its loading time is the
                // filling time rounded up to whole minutes.
                var cisternType = new TransportType
                {
                    Name = "Автоцистерна",
                    Description = cisternCharacteristics.ToString(),
                    Category = "Автоцисцерны",
                    Productivity = Math.Round(cisternProductivity, 3),
                    ProductivityUnits = TonsUnit + "/мин",
                    Capacity = cisternCharacteristics.Volume,
                    CapacityUnits = cisternCharacteristics.Unit,
                    BoardingTime = (int) Math.Ceiling(cisternCharacteristics.FillingTime)
                };

                // Names include both substance and neutralizer so parallel suboperations stay
                // distinguishable once listed together.
                string operationName = "Обезвреживание разлива АХОВ (" + inputData.Storage.ChemicalAgentName +
                                       "), нейтрализатор: " + neutralizer.Name;

                // Amount is the full stored mass, while the neutralizer resource below is sized
                // from the evaporation-reduced mass; the cycle count and cycle length match the
                // tanker figures used for the quantity.
                var neutralizationOperation = new CyclicOperation
                {
                    Name = operationName,
                    Description = operationName,
                    Amount = inputData.Storage.Mass,
                    Units = AhovAmountUnits,
                    Duration = TimeSpan.FromMinutes(timeToNeutralize.Value),
                    Status = OperationStatus.Parallel,
                    CycleDuration = TimeSpan.FromMinutes(timeOfCistenrWorkCycle),
                    NumCycles = numRounds,
                    ForcesAndEquipment = new ResourceAmount[]
                    {
                        new ResourceAmount
                        {
                            // The tanker count already spreads the trips over the available
                            // rounds, so it is the number of vehicles needed at once, not the
                            // number of trips.
                            Type = cisternType,
                            Amount = cisternQuantity
                        }
                    },
                    Resources = new List<ResourceAmount>
                    {
                        new ResourceAmount
                        {
                            // The neutralizer appears as a consumable resource, in tons, with the
                            // amount computed for this neutralizer.
                            Type = new ResourceType
                            {
                                Name = neutralizer.Name,
                                Description = "Для обезвреживания разлива используется " + neutralizer.Name,
                                Category = "Химическое вещество",
                                Units = NeutralizerAmountUnits
                            },
                            Amount = neutralizerVolume
                        }
                    }
                };

                operations.Add(neutralizationOperation);
            }

            // The parent groups all neutralizer variants under one substance-level title and
            // shares the possibly raised time limit as its duration.
            string resultName = "Обезвреживание разлива АХОВ (" + inputData.Storage.ChemicalAgentName + ")";
            var result = new Operation
            {
                Name = resultName,
                Description = resultName,
                Amount = inputData.Storage.Mass,
                Units = TonsUnit,
                Duration = TimeSpan.FromMinutes(timeToNeutralize.Value),
                Suboperations = operations
            };

            System.Diagnostics.Trace.TraceInformation("Расчет сил и средств для обезвреживания разлива АХОВ завершен");
            return result;
        }

        /// <summary>
        /// Создает список операций расчета задачи СиС для модуля "Оценка обстановки на аварийных ХОО (АХОВ)"
        /// </summary>
        /// <param name="task">Задача "Оценка обстановки на аварийных ХОО (АХОВ)"</param>
        /// <param name="chemicalAgentProvider">Провайдер химических веществ</param>
        /// <param name="timeSinceAccident">Время, прошедшее с момента аварии</param>
        /// <param name="timeToEliminate">Время, отведенное на обезвреживание</param>
        /// <param name="populationProvider">Провайдер данных о тербазах перечневых НП</param>
        /// <param name="geoProvider">Провайдер цифровых данных местности</param>
        /// <param name="vehicleCharacteristics">Характеристики транспортного средства. Если null, будут взяты из настроек</param>
        /// <returns>Список операций</returns>
        public Operation[] PrepareOperationList(AhovRd90Task task,
            IObjectProvider<ChemicalAgent> chemicalAgentProvider,
            TimeSpan timeSinceAccident, TimeSpan? timeToEliminate,
            IPopulationProvider populationProvider, IGeoService geoProvider,
            VehicleCharacteristics vehicleCharacteristics = null)
        {
            // Collects results in order: neutralization, then curtains, then gas masks.
            var operations = new List<Operation>();

            // The same input object is handed to every builder; GetDurationExposureSource may ask
            // its bund to recalculate height.
            AhovRd90InputData inputData = task.InputData;

            double? durationExposureSource = null;
            // When a stored result exists, its source duration is scaled by 60 into minutes, the
            // unit all builders here expect; otherwise each builder derives it from the input.
            if (task.IsResult)
            {
                // расчет в минутах, так как экранные формы используют расчет в параметрах
                durationExposureSource = task.Result.DurationExposureSource * 60;
            }

            // The default limit is read from settings in minutes and wrapped as a TimeSpan so both
            // routes reach the builder in the same form.
            if (!timeToEliminate.HasValue)
            {
                timeToEliminate =
                    TimeSpan.FromMinutes(CommonSettings.Instance.TaskSettings.AhovRd90Task.TimeToEliminate);
            }

            // Only neutralization is guarded; a failure there is logged and the curtain and
            // gas-mask steps still run.
            try
            {
                // Passed by ref so the builder can fill or raise the limit; the adjusted value
                // stays in this local.
                double? timeToEliminateInMinutes = timeToEliminate.Value.TotalMinutes;
                // расчет операций "Обезвреживание паров вещества"
                Operation operation =
                    _CalculateNeutralizationOperation(inputData, durationExposureSource,
                        chemicalAgentProvider, timeSinceAccident.TotalMinutes, ref timeToEliminateInMinutes,
                        vehicleCharacteristics);

                // A null result, from a missing substance or no neutralizers, adds nothing.
                if (operation != null)
                {
                    // A single neutralizer is lifted out of its wrapper and marked
                    // subOperationsSerial, so the list holds the operation itself rather than a
                    // one-child group.
                    if (operation.Suboperations.Count == 1)
                    {
                        Operation singleOperation = operation.Suboperations.Single();
                        singleOperation.Status = OperationStatus.subOperationsSerial;
                        operations.Add(singleOperation);
                    }
                    else if (operation.Suboperations.Any())
                    {
                        // Two or more neutralizers keep the wrapper; a wrapper whose neutralizers
                        // were all skipped is dropped.
                        operations.Add(operation);
                    }
                }
            }
            catch (Exception exc)
            {
                // Only the message is logged; the stack trace and exception type are not kept.
                System.Diagnostics.Trace.TraceError(exc.Message);
            }

            // Curtains are planned only when the stored result has a positive Quantity2.
            if (task.Result.Quantity2 > 0)
            {
                System.Diagnostics.Trace.TraceInformation("Расчет сил и средств, необходимых для постановки жидкостных завес");
                // Both curtain kinds are computed independently, with the same duration, and may
                // each be null.
                Operation waterCurtainOperation = _CalculateWaterCurtainOperation(inputData, durationExposureSource,
                    chemicalAgentProvider);
                Operation liquidCurtainOperation = _CalculateLiquidCurtainOperation(inputData, durationExposureSource,
                    chemicalAgentProvider);

                // A parent with at least one liquid neutralizer becomes the container for the
                // water curtain too.
                if (liquidCurtainOperation != null && liquidCurtainOperation.Suboperations.Any())
                {
                    if (waterCurtainOperation != null)
                    {
                        // Water joins as a parallel sibling of the liquid neutralizers, so all
                        // curtain options sit under one parent.
                        waterCurtainOperation.Status = OperationStatus.Parallel;
                        liquidCurtainOperation.Suboperations.Add(waterCurtainOperation);
                    }

                    // Even after adding water, a single child is unwrapped the same way as
                    // neutralization, so the list never gets a one-child curtain group.
                    if (liquidCurtainOperation.Suboperations.Count == 1)
                    {
                        Operation singleOperation = liquidCurtainOperation.Suboperations.Single();
                        singleOperation.Status = OperationStatus.subOperationsSerial;
                        operations.Add(singleOperation);
                    }
                    else
                    {
                        // Several curtain options stay grouped under the parent.
                        operations.Add(liquidCurtainOperation);
                    }
                }
                else if (waterCurtainOperation != null)
                {
                    // Reached when no liquid neutralizer applies; water is then added directly
                    // with its own curtain title.
                    operations.Add(waterCurtainOperation);
                }
                System.Diagnostics.Trace.TraceInformation("Расчет сил и средств, необходимых для постановки жидкостных завес завершен");
            }

            System.Diagnostics.Trace.TraceInformation("Расчет потребного количества средств индивидуальной защиты");
            // Gas-mask supply is built outside the try block and appended unconditionally, so
            // every returned array ends with it.
            Operation personalProtectiveEqupmentOperation =
                _CalculatePersonalProtectiveEquipmentSupplyOperation(task, chemicalAgentProvider,
                    inputData);
            operations.Add(personalProtectiveEqupmentOperation);
            System.Diagnostics.Trace.TraceInformation("Расчет потребного количества средств индивидуальной защиты завершен");

            // The array order follows the order of the steps above.
            return operations.ToArray();
        }

        /// <summary>
        /// Средства защиты органов дыхания и кожи населения
        /// </summary>
        /// <param name="inputData">Входные данные задачи</param>
        private Operation _CalculatePersonalProtectiveEquipmentSupplyOperation(AhovRd90Task task,
            IObjectProvider<ChemicalAgent> chemicalAgentProvider, AhovRd90InputData inputData)
        {
            // слои
            string settlementLayer = CommonSettings.Instance.TaskSettings.AhovRd90Task.SettelmentLayer;
            // Layer names come from settings; the settlement and town layers each pair with the
            // same buildings layer.
            string buildingsLayerName = CommonSettings.Instance.TaskSettings.AhovRd90Task.BuildingsLayerName;
            string townLayer = CommonSettings.Instance.TaskSettings.AhovRd90Task.TownLayer;

            // населения
            var populationCount = 0;
            // Created even when there is no zone, in which case it is never used and the
            // population stays 0.
            var calculator = new AffectedObjectCalculator();

            // Without a zone geometry in the stored result, no population is counted and the
            // operation asks for zero gas masks.
            if (!string.IsNullOrEmpty(task.Result.ZoneAllWkt))
            {
                System.Diagnostics.Trace.WriteLine("Определяем численность населения");

                // объекты экономики нас пока не интересуют
                calculator.AffectedObjectCalculatorProperties =
                    new List<AffectedObjectCalculatorProperties>
                    {
                        new AffectedObjectCalculatorProperties
                        {
                            // Three passes are configured: town layer, settlement layer, and
                            // buildings alone without a settlement layer.
                            SettlementLayerName = townLayer, BuildingsLayerName = buildingsLayerName
                        },
                        new AffectedObjectCalculatorProperties
                        {
                            SettlementLayerName = settlementLayer, BuildingsLayerName = buildingsLayerName
                        },
                        new AffectedObjectCalculatorProperties {BuildingsLayerName = buildingsLayerName}
                    };

                // The zone is parsed from WKT in the result's own coordinate system, and the same
                // code is passed to the calculator.
                var primitive =
                    Primitive.FromWkt(task.Result.ZoneAllWkt, task.Result.CoordSystemCode);
                // Keeps address objects that report a population in the accident zone and sums
                // them; objects without a value are ignored rather than counted as zero.
                populationCount =
                    calculator.Calculate(
                            task.InputData.AccidentDateTime,
                            primitive,
                            task.Result.CoordSystemCode)
                        .Cast<AffectedAddressObject>()
                        .Where(affectedAddressObject =>
                            affectedAddressObject.PopulationInAccidentZone.HasValue)
                        .Sum(affectedAddressObject =>
                            affectedAddressObject.PopulationInAccidentZone).Value;
                System.Diagnostics.Trace.WriteLine(
                    $"Необходимое количество средств индивидуальной защиты для населения: {populationCount}");
            }

            // Null means the substance is unknown; a known substance without a mask mark yields a
            // text saying protection is absent.
            string gasmask = GetGasMask(chemicalAgentProvider, inputData.Storage.ChemicalAgentName);
            // One gas mask per counted person, so Amount and the resource amount below are the
            // same number.
            var operation = new Operation
            {
                Name = "Обеспечение населения противогазами",
                Amount = populationCount,
                Units = "чел"
            };

            // For an unknown substance the operation keeps its person count but gets no equipment,
            // only an explanatory description.
            if (string.IsNullOrEmpty(gasmask))
            {
                operation.Description = $"Вещество {inputData.Storage.ChemicalAgentName} отсутствует в списке веществ, поддерживаемых методикой";
            }
            else
            {
                // The equipment type is named by the mask mark or by the no-protection text.
                operation.Resources.Add(new ResourceAmount
                {
                    Type = new EquipmentType
                    {
                        Name = gasmask
                    },
                    Amount = populationCount
                });
            }

            return operation;
        }

        /// <summary>
        /// Коэффициент влияния условий хранения, Kусл
        /// </summary>
        /// <param name="latitude">Широта</param>
        /// <param name="longitude">Долгота</param>
        /// <param name="accidentDateTime">Дата и время аварии</param>
        /// <returns>Коэффициент влияния условий хранения</returns>
        private double Kusl(double latitude, double longitude, DateTime accidentDateTime)
        {
            // The part of day is taken at the accident's time of day, for that date and position.
            var daylight = new Daylight(accidentDateTime, latitude, longitude);
            var partOfDay = daylight.GetDayPart(accidentDateTime.TimeOfDay);
            const double open = 2.0;
            const double dark = 1.0;
            // Dawn (morning) and day give 2, evening and night give 1; this factor only scales the
            // machine count for curtains.
            return (partOfDay == DayPart.Dawn || partOfDay == DayPart.Day) ? open : dark;
        }

        /// <summary>
        /// Определение площади разлива и испарения АХОВ
        /// </summary>
        /// <param name="massInTons">Помещенное количество АХОВ в тоннах</param>
        /// <param name="floodHeight">Высота обвалования</param>
        /// <param name="chemicalCharacteristics">Данные об АХОВ</param>
        /// <returns>Площадь разлива</returns>
        private double GetFloodArea(double massInTons, double floodHeight,
            ChemicalAgent chemicalCharacteristics)
        {
            // Spill volume is mass over liquid density rounded to 0.01, then divided by the bund
            // height and rounded again. Example: 20 / 1.25 = 16, and 16 / 0.05 = 320.
            return Math.Round(Math.Round(massInTons / chemicalCharacteristics.DensityFluid, 2) / floodHeight, 2);
        }

        /// <summary>
        /// Evaporation rate grows with spill area, with wind through 5.38 + 2.7 × windSpeed, with
        /// vapour pressure K1, and with the square root of molecular mass; the product is scaled by
        /// 1e-6 and rounded to 5 decimals.
        /// </summary>
        private double CalculateEvaporationRate(double floodArea, double storageTemperature, double windSpeed,
            ChemicalAgent chemicalCharacteristics)
        {
            double K1;
            // The substance record chooses the Antoine form: base-10 with a conversion factor, or
            // natural-log with the temperature shifted to kelvin.
            if (!chemicalCharacteristics.IsLnAntoineFormula)
            {
                // Vapour pressure is 10 raised to KA − KB / (T + KCa), with T as given in degrees.
                K1 = Math.Pow(10,
                    chemicalCharacteristics.KA - (chemicalCharacteristics.KB / (storageTemperature + chemicalCharacteristics.KCa)));
                K1 *= 7.5; // перерасчет из кПа в мм рт.ст.
            }
            else
            {
                storageTemperature += 274.15; // перевод из C в К
                K1 = Math.Exp(chemicalCharacteristics.KA -
                              (chemicalCharacteristics.KB / (storageTemperature + chemicalCharacteristics.KCa)));
            }

            // With area 100, wind 2, K1 = 50 and molecular mass 36: 1e-6 × 100 × 10.78 × 50 × 6 =
            // 0.3234.
            double result = Math.Round(
                (1 / 1000000.0) * floodArea * (5.38 + 2.7 * windSpeed) * K1 *
                Math.Pow(chemicalCharacteristics.MolecularMass, 0.5),
                5);
            return result;
        }

        /// <summary>
        /// Угадывает тип противогаза из таблицы веществ
        /// </summary>
        /// <param name="chemicalAgentProvider">Провайдер химических веществ</param>
        /// <param name="chemicalAgentName">название АХОВ</param>
        private string GetGasMask(IObjectProvider<ChemicalAgent> chemicalAgentProvider,
            string chemicalAgentName)
        {
            // Looks the substance up once more; only the mask mark is read.
            var chemicalAgent = chemicalAgentProvider.GetObject(chemicalAgentName);
            if (chemicalAgent == null)
                return null;

            // An empty mark is turned into readable text so callers can tell "known without mask"
            // from "unknown" (null).
            if (string.IsNullOrEmpty(chemicalAgent.MarkGasMask))
                return "Защита отсутствует";

            return chemicalAgent.MarkGasMask;
        }

        /// <summary>
        /// Returns the source duration in minutes, or 0 when the storage holds gas or the mass is
        /// not positive.
        /// </summary>
        private double GetDurationExposureSource(AhovRd90InputData inputData,
            ChemicalAgent chemicalCharacteristics)
        {
            // Gas storage counts as an instant release; the curtain builders then return null and
            // neutralization uses the full mass.
            if (inputData.StorageFormGas)
                return 0;

            // The bund computes its height from mass and liquid density first; the height read
            // next is the spill depth passed to the time formula.
            inputData.Storage.Bund.CalcHeight(inputData.Storage.Mass, chemicalCharacteristics.DensityFluid);
            double depthOfSpread = inputData.Storage.Bund.H;
            // The time from AhovRd90Calculator.T is multiplied by 60, the same scaling
            // PrepareOperationList applies to a stored result, giving minutes.
            return (inputData.Storage.Mass > 0
                       ? AhovRd90Calculator.T(depthOfSpread,
                           chemicalCharacteristics.DensityFluid, chemicalCharacteristics.K2,
                           WindSpeedCalculator.K4(inputData.WindSpeed),
                           CoefK7Calculator.CalculateK7(inputData.Temperature,
                               chemicalCharacteristics.K7SecondaryCloud))
                       : 0) *
                   60;
        }

        #region Построение новых операций

        /// <summary>
        /// Создает операцию "Постановка жидкостных завес"
        /// </summary>
        /// <param name="neutralizer">Нейтрализатор</param>
        /// <param name="durationExposureSource">Длительность источника поражения, мин</param>
        /// <param name="ahovAmount">Количество АХОВ, т/ч</param>
        /// <param name="kusl">Коэфициент, зависящий от условий Храниения АХОВ
        ///             (1 - Хранение в закрытом помещении (вечернее и ночное время суток);
        ///             2 - Хранение в открытом помещении (утренние и дневные часы суток))
        /// </param>
        /// <returns>Операция "Постановка жидкостных завес"</returns>
        private Operation _ConstructLiquidCurtainOperation(Neutralizer neutralizer, double durationExposureSource,
            double ahovAmount, double kusl = 1)
        {
            // Shared by the water and liquid curtain paths; durationExposureSource must be
            // non-zero, which both callers check before calling.
            System.Diagnostics.Trace.TraceInformation("Расчет сил и средств для постановки жидкостных завес, нейтрализатор " + neutralizer.Name);

            // Часовой расход нейтрализатора, ДНВ (ГДВ)
             double neutralizerFlowRate =
                 Math.Round(ahovAmount * neutralizer.AspectRatio / durationExposureSource, 3);

            // Количество нейтрализующего вещества необходимое, ГНВ (ДНВ)
            double neutralizerQuantityD = Math.Ceiling(durationExposureSource);
            // G is the total neutralizer for the whole curtain time. Example: 10 t with ratio 5
            // over 100 min gives a flow of 0.5 t/min, D = 100 and G = 50 t.
            double neutralizerQuantityG = Math.Round(neutralizerQuantityD * neutralizerFlowRate, 3);

            // Количество машин КМ (HM)
            int machinesQuantityInShift = (int) Math.Ceiling(neutralizerFlowRate * kusl / MachinePerformance);

            // Время срока доставки воды к месту производства аварийно-спасательных работ, TД (ТД)
            // Количество машин коммунального хозяйства за один рейс машин, N (N)
            int cycl = (int) Math.Ceiling(Math.Ceiling(durationExposureSource) / CurtainMachineDeliveryTime);

            // Machines per shift times the number of 12-minute delivery cycles. Example: flow 0.5
            // with factor 1 gives ceil(2.5) = 3 per shift; ceil(100 / 12) = 9 cycles; 27 machines.
            int machinesTotalQuantity = cycl * machinesQuantityInShift;

            /* Для постановки водяной завесы надо иметь не менее двух АЦ-40: одна из них - резервная */
            if (machinesTotalQuantity < 2) machinesTotalQuantity = 2;

            // Duration is the curtain time rounded up to whole minutes, and NumCycles is the count
            // of delivery cycles used for the machine total.
            var operation = new CyclicOperation
            {
                Name = "Постановка жидкостных завес, нейтрализатор " + neutralizer.Name,
                Description = "Постановка жидкостных завес, нейтрализатор " + neutralizer.Name,
                Amount = ahovAmount,

                // Ед.изм. в параметрах АХОВ и в результатах
                Units = AhovAmountUnits,
                Status = OperationStatus.Parallel,
                Duration = TimeSpan.FromMinutes(neutralizerQuantityD),
                NumCycles = cycl,
            };

            if (machinesTotalQuantity > 0)
            {
                // Each cycle lasts the fixed delivery time, and the flow is split evenly, so one
                // machine's productivity is flow / total, e.g. 0.5 / 27 t/min.
                operation.CycleDuration = TimeSpan.FromMinutes(CurtainMachineDeliveryTime);
                operation.ForcesAndEquipment.Add(new ResourceAmount
                {
                    Amount = machinesTotalQuantity,
                    Type = new VehicleType
                    {
                        Name = "Количество машин", Description = "",
                        Productivity = neutralizerFlowRate / machinesTotalQuantity,
                        ProductivityUnits = AhovRd90OperationsCalculator.TonsUnit + "/мин"
                    }
                });
            }

            // A zero flow, from zero mass or a zero ratio, leaves the operation without a
            // neutralizer resource.
            if (neutralizerQuantityG > 0)
                operation.Resources.Add(
                    new ResourceAmount
                    {
                        Amount = neutralizerQuantityG,
                        Type = new ResourceType {Name = neutralizer.Name, Units = NeutralizerAmountUnits}
                    });

            System.Diagnostics.Trace.TraceInformation("Расчет сил и средств для постановки жидкостных завес, нейтрализатор " + neutralizer.Name +
                                                      ", завершен");
            // Returned as a CyclicOperation typed as Operation; callers rename it or set its
            // status.
            return operation;
        }
        #endregion

        #endregion

        #region Устаревшие методы

        /// <summary>
        /// Создание операции "Постановка водяных завес"
        /// </summary>
        /// <param name="inputData">Входные данные</param>
        /// <param name="durationExposureSource">Значение длительности источника (мин)</param>
        /// <param name="chemicalAgentProvider">Поставщик данных по веществам</param>
        /// <returns>операцию "Постановка водяных завес", если данные доступны, null иначе</returns>
        [Obsolete("Перейти на использование модели операций")]
        public WaterCurtainOperation CalculateWaterCurtainOperation(AhovRd90InputData inputData,
            double? durationExposureSource, IObjectProvider<ChemicalAgent> chemicalAgentProvider)
        {
            // A blank result is returned when the substance is missing, while a missing ratio, a
            // non-positive ratio or a zero duration return null.
            var operation = new WaterCurtainOperation();

            ChemicalAgent chemicalCharacteristics = chemicalAgentProvider.GetObject(inputData.Storage.ChemicalAgentName);

            if (chemicalCharacteristics == null)
            {
                System.Diagnostics.Trace.TraceWarning("Не найдены характеристики вещества " +
                                                      inputData.Storage.ChemicalAgentName);
                return operation;
            }

            // Only a defined water-curtain ratio leads to a calculation; a NaN ratio falls through
            // to the null at the end.
            if (!double.IsNaN(chemicalCharacteristics.WaterCurtainAspectRatio))
            {
                if (chemicalCharacteristics.WaterCurtainAspectRatio <= 0)
                {
                    System.Diagnostics.Trace.TraceWarning(
                        "Коэффициент пропорциональности для водяных завес меньше или равен 0. Проверьте характеристики вещества " +
                        chemicalCharacteristics.Name);
                    return null;
                }

                // Same light factor and duration fallback as the operation-model builder.
                double kusl = Kusl(inputData.Latitude, inputData.Longitude, inputData.AccidentDateTime);
                if (!durationExposureSource.HasValue)
                {
                    durationExposureSource =
                        GetDurationExposureSource(inputData, chemicalCharacteristics);
                }

                // A zero duration, such as gas storage, would make the flow rate divide by zero.
                if (durationExposureSource.Value == 0)
                    return null;

                var neutralizer = new Neutralizer
                {
                    Name = WaterCurtainNeutralizer,
                    AspectRatio = chemicalCharacteristics.WaterCurtainAspectRatio
                };
                // The flat builder returns the neutralizer name as Name, so this result is named
                // after water.
                operation =
                    _CreateLiquidCurtainOperation(neutralizer, durationExposureSource.Value, inputData.Storage.Mass,
                        kusl);
                return operation;
            }

            return null;
        }

        /// <summary>
        /// Создает операции "Постановка жидкостных завес" по нейтрализаторам, кроме воды
        /// </summary>
        /// <param name="inputData">Данные для расчета задачи "Оценка обстановки на аварийных химически опасных объектах"</param>
        /// <param name="durationExposureSource">Длительность воздействия первичного облака в минутах</param>
        /// <param name="chemicalAgentProvider">Характеристики химических веществ</param>
        /// <returns>Список операций "Постановка жидкостных завес" по нейтрализаторам</returns>
        [Obsolete("Перейти на использование модели операций")]
        public List<WaterCurtainOperation> CalculateLiquidCurtainOperations(AhovRd90InputData inputData,
            double? durationExposureSource, IObjectProvider<ChemicalAgent> chemicalAgentProvider)
        {
            // An empty list, never null, stands for a missing substance, a zero duration or no
            // matching neutralizers.
            var operations = new List<WaterCurtainOperation>();

            ChemicalAgent chemicalCharacteristics = chemicalAgentProvider.GetObject(inputData.Storage.ChemicalAgentName);
            if (chemicalCharacteristics == null)
            {
                System.Diagnostics.Trace.TraceWarning("Не найдены характеристики вещества " +
                                                      inputData.Storage.ChemicalAgentName);
                return operations;
            }

            if (!durationExposureSource.HasValue)
            {
                durationExposureSource =
                    GetDurationExposureSource(inputData, chemicalCharacteristics);
            }

            // Minutes; a zero value ends the method before any neutralizer is sized.
            double timeOfCurtain = durationExposureSource.Value;

            if (timeOfCurtain == 0)
            {
                return operations;
            }

            double kusl = Kusl(inputData.Latitude, inputData.Longitude, inputData.AccidentDateTime);

            // Same filter as the operation model: matching storage form and no water; the sequence
            // is lazy and is read once by the loop.
            var suitableNeutralizers = chemicalCharacteristics.Neutralizers.Where(neutralizer =>
                neutralizer.IsStorageFormGas == inputData.StorageFormGas &&
                !string.Equals(neutralizer.Name, WaterCurtainNeutralizer));
            foreach (var neutralizer in suitableNeutralizers)
            {
                // Each neutralizer gets its own flat result with the same duration, mass and light
                // factor.
                var operation = _CreateLiquidCurtainOperation(neutralizer, timeOfCurtain, inputData.Storage.Mass, kusl);
                operations.Add(operation);
            }

            return operations;
        }

        [Obsolete("Перейти на использование модели операций")]
        public List<NeutralizationOperation> CalculateNeutralizationOperation(AhovRd90InputData inputData,
            double? durationExposureSource, IObjectProvider<ChemicalAgent> chemicalAgentProvider,
            double timeSinceAccident, ref double? timeToEliminate,
            VehicleCharacteristics vehicleCharacteristics = null)
        {
            // Same flow as _CalculateNeutralizationOperation, but each neutralizer becomes a flat
            // result and an empty list stands for "nothing to do".
            System.Diagnostics.Trace.TraceInformation("Расчет сил и средств для обезвреживания разлива АХОВ");

            if (!timeToEliminate.HasValue)
            {
                timeToEliminate =
                    CommonSettings.Instance.TaskSettings.AhovRd90Task.TimeToEliminate;
            }

            // Throws on a non-positive limit, as the operation-model builder does.
            if (timeToEliminate <= 0)
                throw new Exception("Время, отведенное на обезвреживание, задано неверно");

            var operations = new List<NeutralizationOperation>();

            ChemicalAgent chemicalCharacteristics = chemicalAgentProvider.GetObject(inputData.Storage.ChemicalAgentName);

            if (chemicalCharacteristics == null)
            {
                System.Diagnostics.Trace.TraceWarning("Не найдены характеристики вещества " +
                                                      inputData.Storage.ChemicalAgentName);
                System.Diagnostics.Trace.TraceInformation("Расчет сил и средств для обезвреживания разлива АХОВ завершен");
                return operations;
            }

            if (chemicalCharacteristics.Neutralizers.Count == 0)
                return operations;

            // The default tanker object built here is shared by reference across every result in
            // the list.
            if (vehicleCharacteristics == null)
            {
                vehicleCharacteristics = new VehicleCharacteristics
                {
                    FillingTime =
                        CommonSettings.Instance.TaskSettings.AhovRd90Task.TruckWithNeutralizerFillingTime,
                    TravelTime =
                        CommonSettings.Instance.TaskSettings.AhovRd90Task.TruckWithNeutralizerTravelTime,
                    Volume = CommonSettings.Instance.TaskSettings.AhovRd90Task.TruckWithNeutralizerVolume,
                    WorkTime =
                        CommonSettings.Instance.TaskSettings.AhovRd90Task.TruckWithNeutralizerWorkTime
                };
            }

            if (!durationExposureSource.HasValue)
                durationExposureSource = GetDurationExposureSource(inputData, chemicalCharacteristics);

            // продолжительность цикла  - всегда рассчитывается для нейтрализации одним автомобилем
            var timeOfCistenrWorkCycle = Math.Ceiling(vehicleCharacteristics.TravelTime +
                                                      vehicleCharacteristics.FillingTime + vehicleCharacteristics.WorkTime);

            // The same cycle-length floor as the operation-model path; the raised value flows back
            // to the caller through ref.
            if (timeToEliminate.Value < timeOfCistenrWorkCycle)
            {
                System.Diagnostics.Trace.TraceWarning($"Время, отведенное на нейтрализацию ({timeToEliminate.Value} мин), " +
                                                      $"не может быть меньше времени цикла работы машины для нейтрализации ({timeOfCistenrWorkCycle} мин) " +
                                                      $"За время, отведенное на нейтрализацию, будет взято время цикла работы машины для нейтрализации");
                timeToEliminate = timeOfCistenrWorkCycle;
            }

            foreach (Neutralizer neutralizer in chemicalCharacteristics.Neutralizers.Where(neutralizer =>
                neutralizer.IsStorageFormGas == inputData.StorageFormGas))
            {
                // Neutralizers without a ratio are skipped.
                if (double.IsNaN(neutralizer.AspectRatio))
                    continue;

                var operation = new NeutralizationOperation();
                operation.NeutralizerName = neutralizer.Name;

                // Here the remaining mass is recomputed for each neutralizer; the figures match
                // the once-only calculation in _CalculateNeutralizationOperation.
                var massOfAHOVInTons = inputData.Storage.Mass;
                /* Если задана переменная расчета длительности воздействия источника характеристик АХОВ */
                if (durationExposureSource.Value != 0)
                {
                    double massRateOfAhov = inputData.Storage.Mass / durationExposureSource.Value;
                    massOfAHOVInTons = Math.Round(inputData.Storage.Mass - (timeSinceAccident * massRateOfAhov), 2);
                    if (massOfAHOVInTons < 0)
                        massOfAHOVInTons = 0;
                }

                // Remaining mass times ratio, in tons; example 7.5 × 2 = 15.
                var neutralizerVolume = massOfAHOVInTons * neutralizer.AspectRatio;

                operation.TimeOfCisternWorkCycle = timeOfCistenrWorkCycle;
                operation.NeutralizerVolume = neutralizerVolume;
                operation.NeutralizerUnit = NeutralizerAmountUnits;

                // получаем количество автоцистерн, посчитанное без учета времени, выделяемого для обезвреживания
                operation.CisternRoutQuantity = vehicleCharacteristics.Volume > 0
                    ? (int) Math.Ceiling(operation.NeutralizerVolume / vehicleCharacteristics.Volume)
                    : 0;

                // получаем количество автоцистерн, скорректированное по времени, выделяемому для обезвреживания
                var numRounds = (int) Math.Truncate(timeToEliminate.Value / timeOfCistenrWorkCycle);
                // Trips divided by whole rounds, rounded up: with 4 trips and 2 rounds, 2 tankers.
                operation.CisternQuantity =
                    (int) Math.Ceiling((double) operation.CisternRoutQuantity / numRounds);

                // All results point to one tanker object, so changing it through one result
                // affects the others.
                operation.VehicleCharacteristics = vehicleCharacteristics;

                operations.Add(operation);
            }

            System.Diagnostics.Trace.TraceInformation("Расчет сил и средств для обезвреживания разлива АХОВ завершен");
            return operations;
        }

        /// <summary>
        /// Создает операцию "Постановка водяных завес"
        /// </summary>
        /// <param name="neutralizer">Нейтрализатор</param>
        /// <param name="durationExposureSource">Длительность источника поражения, мин</param>
        /// <param name="ahovAmount">Количество АХОВ, т/ч</param>
        /// <param name="kusl">Коэфициент, зависящий от условий Храниения АХОВ
        ///             (1 - Хранение в закрытом помещении (вечернее и ночное время суток);
        ///             2 - Хранение в открытом помещении (утренние и дневные часы суток))
        /// </param>
        /// <returns>Операция "Постановка водяных завес"</returns>
        [Obsolete]
        private WaterCurtainOperation _CreateLiquidCurtainOperation(Neutralizer neutralizer, double durationExposureSource,
            double ahovAmount, double kusl = 1)
        {
            // Arithmetic matches _ConstructLiquidCurtainOperation, but the result is a flat record
            // with no cycle count or per-machine productivity.
            System.Diagnostics.Trace.TraceInformation("Расчет сил и средств для постановки жидкостных завес, нейтрализатор " + neutralizer.Name);

            // Часовой расход нейтрализатора, ДНВ (ГДВ)
            double neutralizerFlowRate =
                Math.Round(ahovAmount * neutralizer.AspectRatio/durationExposureSource, 3);
            // Total neutralizer is the flow times the duration rounded up to whole minutes, then
            // rounded to 0.001 t.
            double neutralizerQuantity = Math.Round(Math.Ceiling(durationExposureSource) * neutralizerFlowRate, 3);

            // Количество машин КМ (HM)
            int machinesQuantityInShift = (int) Math.Ceiling(neutralizerFlowRate * kusl / MachinePerformance);

            // Время срока доставки воды к месту производства аварийно-спасательных работ, TД (ТД)
            // Количество машин коммунального хозяйства за один рейс машин, N (N)
            int machinesTotalQuantity =
                (int) Math.Ceiling(Math.Ceiling(durationExposureSource) / CurtainMachineDeliveryTime) *
                machinesQuantityInShift;
            /* Для постановки водяной завесы надо иметь не менее двух АЦ-40: одна из них - резервная */
            if (machinesTotalQuantity < 2) machinesTotalQuantity = 2;

            // Name holds the neutralizer name, not an operation title.
            var operation = new WaterCurtainOperation();
            operation.Name = neutralizer.Name;
            // Curtain time is stored as whole minutes, rounded up.
            operation.TimeOfCurtain = (int)Math.Ceiling(durationExposureSource);
            operation.NeutralizerFlowRate = neutralizerFlowRate;
            operation.NeutralizerQuantity = neutralizerQuantity;
            operation.MachinesTotalQuantity = machinesTotalQuantity;
            operation.MachinesQuantityInShift = machinesQuantityInShift;
            System.Diagnostics.Trace.TraceInformation("Расчет сил и средств для постановки жидкостных завес, нейтрализатор " + neutralizer.Name + ", завершен");

            return operation;
        }

        #endregion
    }
}
