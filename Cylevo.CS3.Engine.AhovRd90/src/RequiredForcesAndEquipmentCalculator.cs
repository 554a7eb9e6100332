/*
 * Turns an accident scenario for a stored hazardous chemical into planned response operations:
 * neutralization by tanker trucks, water and liquid curtains, and gas masks for the affected
 * population. PrepareOperationList is the entry point. It takes the exposure duration from a
 * finished task result, or leaves it null so each calculator derives it through
 * GetDurationExposureSource. It then calls the neutralization and curtain calculators and wraps
 * their results in CyclicOperation trees, using FillOperation for curtains. Each calculator looks
 * the agent up by name in the supplied provider and returns an empty result if the agent is
 * missing. Defaults for time limits, vehicles and map layers come from CommonSettings.Instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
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
    /// Stateless: all inputs come through parameters or CommonSettings.Instance, and intermediate
    /// values live only in locals and the returned objects.
    /// </summary>
    public static class RequiredForcesAndEquipmentCalculator
    {
        /// <summary>
        /// Neutralizer ratio given to the built-in water neutralizer in
        /// CalculateWaterCurtainOperation, so the water quantity tracks the spilled mass one to
        /// one.
        /// </summary>
        private const int AspectRatio = 1;

        /// <summary>
        /// Divisor in CreateLiquidCurtainOperation that turns the neutralizer flow rate into a
        /// number of machines per shift.
        /// </summary>
        private const double MachinePerformance = 0.2;

        /// <summary>
        /// Minutes per machine shift; CreateLiquidCurtainOperation divides the curtain time by it
        /// to count shifts, and FillOperation uses it as the cycle duration.
        /// </summary>
        private const double TimeOfDeliveryCurtainMachine = 12;

        /// <summary>
        /// Computes the water curtain for the spill using the fixed water neutralizer, independent
        /// of the agent's own neutralizer list.
        /// </summary>
        public static WaterCurtainOperation CalculateWaterCurtainOperation(AhovRd90InputData inputData, double? durationExposureSource, IObjectProvider<ChemicalAgent> chemicalAgentProvider)
        {
            var result = new WaterCurtainOperation();
            var chemicalCharacteristics = chemicalAgentProvider.GetObject(inputData.Storage.ChemicalAgentName);
            if (chemicalCharacteristics == null)
            {
                // An unknown agent yields a default WaterCurtainOperation rather than null, so
                // callers must check its quantities.
                return result;
            }

            // The evening or night factor doubles the machines per shift; it is computed before
            // the duration check, so it is evaluated even when the method then returns early.
            int kusl = Kusl(inputData.Latitude, inputData.Longitude, inputData.AccidentDateTime);

            if (!durationExposureSource.HasValue)
            {
                durationExposureSource = GetDurationExposureSource(inputData, chemicalCharacteristics);
            }

            // A zero duration is what GetDurationExposureSource returns for gas storage or
            // non-positive mass; building a curtain would divide the mass by zero, so an empty
            // result is returned instead.
            if (durationExposureSource.Value == 0)
            {
                return result;
            }

            var neutralizer = new Neutralizer() { Name = "Вода", AspectRatio = AspectRatio };
            return CreateLiquidCurtainOperation(neutralizer, durationExposureSource.Value, inputData.Storage.Mass, kusl);

        }

        /// <summary>
        /// Produces one curtain per agent neutralizer whose IsStorageFormGas matches the input's
        /// storage form; the list is empty for an unknown agent or a zero duration.
        /// </summary>
        public static List<WaterCurtainOperation> CalculateLiquidCurtainOperations(AhovRd90InputData inputData, double? durationExposureSource, IObjectProvider<ChemicalAgent> chemicalAgentProvider)
        {
            var result = new List<WaterCurtainOperation>();
            var chemicalCharacteristics = chemicalAgentProvider.GetObject(inputData.Storage.ChemicalAgentName);
            if (chemicalCharacteristics == null)
            {
                return result;
            }

            if (!durationExposureSource.HasValue)
            {
                durationExposureSource = GetDurationExposureSource(inputData, chemicalCharacteristics);
            }

            // Both the flow rate and the curtain time in CreateLiquidCurtainOperation depend on
            // this duration in minutes.
            double tau = durationExposureSource.Value;
            if (tau == 0)
            {
                return result;
            }

            // Computed once outside the loop because every neutralizer shares the same location
            // and accident time.
            int kusl = Kusl(inputData.Latitude, inputData.Longitude, inputData.AccidentDateTime);
            foreach (var neutralizer in chemicalCharacteristics.Neutralizers.Where(v=>v.IsStorageFormGas==inputData.StorageFormGas))
            {
                WaterCurtainOperation curtainOperation = CreateLiquidCurtainOperation(neutralizer, tau, inputData.Storage.Mass, kusl);

                result.Add(curtainOperation);
            }

            return result;
        }

        /// <summary>
        /// Sizes the tanker fleet for each neutralizer able to treat the chemical still present
        /// after timeSinceAccident, within timeToEliminate minutes. Example: mass 10, duration 60,
        /// elapsed 15 leaves 7.5; ratio 2 needs 15 of neutralizer; tanker volume 4 makes 4 trips;
        /// with a 45-minute cycle and 120 minutes allowed, each tanker does 2 cycles, so 2 tankers
        /// are needed.
        /// </summary>
        public static List<NeutralizationOperation> CalculateNeutralizationOperation(AhovRd90InputData inputData, double? durationExposureSource, IObjectProvider<ChemicalAgent> chemicalAgentProvider, double timeSinceAccident, double? timeToEliminate, VehicleCharacteristics vehicleCharacteristics = null)
        {
            if (!timeToEliminate.HasValue)
            {
                timeToEliminate = CommonSettings.Instance.TaskSettings.AhovRd90Task.TimeToEliminate;
            }

            // The time checks run before the agent lookup, so an invalid time throws even for an
            // unknown agent.
            if (timeToEliminate <= 0)
            {
                throw new Exception("Врамя, отведенное на обезвреживание, задано неверно. ");
            }

            var result = new List<NeutralizationOperation>();

            var chemicalCharacteristics = chemicalAgentProvider.GetObject(inputData.Storage.ChemicalAgentName);
            if (chemicalCharacteristics == null)
            {
                return result;
            }

            // Only an empty list is caught here; if no neutralizer matches the storage form, the
            // loop below simply adds nothing.
            if (chemicalCharacteristics.Neutralizers.Count == 0)
            {
                return result;
            }

            // Missing vehicle data is filled entirely from the task settings; a partly filled
            // object passed in is used as is.
            if (vehicleCharacteristics == null)
            {
                vehicleCharacteristics = new VehicleCharacteristics()
                                             {
                                                 FillingTime =
                                                     CommonSettings
                                                     .Instance.TaskSettings
                                                     .AhovRd90Task
                                                     .TruckWithNeutralizerFillingTime,
                                                 TravelTime =
                                                     CommonSettings
                                                     .Instance.TaskSettings
                                                     .AhovRd90Task
                                                     .TruckWithNeutralizerTravelTime,
                                                 Volume =
                                                     CommonSettings
                                                     .Instance.TaskSettings
                                                     .AhovRd90Task
                                                     .TruckWithNeutralizerVolume,
                                                 WorkTime =
                                                     CommonSettings
                                                     .Instance.TaskSettings
                                                     .AhovRd90Task
                                                     .TruckWithNeutralizerWorkTime
                                             };
            }

            if (!durationExposureSource.HasValue)
            {
                durationExposureSource = GetDurationExposureSource(inputData, chemicalCharacteristics);
            }

            // One tanker cycle is travel plus filling plus work, rounded up to whole minutes, e.g.
            // 20 + 10 + 14.5 gives 45.
            double timeOfCisternWorkCycle = Math.Ceiling(
                vehicleCharacteristics.TravelTime + vehicleCharacteristics.FillingTime + vehicleCharacteristics.WorkTime);

            // This guarantees that at least one full cycle fits in the allowed time, so the
            // per-tanker cycle count below is at least 1 and never zero as a divisor.
            if (timeToEliminate.Value < timeOfCisternWorkCycle)
            {
                throw new ArgumentException(
                    string.Format(
                        "Время, отведенное на нейтрализацию ({0} мин), ",
                        timeToEliminate.Value) + string.Format(
                            "не может быть меньше времени цикла работы машины для нейтрализации ({0} мин)",
                            timeOfCisternWorkCycle),
                    "timeToEliminate");
            }

            /*
             * Объем вещества, требующего обезвреживания в настоящий момент
             */
            foreach (var neutralizer in chemicalCharacteristics.Neutralizers.Where(v=>v.IsStorageFormGas==inputData.StorageFormGas))
            {
                // Neutralizers without a defined ratio (NaN) are skipped, so they produce no
                // operation.
                if (!double.IsNaN(neutralizer.AspectRatio))
                {
                    var p2 = new NeutralizationOperation();
                    p2.NeutralizerName = neutralizer.Name;

                    int kusl = Kusl(inputData.Latitude, inputData.Longitude, inputData.AccidentDateTime);

                    double temperature = !double.IsNaN(chemicalCharacteristics.StorageTemperature)
                                             ? chemicalCharacteristics.StorageTemperature
                                             : inputData.Temperature;

                    // Assumes the mass leaves the source at a constant rate over the exposure
                    // duration. With a positive mass and elapsed time, a zero duration makes this
                    // rate infinite, and the remainder is then clamped to zero.
                    double vaporKoef = inputData.Storage.Mass/durationExposureSource.Value;
                    double volumeOfChemicalAtMoment = Math.Round(
                        inputData.Storage.Mass - timeSinceAccident * vaporKoef,
                        2);

                    // Once the elapsed time exceeds the duration, nothing is left to treat. The
                    // operation is still added, with zero volume, zero trips and zero tankers.
                    if (volumeOfChemicalAtMoment < 0)
                    {
                        volumeOfChemicalAtMoment = 0;
                    }

                    p2.TimeOfCisternWorkCycle = timeOfCisternWorkCycle;
                    // The neutralizer amount is proportional to the remaining chemical, e.g. 7.5 t
                    // at ratio 2 gives 15 t.
                    p2.NeutralizerVolume = volumeOfChemicalAtMoment*neutralizer.AspectRatio;
                    p2.NeutralizerUnit = "т";

                    // Trips are rounded up so that a partial load still counts as a trip; a
                    // non-positive tanker volume yields zero trips instead of dividing by zero.
                    p2.CisternRoutQuantity = vehicleCharacteristics.Volume > 0
                                             ? (int)Math.Ceiling(p2.NeutralizerVolume / vehicleCharacteristics.Volume)
                                                 : 0;

                    // Whole cycles one tanker completes in the allowed time, e.g. 120 / 45
                    // truncates to 2; it is at least 1 thanks to the earlier check.
                    int number = (int)Math.Truncate(timeToEliminate.Value / timeOfCisternWorkCycle);

                    // Tankers are rounded up so that all trips fit, e.g. 5 trips over 2 cycles
                    // each need 3 tankers.
                    p2.CisternQuantity = (int)Math.Ceiling((double)p2.CisternRoutQuantity / number);

                    p2.VehicleCharacteristics = vehicleCharacteristics;

                    result.Add(p2);
                }
            }

            return result;
        }

        #region [Экспорт в Task]

        /// <summary>
        /// Builds the ordered operation list: neutralization first, then curtains when the result's
        /// Quantity2 is positive, and always a gas-mask operation last. Neutralization failures are
        /// traced and skipped, so the remaining operations are still produced.
        /// </summary>
        public static Operation[] PrepareOperationList(AhovRd90Task task, IObjectProvider<ChemicalAgent> chemicalAgentProvider, TimeSpan timeSinceAccident, TimeSpan? timeToEliminate, IPopulationProvider populationProvider, IGeoService geoProvider, VehicleCharacteristics vehicleCharacteristics = null)
        {
            var opsList = new List<Operation>();

            var inputData = task.InputData;

            double? durationExposureSource = null;

            if(task.IsResult)
            {
                // A finished result's duration is multiplied by 60, the same scaling
                // GetDurationExposureSource applies to its own value, so both sources reach the
                // calculators in the minutes the parameter docs name.
                durationExposureSource = task.Result.DurationExposureSource*60;
            }

            // Resolved here as well as inside CalculateNeutralizationOperation, because the
            // operation Duration needs the TimeSpan itself.
            if (!timeToEliminate.HasValue)
            {
                timeToEliminate = TimeSpan.FromMinutes(CommonSettings.Instance.TaskSettings.AhovRd90Task.TimeToEliminate);
            }

            // Any exception from the neutralization calculation, including the one for a cycle
            // longer than the allowed time, is caught and traced, and the neutralization operation
            // is then left out of the list.
            try
            {

                /*
                *  Обезвреживание АХОВ
                */
                var operation = new CyclicOperation()
                {
                    Name = string.Format("Операция обезвреживания разлива АХОВ ({0})", inputData.Storage.ChemicalAgentName),
                    Description = string.Format("Операция обезвреживания разлива АХОВ ({0}).", inputData.Storage.ChemicalAgentName),
                    Amount = inputData.Storage.Mass,
                    Units = "т",
                    Duration = timeToEliminate,
                    ForcesAndEquipment = new List<ResourceAmount>(),
                    Resources = new List<ResourceAmount>()
                };

                // Times are passed as total minutes, matching the minute-based cycle times the
                // calculator compares them with.
                var neutralizationOperationList = RequiredForcesAndEquipmentCalculator.CalculateNeutralizationOperation(inputData, durationExposureSource, chemicalAgentProvider, timeSinceAccident.TotalMinutes, timeToEliminate.Value.TotalMinutes, vehicleCharacteristics);
                foreach (var neutralizationOperation in neutralizationOperationList)
                {
                    var subop = new CyclicOperation()
                    {
                        Name = "Операция обезвреживания разлива АХОВ " + string.Format("({0}), нейтрализатор: {1}", inputData.Storage.ChemicalAgentName, neutralizationOperation.NeutralizerName),
                        Description = "Операция обезвреживания разлива АХОВ " + string.Format("({0}), нейтрализатор: {1}", inputData.Storage.ChemicalAgentName, neutralizationOperation.NeutralizerName),
                        Amount = inputData.Storage.Mass,
                        Units = "т",
                        Duration = timeToEliminate,
                        ForcesAndEquipment = new List<ResourceAmount>(),
                        Resources = new List<ResourceAmount>(),
                        Status = OperationStatus.UserDefined
                    };

                    // A cycle here is one tanker round trip, so NumCycles is the number of trips
                    // each tanker makes, e.g. 4 trips over 2 tankers gives 2.
                    subop.CycleDuration = TimeSpan.FromMinutes(neutralizationOperation.TimeOfCisternWorkCycle);
                    // Zero tankers (no volume left or no tanker capacity) leave NumCycles unset
                    // rather than dividing by zero.
                    if (neutralizationOperation.CisternQuantity > 0)
                    {
                        subop.NumCycles = (int)Math.Ceiling((double)neutralizationOperation.CisternRoutQuantity / neutralizationOperation.CisternQuantity);
                    }

                    // Productivity is the tanker volume spread over its work time, rounded to 3
                    // decimals, e.g. 4 / 15 gives 0.267.
                    subop.ForcesAndEquipment.Add(
                        new ResourceAmount()
                            {
                                Amount = neutralizationOperation.CisternQuantity,
                                Type = new VehicleType()
                                           {
                                               Productivity =
                                                   Math.Round(
                                                       neutralizationOperation.VehicleCharacteristics.Volume/
                                                       neutralizationOperation.VehicleCharacteristics
                                                           .WorkTime,
                                                       3),
                                               ProductivityUnits = "т/мин",

                                               Name = "Автоцистерны",
                                               Description = neutralizationOperation.VehicleCharacteristics.ToString()
                                           }
                            }
                        );

                    subop.Resources.Add(
                        new ResourceAmount()
                        {
                            Amount = neutralizationOperation.NeutralizerVolume,
                            Type = new ResourceType()
                            {
                                Name = neutralizationOperation.NeutralizerName,
                                Description = string.Format("Для  обезвреживания разлива используется {0}.", neutralizationOperation.NeutralizerName),
                                Units = neutralizationOperation.NeutralizerUnit,
                            }
                        });

                    // A single neutralizer replaces the generic parent operation, so the output
                    // has no one-child wrapper; with several, each becomes a suboperation, and
                    // with none the empty parent is still added.
                    if (neutralizationOperationList.Count == 1)
                    {
                        operation = subop;
                    }
                    else
                    {
                        operation.Suboperations.Add(subop);
                    }

                }

                opsList.Add(operation);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }

            // The curtain section runs only for a positive Quantity2; otherwise neither curtain
            // kind is planned.
            if (task.Result.Quantity2 != null && task.Result.Quantity2 > 0)
            {
                Operation complexOperation = null;

                /*
                 * Постановка водяных завес
                 */
                var waterCurtainOperation = RequiredForcesAndEquipmentCalculator.CalculateWaterCurtainOperation(inputData, durationExposureSource, chemicalAgentProvider);

                // A water curtain is kept only when it needs some water; it either joins the
                // liquid-curtain group as a child or stands alone when no liquid curtains exist.
                if (waterCurtainOperation != null && waterCurtainOperation.NeutralizerQuantity > 0)
                {
                    complexOperation = new CyclicOperation()
                         {
                             Name = "Постановка водяных завес",
                             Description = "Постановка водяных завес.",
                             Amount = inputData.Storage.Mass,
                             Units = inputData.Storage.StorageUnit,
                             ForcesAndEquipment = new List<ResourceAmount>(),
                             Resources = new List<ResourceAmount>()
                         };

                    // The cast is to the CyclicOperation type assigned just above, so
                    // FillOperation receives the same object.
                    FillOperation(complexOperation as CyclicOperation, waterCurtainOperation);
                }

                /*
                 * Постановка жидкостных завес
                 */
                var liquidCurtainOperations = CalculateLiquidCurtainOperations(inputData, durationExposureSource, chemicalAgentProvider);
                // Any computed liquid curtain, even one with zero quantity, makes the group path
                // run, so the standalone water-curtain branch below is used only when the list is
                // empty.
                if (liquidCurtainOperations.Any())
                {
                    var curtainOperation = new CyclicOperation()
                    {
                        Name = "Постановка жидкостных завес",
                        Description = "Постановка жидкостных завес.",
                        Amount = inputData.Storage.Mass,
                        Units = inputData.Storage.StorageUnit,
                        ForcesAndEquipment = new List<ResourceAmount>(),
                        Resources = new List<ResourceAmount>()
                    };

                    // The water curtain becomes the group's first child and is marked UserDefined
                    // like the other children.
                    if (complexOperation != null)
                    {
                        complexOperation.Status = OperationStatus.UserDefined;
                        curtainOperation.Suboperations.Add(complexOperation);
                    }

                    foreach (var waterCurtain in liquidCurtainOperations)
                    {
                        var op = new CyclicOperation()
                                     {
                                         Name = string.Format("Постановка жидкостных завес, нейтрализатор {0}", waterCurtain.Name),
                                         Description = string.Format("Постановка жидкостных завес, нейтрализатор {0}", waterCurtain.Name),
                                         Amount = inputData.Storage.Mass,
                                         Units = inputData.Storage.StorageUnit,
                                         ForcesAndEquipment = new List<ResourceAmount>(),
                                         Resources = new List<ResourceAmount>(),
                                         Status = OperationStatus.UserDefined
                                     };

                        // Neutralizers whose quantity is not positive are dropped from the group.
                        if (waterCurtain.NeutralizerQuantity > 0)
                        {
                            FillOperation(op, waterCurtain);

                            curtainOperation.Suboperations.Add(op);
                        }

                    }

                    if (curtainOperation.Suboperations.Any())
                    {
                        // As with neutralization, a lone child is added directly instead of inside
                        // the group; a group with no children adds nothing.
                        if (curtainOperation.Suboperations.Count == 1)
                        {
                            opsList.Add(curtainOperation.Suboperations[0]);
                        }
                        else
                        {
                            opsList.Add(curtainOperation);
                        }
                    }
                }
                else if (!liquidCurtainOperations.Any() && complexOperation != null)
                {
                    opsList.Add(complexOperation);
                }
            }

            #region [Обеспечение населения противогазами]

            // Слой НП
            string settlmentLayer = CommonSettings.Instance.TaskSettings.AhovRd90Task.SettelmentLayer;

            // Слой Здания
            string buildingsLayerName = CommonSettings.Instance.TaskSettings.AhovRd90Task.BuildingsLayerName;
            
            // Слой "Населенные пункты"
            string townsLayer = CommonSettings.Instance.TaskSettings.AhovRd90Task.TownLayer;
            
            // Stays zero when the result has no zone geometry, so the gas-mask operation then asks
            // for zero masks.
            int population = 0;

            // The zone population is the sum of two passes of the calculator: one over the towns
            // layer and one over the settlement layer, each combined with the buildings layer.
            // Entries without a population value are skipped, and an empty set sums to zero.
            if (!string.IsNullOrEmpty(task.Result.ZoneAllWkt))
            {
                // население в зоне ЧС в зданиях
                population = AccidentZonePopulationCalculator.Calculate(geoProvider,
                                                                          townsLayer, buildingsLayerName,
                                                                          task.Result.ZoneAllWkt,
                                                                          task.Result.CoordSystemCode,
                                                                          task.InputData.AccidentDateTime,
                                                                          null, null, true).Where(
                                                                              p => p.PopulationInAccidentZone.HasValue).Sum(p => p.PopulationInAccidentZone)
                                                                              .Value;

                // население в РП
                population += AccidentZonePopulationCalculator.Calculate(geoProvider,
                                                                         settlmentLayer, buildingsLayerName,
                                                                         task.Result.ZoneAllWkt,
                                                                         task.Result.CoordSystemCode,
                                                                         task.InputData.AccidentDateTime,
                                                                         null, null, true).Where(
                                                                             p => p.PopulationInAccidentZone.HasValue).Sum(p => p.PopulationInAccidentZone)
                                                                             .Value;
            }

            // Null here means the agent is unknown; a known agent without a mask mark yields a
            // fixed text instead, which is then used as the equipment name.
            string gasMask = GetGasMask(chemicalAgentProvider, inputData.Storage.ChemicalAgentName);

            var gasMaskOperation = new Operation()
                                 {
                                     Name = "Обеспечение населения противогазами",
                                     Amount = population,
                                     Units = "чел.",
                                     Resources = new List<ResourceAmount>()
                                 };

            // With an unknown agent, the operation carries an explanatory description and no
            // resources, but it is still added to the list.
            if (string.IsNullOrEmpty(gasMask))
            {
                gasMaskOperation.Description = string.Format("Вещество {0} отсутствует в списке веществ, поддерживаемых методикой.", task.InputData.Storage.ChemicalAgentName);
            }
            else
            {
                gasMaskOperation.Resources.Add(new ResourceAmount()
                {
                    Amount = population,
                    Type = new EquipmentType()
                               {
                                   Name = gasMask
                               }
                });
            }

            opsList.Add(gasMaskOperation);

            #endregion
            return opsList.ToArray();
        }

        /// <summary>
        /// Copies a computed curtain into a cyclic operation: the curtain time becomes the
        /// duration, machine shifts become cycles, and the machines and neutralizer become
        /// resources. Both callers pass freshly created operations with empty resource lists.
        /// </summary>
        private static void FillOperation(this CyclicOperation operation, WaterCurtainOperation curtainOperation)
        {
            operation.Duration = TimeSpan.FromMinutes(curtainOperation.TimeOfCurtain);

            if (curtainOperation.MachinesQuantityInShift > 0)
            {
                // Cycles are total machines over machines per shift, rounded up, e.g. 6 / 2 gives
                // 3 shifts.
                operation.NumCycles = (int)Math.Ceiling((double)curtainOperation.MachinesTotalQuantity / curtainOperation.MachinesQuantityInShift);
            }

            // CreateLiquidCurtainOperation sets at least 2 machines, so this branch runs for every
            // curtain it builds.
            if (curtainOperation.MachinesTotalQuantity > 0)
            {
                operation.CycleDuration =
                    TimeSpan.FromMinutes(TimeOfDeliveryCurtainMachine);

                operation.ForcesAndEquipment.Add(
                    new ResourceAmount()
                    {
                        Amount = curtainOperation.MachinesTotalQuantity,
                        Type = new VehicleType()
                        {
                            Name = "Количество машин",

                            Description = "",

                            Productivity = Math.Round(curtainOperation.NeutralizerFlowRate / curtainOperation.MachinesTotalQuantity, 3),
                            ProductivityUnits = "т/мин"
                        }
                    });
            }

            if (curtainOperation.NeutralizerQuantity > 0)
            {
                operation.Resources.Add(new ResourceAmount()
                                            {
                                                Amount = curtainOperation.NeutralizerQuantity,
                                                Type =
                                                    new ResourceType()
                                                    {
                                                        Name = curtainOperation.Name,

                                                        Units = "т",
                                                    }
                                            });
            }

        }

        #endregion

        #region [Расчеты]

        /// <summary>
        /// Формирует объект WaterCurtainOperation
        /// </summary>
        /// <param name="neutralizer">Нейтрализатор</param>
        /// <param name="durationExposureSource">Продолжительность проливов, мин</param>
        /// <param name="mass">Масса перышедшего в окружающее пространство вещества</param>
        /// <param name="kusl">Коэффициент</param>
        private static WaterCurtainOperation CreateLiquidCurtainOperation(Neutralizer neutralizer, double durationExposureSource, double mass, int kusl=1)
        {
            // Example with mass 10, ratio 1, duration 30 and kusl 1: the curtain time is 30, the
            // flow is 0.333, the quantity is 9.99, machines per shift are ceil(1.665) = 2, shifts
            // are ceil(30 / 12) = 3, and the total is 6 machines.
            var result = new WaterCurtainOperation();

            result.Name = neutralizer.Name;

            // The duration is rounded up to whole minutes, so the quantity is computed over a time
            // at least as long as the spill.
            result.TimeOfCurtain = (int)Math.Ceiling(durationExposureSource);

            // The flow is rounded to 3 decimals before it is used for the quantity and the machine
            // count, so the quantity can differ slightly from mass times ratio.
            result.NeutralizerFlowRate = Math.Round(mass * neutralizer.AspectRatio / durationExposureSource, 3);

            result.NeutralizerQuantity = Math.Round(result.TimeOfCurtain * result.NeutralizerFlowRate, 3);

            // Количество СФОМ|МПЛ (МХЗ)- машин в смене
            double machinesQuantityInShift = result.NeutralizerFlowRate * kusl / MachinePerformance;

            // Rounded up so that the shift's capacity covers the whole flow; doubling kusl doubles
            // the machines before rounding.
            result.MachinesQuantityInShift = (int)Math.Ceiling(machinesQuantityInShift);

            // Общее количество машин
            result.MachinesTotalQuantity = (int)Math.Ceiling(result.TimeOfCurtain / TimeOfDeliveryCurtainMachine) *
                                           result.MachinesQuantityInShift;

            // не менее 2
            if (result.MachinesTotalQuantity < 2)
            {
                // Even a tiny curtain is assigned at least 2 machines.
                result.MachinesTotalQuantity = 2;
            }

            return result;
        }

        /// <summary>
        /// Returns 2 when the day part that Daylight computes for the accident time and location is
        /// Evening or Night, and 1 otherwise; this factor multiplies the machines per shift.
        /// </summary>
        private static int Kusl(double latitude, double longitude, DateTime accidentDateTime)
        {
            int kusl = 1;
            var daylight = new Daylight(accidentDateTime, latitude, longitude);
            DayPart currentDayPart = daylight.GetDayPart(accidentDateTime.TimeOfDay);
            if (currentDayPart == DayPart.Evening || currentDayPart == DayPart.Night)
            {
                kusl = 2;
            }

            return kusl;
        }

        /// <summary>
        /// Area is the fluid volume (mass over density, rounded to 2 decimals) divided by the layer
        /// height, rounded again, e.g. 10 / 0.8 = 12.5, and 12.5 / 0.05 = 250.
        /// </summary>
        private static double GetFloodArea(double massInTonn, double floodHeight, ChemicalAgent chemicalCharacteristics)
        {
            return Math.Round(Math.Round(massInTonn / chemicalCharacteristics.DensityFluid, 2) / floodHeight, 2);
        }

        /// <summary>
        /// Computes an evaporation rate from the flood area, the temperature, the wind speed, the
        /// square root of the molar mass, and a vapour-pressure term from the agent's Antoine
        /// coefficients KA, KB and KCa.
        /// </summary>
        private static double CalculateEvaporationRate(double floodArea, double storageTemperature, double windSpeed, ChemicalAgent chemicalCharacteristics)
        {
            double m;
            double fTemperatureCoef = 0;

            // The base-10 form uses the temperature as given and scales the result by 7.5. The
            // natural-log form first adds 273.15 to the temperature; that change is local, because
            // the parameter is passed by value.
            if (!chemicalCharacteristics.IsLnAntoineFormula)
            {
            fTemperatureCoef = Math.Pow(10,
                                        (chemicalCharacteristics.KA -
                                         chemicalCharacteristics.KB /
                                         (storageTemperature + chemicalCharacteristics.KCa)));
                fTemperatureCoef = fTemperatureCoef*7.5;
            }
            else
            {
                storageTemperature += 273.15;
                fTemperatureCoef = Math.Pow(Math.E,
                                            (chemicalCharacteristics.KA -
                                             chemicalCharacteristics.KB /
                                             (storageTemperature + chemicalCharacteristics.KCa)));
            }
            // The rate grows linearly with wind speed through the 5.38 + 2.7 × wind factor, and
            // the result is rounded to 5 decimals.
            m = Math.Pow(10, -6) * floodArea * (5.38 + 2.7 * windSpeed) * fTemperatureCoef *Math.Pow(chemicalCharacteristics.MolecularMass, 0.5);

            return Math.Round(m, 5);
        }

        /// <summary>
        /// Separates an unknown agent (null) from a known agent without a mask mark (fixed text),
        /// which PrepareOperationList handles differently.
        /// </summary>
        private static string GetGasMask(IObjectProvider<ChemicalAgent> chemicalAgentProvider, string chemicalAgentName)
        {
            var chemicalCharacteristics = chemicalAgentProvider.GetObject(chemicalAgentName);
            if (chemicalCharacteristics == null)
            {
                return null;
            }

            if (string.IsNullOrEmpty(chemicalCharacteristics.MarkGasMask))
            {
                return "Защита отсутствует.";
            }

            return chemicalCharacteristics.MarkGasMask;
        }

        /// <summary>
        /// Only liquid storage gets a duration. Gas storage, or a non-positive mass, returns 0,
        /// which makes the curtain calculators return empty results.
        /// </summary>
        private static double GetDurationExposureSource(AhovRd90InputData inputData, ChemicalAgent chemicalCharacteristics)
        {
            double result = 0;

            if (!inputData.StorageFormGas)
            {
                // The bund height is calculated from the mass and the fluid density before Bund.H
                // is read below, so these calls must stay in this order.
                inputData.Storage.Bund.CalcHeight(inputData.Storage.Mass, chemicalCharacteristics.DensityFluid);
                double k4 = WindSpeedCalculator.K4(inputData.WindSpeed);
                // The value from AhovRd90Calculator.T is multiplied by 60, the same scaling
                // PrepareOperationList applies to a stored result, so callers receive minutes
                // either way.
                result = (inputData.Storage.Mass > 0 ?  AhovRd90Calculator.T(inputData.Storage.Bund.H, chemicalCharacteristics.DensityFluid,
                                                    chemicalCharacteristics.K2, k4, CoefK7Calculator.CalculateK7(inputData.Temperature, chemicalCharacteristics.K7SecondaryCloud)) : 0) * 60;
            }

            return result;
        }
        #endregion
    }
}
