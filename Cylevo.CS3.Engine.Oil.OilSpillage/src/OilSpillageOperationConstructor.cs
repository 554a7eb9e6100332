/*
 * Turns a spill calculation result and the computed crew and equipment figures into a tree of
 * Operation objects for cleanup planning. ConstructOperation decides which branches exist: a
 * ground branch when the spill zone WKT is not empty, and a water branch when there are oil-water
 * contact points. With one branch, that branch becomes the root. With both, they are wrapped in a
 * parent whose totals OperationHelper sums; with neither, the result is null. The static type
 * descriptors are shared by every operation built here, so amounts of the same kind carry the same
 * name and merge when summed by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cylevo.CS3.Engine.Common.Helpers;
using Cylevo.CS3.Model.Oil.OilSpillage;
using Cylevo.CS3.Model.Operations;

namespace Cylevo.CS3.Engine.Oil.OilSpillage
{
    /// <summary>
    /// Holds no instance state, so one instance can build any number of trees.
    /// </summary>
    public class OilSpillageOperationConstructor
    {
        /// <summary>
        /// Shared by the ground and water branches; because summing groups by type name, personnel
        /// from every branch add up into one entry.
        /// </summary>
        private static ForceType _PersonnelType = new ForceType()
        {
            Name = "Персонал",
        };

        /// <summary>
        /// Used both for the parent localization total and for each of its two boom suboperations.
        /// </summary>
        private static ResourceType _OilBoomType = new ResourceType()
        {
            Name = "Бонновые загрождения",
            Units = "м",
        };

        private static EquipmentType _OilSkimmerType = new EquipmentType()
        {
            Name = "Нефтесборное устройство",
        };

        private static VehicleType _BulldozerType = new VehicleType()
        {
            Name = "Бульдозер",
            ProductivityUnits = "м2/час",
        };

        private static VehicleType _ExcavatorType = new VehicleType()
        {
            Name = "Экскаватор",
            ProductivityUnits = "м3/час",
        };

        /// <summary>
        /// When both branches are built, the ground volume is the full volume minus the
        /// contact-point volumes and the water volume is those contact volumes, so together they
        /// equal oilSpillageResult.Volume.
        /// </summary>
        public Operation ConstructOperation(OilSpillageResult oilSpillageResult,
            RequiredForcesAndEquipment requiredForcesAndEquipment)
        {
            var childOperations = new List<Operation>();
            if (!WktHelper.IsEmpty(oilSpillageResult.SpillageZoneWkt))
            {
                childOperations.Add(ConstructGroundOperation(oilSpillageResult, requiredForcesAndEquipment));
            }

            if (oilSpillageResult.OilWaterContactPoints.Count > 0)
            {
                childOperations.Add(ConstructWaterOperation(oilSpillageResult, requiredForcesAndEquipment));
            }

            if (childOperations.Count == 0)
            {
                // Neither a land zone nor a water contact was found, so callers get null instead
                // of an empty operation and must handle it.
                return null;
            }

            if (childOperations.Count == 1)
            {
                // A single branch is returned as is, without a wrapping parent, so the root can be
                // either kind of operation.
                return childOperations.Single();
            }

            var operation = new Operation
            {
                Name = "Устранение последствий разлива нефти",
                Suboperations = childOperations.ToArray(),
            };
            // Only the direct children are summed. The ground branch has no Resources and is
            // skipped, so the parent's resources are the water branch's boom length. Forces merge
            // by name: ground personnel 5 plus water personnel 3 and 8 gives one personnel entry
            // of 16.
            operation.Resources = OperationHelper.SumResources(operation.Suboperations);
            operation.ForcesAndEquipment = OperationHelper.SumForcesAndEquipment(operation.Suboperations);

            return operation;
        }

        public Operation ConstructGroundOperation(OilSpillageResult oilSpillageResult,
            RequiredForcesAndEquipment requiredForcesAndEquipment)
        {
            // OperationTime is in hours; the same duration is assigned to the branch and to both
            // suboperations.
            var operationTimeSpan = TimeSpan.FromHours(requiredForcesAndEquipment.OperationTime);

            // рассчитываем объём нефти на земле без нефти, попавшей в воду
            var groundOilVolume = oilSpillageResult.Volume - oilSpillageResult.OilWaterContactPoints.Sum(contactPoint => contactPoint.Volume);

            // Counts come straight from the calculator, where a zero land area makes both vehicle
            // counts zero.
            var bulldozerResourceAmount = new ResourceAmount
            {
                Type = _BulldozerType,
                Amount = requiredForcesAndEquipment.BulldozerQuantity,
            };

            var excavatorResourceAmount = new ResourceAmount
            {
                Type = _ExcavatorType,
                Amount = requiredForcesAndEquipment.ExcavatorQuantity,
            };

            // Personnel appears only in the branch total, not in either suboperation.
            var personnelResourceAmount = new ResourceAmount
            {
                Type = _PersonnelType,
                Amount = requiredForcesAndEquipment.PersonellQuantityForLocalizationSpill,
            };

            var cleanGroundOperation = new Operation
            {
                Name = "Срезание зягрязнённого грунта",
                Description = "Срезать верхние слой грунта толщиной 20 см",
                Duration = operationTimeSpan,
                ForcesAndEquipment = new[] {bulldozerResourceAmount},
                Units = "м2",
            };

            var loadGroundOperation = new Operation
            {
                Name = "Погрузка зягрязнённого грунта на самосвалы",
                Description = "Погрузить загрязнённый грунт",
                Duration = operationTimeSpan,
                ForcesAndEquipment = new[] {excavatorResourceAmount},
                Units = "м3",
            };

            // Unlike the water branch, the totals here are listed directly instead of summed from
            // the suboperations. Resources stays unset, so the top-level resource sum skips this
            // branch.
            return new Operation
            {
                Name = "Удаление нефтепродуктов с поверхности грунта",
                Amount = groundOilVolume,
                ZoneWkt = oilSpillageResult.SpillageZoneWkt,
                Units = "м3",
                Duration = operationTimeSpan,
                Suboperations = new[] 
                { 
                    cleanGroundOperation,
                    loadGroundOperation,
                },
                ForcesAndEquipment = new[] { bulldozerResourceAmount, excavatorResourceAmount, personnelResourceAmount },
            };
        }

        public Operation ConstructWaterOperation(OilSpillageResult oilSpillageResult,
            RequiredForcesAndEquipment requiredForcesAndEquipment)
        {
            var operationTimeSpan = TimeSpan.FromHours(requiredForcesAndEquipment.OperationTime);
            // The same sum that the ground branch subtracts from the full volume.
            var waterOilVolume = oilSpillageResult.OilWaterContactPoints.Sum(contactPoint => contactPoint.Volume);

            // The boom total is the sum of the two lengths, and the two suboperations repeat that
            // split. Summing reads only direct children, so the boom counts once at the water
            // level: 200 m of boom plus 86.6 m of shore protection gives 286.6 m.
            var installOilBoomOperation = new Operation
            {
                Name = "Локализация нефтяного пятна на воде",
                Duration = operationTimeSpan,
                Resources = new[]
                {
                    new ResourceAmount
                    {
                        Type = _OilBoomType,
                        Amount = requiredForcesAndEquipment.OilBoomLength + requiredForcesAndEquipment.ShoreProtectionLength,
                    },
                },
                ForcesAndEquipment = new[]
                {
                    new ResourceAmount
                    {
                        // The delivery crew size comes from the calculator, which sets it to 3.
                        Type = _PersonnelType,
                        Amount = requiredForcesAndEquipment.PersonellQuantityForDeliveryEquipment,
                    },
                },
                Amount = requiredForcesAndEquipment.OilBoomLength + requiredForcesAndEquipment.ShoreProtectionLength,
                Units = "м",
                Suboperations = new[]
                {
                    new Operation
                    {
                        Name = "Установка бонновых заграждений",
                        Duration = operationTimeSpan,
                        Resources = new[]
                        {
                            new ResourceAmount
                            {
                                Type = _OilBoomType,
                                Amount = requiredForcesAndEquipment.OilBoomLength,
                            },
                        },
                        Amount = requiredForcesAndEquipment.OilBoomLength,
                        Units = "м",
                    },
                    new Operation
                    {
                        Name = "Установка берегозащитных боннов",
                        Duration = operationTimeSpan,
                        Resources = new[]
                        {
                            new ResourceAmount
                            {
                                Type = _OilBoomType,
                                Amount = requiredForcesAndEquipment.ShoreProtectionLength,
                            },
                        },
                        Amount = requiredForcesAndEquipment.ShoreProtectionLength,
                        Units = "м",
                    }, 
                }
            };

            // Has no Amount or Units, only the skimmer count and the collection crew.
            var collectOilOperation = new Operation
            {
                Name = "Сбор нефтепродуктов с поверхности воды",
                Duration = operationTimeSpan,
                ForcesAndEquipment = new[] 
                { 
                    new ResourceAmount
                    {
                        Type = _OilSkimmerType,
                        Amount = requiredForcesAndEquipment.TotalOilSkimmerQuantity,
                    },
                    new ResourceAmount
                    {
                        Type = _PersonnelType,
                        Amount = requiredForcesAndEquipment.PersonellQuantityForCollectSpilledOil,
                    },
                }
            };

            var operation = new Operation
            {
                Name = "Устранение последствий попадания нефтепродуктов в реку",
                Amount = waterOilVolume,
                Units = "м3",
                Duration = operationTimeSpan,
                Suboperations = new[] 
                {
                    installOilBoomOperation,
                    collectOilOperation,
                },
            };
            // Resources come only from the localization step, since collection lists none. Forces
            // merge the two personnel entries by name, so 3 for delivery plus 8 for collection
            // gives 11.
            operation.Resources = OperationHelper.SumResources(operation.Suboperations);
            operation.ForcesAndEquipment = OperationHelper.SumForcesAndEquipment(operation.Suboperations);
            return operation;
        }
    }
}
