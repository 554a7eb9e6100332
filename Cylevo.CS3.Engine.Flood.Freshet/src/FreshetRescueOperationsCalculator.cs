/*
 * Estimates the rescue squads and operations needed for a spring flood from a flood-zone polygon,
 * map layers, population data and optional manual overrides in the input. Calculate first derives
 * the zone metrics (zone area, flooded town area, town population, rural locality count, river
 * length) into instance fields and the result. It then runs the planning steps in a fixed order,
 * each appending Operation records to a shared list and filling counters on the shared result. The
 * evacuation step replaces the town population with the figure returned by the evacuation
 * calculator, and the first-aid and public-order steps that follow read that replaced value. The
 * list and result are reset after every call, whether it returns or throws.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Configurations.Tasks;
using Cylevo.CS3.Engine.Common.Helpers;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Engine.Evacuation;
using Cylevo.CS3.Engine.FloodZone;
using Cylevo.CS3.Model.Evacuation;
using Cylevo.CS3.Model.Flood.Freshet;
using Cylevo.CS3.Model.Operations;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;

namespace Cylevo.CS3.Engine.Flood.Freshet
{
    /// <summary>
    /// Keeps per-call state in instance fields, so concurrent Calculate calls on one instance would
    /// overwrite each other's zone metrics and operation list.
    /// </summary>
    public class FreshetRescueOperationsCalculator
    {
        #region Const
        /// <summary>
        /// Unit label for every rural operation, whose Amount is a count of localities rather than
        /// an area or a headcount.
        /// </summary>
        private const string POPULATED_LOCALITIES_UNITS = "нас. пункт";
        /// <summary>
        /// Converts the summed river length, which the river-length region of the zone calculation
        /// gives in meters, to kilometres for the river reconnaissance operation.
        /// </summary>
        private const double METERS_PER_KILOMETER = 1000; 
        /// <summary>
        /// Converts geometry areas to km², the unit used for every "км2" operation and for the
        /// search-area formulas.
        /// </summary>
        private const double SQUARE_METERS_PER_SQUARE_KILOMETER = 1000000;
        #endregion

        #region Static fields
        /// <summary>
        /// Resource types built once in the static constructor, so every squad and result of every
        /// instance points at the same three objects.
        /// </summary>
        private static ForceType _Personnel;
        private static VehicleType _Boat;
        private static VehicleType _Helicopter;
        #endregion

        #region Fields
        /// <summary>
        /// Result being filled by the current Calculate call; it is only non-null while Calculate
        /// runs.
        /// </summary>
        private FreshetRescueOperationsResult _Result;

        //информация по параметрам зоны паводкового затопления
        private double _FloodZoneLength;
        /// <summary>
        /// Flood zone area in km², taken from the input or computed from the polygon, and used by
        /// aerial reconnaissance.
        /// </summary>
        private double _FloodZoneArea;
        /// <summary>
        /// Flooded urban area in km², the base of the town water-reconnaissance formula.
        /// </summary>
        private double _FloodedTownArea;
        /// <summary>
        /// Town population in the zone; first set by the zone calculation, then replaced in
        /// _PlanPopulationEvacuation before first aid and public order read it.
        /// </summary>
        private int _FloodZoneTownPopulation;
        /// <summary>
        /// Count of flooded rural localities; every rural operation assigns exactly this many
        /// squads, one per locality.
        /// </summary>
        private int _RuralPopulatedLocalitiesNumber;

        /// <summary>
        /// Collects operations in the order the planning steps run; Calculate copies it into the
        /// result and then clears it.
        /// </summary>
        private List<Operation> _Operations = new List<Operation>();
        #endregion

        #region Static constructor
        /// <summary>
        /// Builds the shared personnel, boat and helicopter types that all squad definitions
        /// reference.
        /// </summary>
        static FreshetRescueOperationsCalculator()
        {
            _Personnel = new ForceType
            {
                Name = "Личный состав"
            };

            _Boat = new VehicleType
            {
                Name = "Плавсредство"
            };

            _Helicopter = new VehicleType
            {
                Name = "Вертолёт",
            };
        }
        #endregion

        #region Properties
        /// <summary>
        /// Multiplier applied to both the town and river water-reconnaissance workloads; 1.5 unless
        /// the caller sets another value.
        /// </summary>
        public double DayTimeFactor { get; set; } = 1.5;

        /// <summary>
        /// Multiplier applied to the town, river and aerial reconnaissance workloads; 1.25 unless
        /// the caller sets another value.
        /// </summary>
        public double UnderwaterFactor { get; set; } = 1.25;

        #endregion

        #region Public methods

        /// <summary>
        /// Выполняет расчет аварийно спасательных работ при паводке
        /// </summary>
        /// <returns>Результат выполнения расчета спасательных операций для паводка </returns>
        public FreshetRescueOperationsResult Calculate(FreshetRescueOperationsInputData inputData, IGeoService geoProvider, IPopulationProvider populationProvider)
        {
            // The order of steps matters: zone parameters must exist before any planning, and
            // evacuation must run before first aid and public order because it updates the town
            // population they use.
            try
            {
                // A fresh result per call, so the counters are not carried over from a previous
                // run.
                _Result = new FreshetRescueOperationsResult();
                // Расчет параметров зоны затопления
                _CalculateFloodZoneParameters(inputData, geoProvider, populationProvider);

                // Водная разведка
                _PlanWaterReconnaissance(inputData);

                // Авиационная разведка
                _PlanAerialReconnaissance(inputData);

                // Эвакуация населения
                _PlanPopulationEvacuation(inputData, geoProvider, populationProvider);

                //Оказание первой медицинской помощи
                _ProvideFirstAid(inputData);

                //Обеспечение общественного порядка
                _ProvidePublicOrder(inputData);

                // Эвакуация животных
                _PlanLivestockEvacuation(inputData);

                // ToArray copies the list, so the Clear in the finally block does not empty the
                // returned result's operations.
                _Result.Operations = _Operations.ToArray();

                // The finally block still runs after this return, but the caller already holds its
                // own reference to the result.
                return _Result;
            }
            finally
            {
                // Runs on success and on exceptions, so a failed call does not leave partial
                // operations for the next call.
                _Operations.Clear();
                _Result = null;
            }
        }

        #region Private methods

        /// <summary>
        /// Выполняет расчет разведывательных операций на воде
        /// </summary>
        private void _PlanWaterReconnaissance(FreshetRescueOperationsInputData inputData)
        {
            // The crew size sets both the squad composition and the divisor of the squad-count
            // formulas below.
            int crewStuffNumber = inputData.RiverReconnaissanceCrewStuffNumber;

            // One squad type is shared by the town, river and rural operations; each squad is this
            // crew plus one boat.
            SquadType reconSquadType = new SquadType
            {
                Name = "Звено речной разведки",
                Forces = new[] {
                    new ResourceAmount
                    {
                        // Экипаж
                        Type = _Personnel,
                        Amount = crewStuffNumber,
                    }
                },
                Equipment = new[] {
                    new ResourceAmount
                    {
                        // Маломерное судно
                        Type = _Boat,
                        Amount = 1,
                    }
                },
            };

            //План-задание на проведение разведки своими силами
            //Площадь затопленного общественного центра 
            if (inputData.ReconnaissanceDuration.TotalHours == 0)
            {
                // Writes the configured default back into the caller's input object, so a later
                // call with the same input no longer sees a zero duration.
                inputData.ReconnaissanceDuration = TimeSpan.FromHours(CommonSettings.Instance.TaskSettings.FreshetTask.ResearchOnWaterTime);
            }

            // Example: a flooded town area of 2 km² with the default factors and 2 interchanges
            // gives 8.4·2·1.25·1.5·2 = 63.
            var townTotalSearchArea = 8.4 * _FloodedTownArea * UnderwaterFactor * DayTimeFactor * inputData.ReconnaissanceInterchangesNumber;

            //Количество звеньев проведения разведки
            int townSquads =
                (int)Math.Ceiling(townTotalSearchArea / (inputData.ReconnaissanceDuration.TotalHours * crewStuffNumber));

            // A zero town area gives zero squads, so no town operation is added, although the
            // result counters below are still set to 0.
            if (townSquads > 0)
            {
                _Operations.Add(new Operation //Наименование работ
                {
                    Name = "Разведка затопленной городской жилой зоны",
                    Amount = _FloodedTownArea,
                    Units = "км2",
                    ForcesAndEquipment = new[]
                    {
                        new ResourceAmount
                        {
                            //Наименование ресурса
                            Type = reconSquadType,
                            //Количество
                            Amount = townSquads
                        }
                    }
                });
            }
            //Протяженность реки в зоне затопления
            var riverLength = _Result.LengthFlooding / METERS_PER_KILOMETER;

            // Uses its own duration and configuration key, separate from the town reconnaissance
            // duration, and also writes the default back into the input.
            if (inputData.ReconnaissanceForRiverDuration.TotalHours == 0)
            {
                inputData.ReconnaissanceForRiverDuration = TimeSpan.FromHours(CommonSettings.Instance.TaskSettings.FreshetTask.ResearchOnWaterForRiverTime);
            }


            // Example: 10 km of river with 2 interchanges gives 0.28·10·2 = 5.6.
            var riverTotalSearchArea = 0.28 * riverLength * inputData.ReconnaissanceInterchangesNumber;

            //Количество звеньев проведения разведки
            int riverSquads =
                (int)Math.Ceiling(riverTotalSearchArea / (inputData.ReconnaissanceForRiverDuration.TotalHours * crewStuffNumber) * DayTimeFactor * UnderwaterFactor);


            if (riverSquads > 0)
            {
                _Operations.Add(new Operation //Наименование работ
                {
                    Name = "Разведка речных направлений",
                    Amount = riverLength,
                    Units = "км",
                    ForcesAndEquipment = new[]
                    {
                        new ResourceAmount
                        {
                            //Наименование ресурса
                            Type = reconSquadType,
                            //Количество
                            Amount = riverSquads
                        }
                    }
                });
            }

            // Rural reconnaissance uses no workload formula: one squad for each flooded rural
            // locality.
            int ruralReconSquads = _RuralPopulatedLocalitiesNumber;

            if (ruralReconSquads > 0)
            {
                _Operations.Add(new Operation //Наименование работ
                {
                    Name = "Разведка затопленных населённых пунктов в сельской местности",
                    Amount = _RuralPopulatedLocalitiesNumber,
                    Units = POPULATED_LOCALITIES_UNITS,
                    ForcesAndEquipment = new[]
                    {
                        new ResourceAmount
                        {
                            //Наименование ресурса
                            Type = reconSquadType,
                            //Количество
                            Amount = _RuralPopulatedLocalitiesNumber
                        }
                    }
                });
            }

            // The total counts only town and river squads; the rural squads are reported
            // separately.
            _Result.TownWaterReconnaissanceSquadsNumber = townSquads;
            _Result.RiverReconnaissanceSquadsNumber = riverSquads;
            _Result.TotalWaterReconnaissanceSquadsNumber = townSquads + riverSquads;
            _Result.RuralRiverReconnaissanceSquadsNumber = ruralReconSquads;
        }

        /// <summary>
        /// Выполняет расчет разведывательных операций с воздуха
        /// </summary>
        private void _PlanAerialReconnaissance(FreshetRescueOperationsInputData inputData)
        {
            // Aerial crews use the same crew-size input as river reconnaissance.
            int crewStuffNumber = inputData.RiverReconnaissanceCrewStuffNumber;

            // Each aerial squad is this crew plus one helicopter.
            SquadType reconSquadType = new SquadType
            {
                Name = "Звено воздушной разведки",
                Forces = new[] {
                    new ResourceAmount
                    {
                        // Экипаж
                        Type = _Personnel,
                        Amount = crewStuffNumber,
                    }
                },
                Equipment = new[] {
                    new ResourceAmount
                    {
                        // Вертолет
                        Type = _Helicopter,
                        Amount = 1,
                    }
                },
            };

            // Depends only on the whole zone area, not on town area or river length. Example: 100
            // km² gives 0.013·100·1.25 = 1.625. DayTimeFactor is not applied here.
            var airTotalSearchArea = 0.013 * _FloodZoneArea * UnderwaterFactor;


            if (inputData.AerialReconnaissanceDuration.TotalHours == 0)
            {
                // Like the other durations, the default is stored back into the input.
                inputData.AerialReconnaissanceDuration = TimeSpan.FromHours(CommonSettings.Instance.TaskSettings.FreshetTask.AerialReconnaissanceTime);
            }

            //Количество звеньев проведения разведки
            int airSquads = (int)Math.Ceiling(airTotalSearchArea * inputData.ReconnaissanceInterchangesNumber /
                                              (inputData.AerialReconnaissanceDuration.TotalHours * crewStuffNumber));

            // The operation is gated on zone area rather than on the squad count, though a zero
            // area also yields zero squads.
            if (_FloodZoneArea > 0)
            {
                _Operations.Add(new Operation //Наименование работ
                {
                    Name = "Воздушная разведка затопленной территории",
                    Amount = _FloodZoneArea,
                    Units = "км2",
                    ForcesAndEquipment = new[]
                    {
                        new ResourceAmount
                        {
                            //Наименование ресурса
                            Type = reconSquadType,
                            //Количество
                            Amount = airSquads
                        }
                    }
                });
            }

            // Set even when no aerial operation was added, in which case it is 0.
            _Result.AirReconnaissanceSquadsNumber = airSquads;
        }

        /// <summary>
        /// Plans first aid from the town population replaced in the evacuation step, plus one squad
        /// per rural locality.
        /// </summary>
        private void _ProvideFirstAid(FreshetRescueOperationsInputData inputData)
        {
            // This squad type has personnel only and no equipment.
            SquadType firstAidSquadType = new SquadType()
            {
                Name = "Санитарная дружина",
                Forces = new[]
                {
                    new ResourceAmount
                    {
                        // Состав дружины
                        Type = _Personnel,
                        Amount = inputData.FirstAidSquadStuffNumber,
                    }
                }
            };
            
            // Example: 10 000 town residents give ceil(500) = 500 medical losses.
            var townMedicalLosses = (int) Math.Ceiling(0.05*_FloodZoneTownPopulation);
            // Squads scale with the losses, not the population: 0.0033·500 = 1.65, which rounds up
            // to 2 squads.
            var townFirstAid = (int)Math.Ceiling(0.0033 * townMedicalLosses);

            // With no town population both values are 0, and only the counters are written.
            if (townFirstAid > 0)
            {
                _Operations.Add(new Operation //Наименование работ
                {
                    Name = "Оказание первой медицинской помощи городскому населению",
                    Amount = _FloodZoneTownPopulation,
                    Units = "чел",
                    ForcesAndEquipment = new[]
                    {
                        new ResourceAmount
                        {
                            //Наименование ресурса
                            Type = firstAidSquadType,
                            //Количество
                            Amount = townFirstAid
                        }
                    }
                });
            }

            // Rural first aid follows the same one-squad-per-locality rule as reconnaissance.
            int ruralFirstAidSquads = _RuralPopulatedLocalitiesNumber;
            if (ruralFirstAidSquads > 0)
            {
                _Operations.Add(new Operation //Наименование работ
                {
                    Name = "Оказание первой медицинской помощи сельскому населению",
                    Amount = _RuralPopulatedLocalitiesNumber,
                    Units = POPULATED_LOCALITIES_UNITS,
                    ForcesAndEquipment = new[]
                    {
                        new ResourceAmount
                        {
                            //Наименование ресурса
                            Type = firstAidSquadType,
                            //Количество
                            Amount = ruralFirstAidSquads
                        }
                    }
                });
            }

            _Result.TownMedicalLosses = townMedicalLosses;
            _Result.FirstAidForce = townFirstAid;
            _Result.RuralFirstAidForce = ruralFirstAidSquads;
        }

        /// <summary>
        /// Plans public order for the town population and for each rural locality.
        /// </summary>
        private void _ProvidePublicOrder(FreshetRescueOperationsInputData inputData)
        {
            // Each public-order group is the configured headcount plus one boat.
            SquadType publicOrderSquadType = new SquadType()
            {
                Name = "Группа обеспечения общественного порядка (ГООП)",
                Forces = new[]
                {
                    new ResourceAmount
                    {
                        // Состав/группа
                        Type = _Personnel,
                        Amount = inputData.PublicOrderSquadStuffNumber,
                    }
                },
                Equipment = new[]
                {
                    new ResourceAmount
                    {
                        // Плавсредство
                        Type = _Boat,
                        Amount = 1,
                    }
                },
            };
            
            // Uses the same coefficient as the rescue squads in the evacuation step. Example: 10
            // 000 residents give 33 groups.
            var townPublicOrderSquads = (int)Math.Ceiling(0.0033 * _FloodZoneTownPopulation);
            if (townPublicOrderSquads > 0)
            {
                _Operations.Add(new Operation //Наименование работ
                {
                    Name = "Обеспечение общественного порядка в затопленной городской застройке",
                    Amount = _FloodZoneTownPopulation,
                    Units = "чел",
                    ForcesAndEquipment = new[]
                    {
                        new ResourceAmount
                        {
                            //Наименование ресурса
                            Type = publicOrderSquadType,
                            //Количество
                            Amount = townPublicOrderSquads
                        }
                    }
                });
            }

            // One group per flooded rural locality.
            int ruralPublicOrderSquads = _RuralPopulatedLocalitiesNumber;
            if (ruralPublicOrderSquads > 0)
            {
                _Operations.Add(new Operation //Наименование работ
                {
                    Name = "Обеспечение общественного порядка в затопленных населённых пунктах в сельской местности",
                    Amount = _RuralPopulatedLocalitiesNumber,
                    Units = POPULATED_LOCALITIES_UNITS,
                    ForcesAndEquipment = new[]
                    {
                        new ResourceAmount
                        {
                            //Наименование ресурса
                            Type = publicOrderSquadType,
                            //Количество
                            Amount = ruralPublicOrderSquads,
                        }
                    }
                });
            }

            _Result.PublicOrderForce = townPublicOrderSquads;
            _Result.RuralPublicOrderForce = ruralPublicOrderSquads;
        }

        /// <summary>
        /// Планирование мероприятий по эвакуации
        /// </summary>
        private void _PlanPopulationEvacuation(FreshetRescueOperationsInputData inputData, IGeoService geoProvider,
            IPopulationProvider populationProvider)
        {
            // A new evacuation calculator is created on each call and receives the same input and
            // providers, so it does its own population and geometry work.
            FreshetEvacuationOperationCalculator fcoCalculator = new FreshetEvacuationOperationCalculator();
            RequiredForce requiredForce = fcoCalculator.GetRequiredForces(inputData, geoProvider, populationProvider);

            // Replaces the town population derived in _CalculateFloodZoneParameters; every later
            // step and the squad count below use this value.
            _FloodZoneTownPopulation = requiredForce.TownPopulation;
            _Result.RuralPopulation = requiredForce.RuralPopulation;
            // Overwrites the town population already stored on the result by the zone calculation.
            _Result.FloodZoneTownPopulation = _FloodZoneTownPopulation;
            _Result.EvacuationOperation = requiredForce.EvacuationOperation;

            // The evacuation operation goes into the list only when the evacuation calculator
            // produced one, placing it after the reconnaissance operations.
            if (_Result.EvacuationOperation != null)
            {
                _Operations.Add(_Result.EvacuationOperation);
            }

            // Rescue squads are planned only when the evacuation calculator reports a positive
            // PowerOfSalvation; otherwise both rescue counters keep their default values.
            if (requiredForce.PowerOfSalvation > 0)
            {
                // The rescue group is the configured headcount plus one boat.
                SquadType reconSquadType = new SquadType
                {
                    Name = "Группа непосредственного спасения населения, попавшего в зону наводнения (на плавсредствах)",
                    Forces = new[] {
                        new ResourceAmount
                        {
                            // Экипаж
                            Type = _Personnel,
                            Amount = inputData.RescueForceStuffNumber,
                        }
                    },
                    Equipment = new[] {
                        new ResourceAmount
                        {
                            // Маломерное судно
                            Type = _Boat,
                            Amount = 1,
                        }
                    },
                };

                //Количество групп спасения
                int townSquads = (int)Math.Ceiling(0.0033 * _FloodZoneTownPopulation);
                // Example: 10 000 residents give ceil(33) = 33 groups; a zero population adds no
                // town rescue operation.
                if (townSquads > 0)
                {
                    _Operations.Add(new Operation //Наименование работ
                    {
                        Name = "Спасение городского населения, попавшего в зону наводнения(на плавсредствах)",
                        Amount = _FloodZoneTownPopulation,
                        Units = "чел",
                        ForcesAndEquipment = new[]
                        {
                            new ResourceAmount
                            {
                                //Наименование ресурса
                                Type = reconSquadType,
                                //Количество
                                Amount = townSquads
                            }
                        }
                    });
                }
                // One rescue group per flooded rural locality.
                int ruralReconSquads = _RuralPopulatedLocalitiesNumber;

                if (ruralReconSquads > 0)
                {
                    _Operations.Add(new Operation //Наименование работ
                    {
                        Name = "Спасение населения, попавшего в зону наводнения, в затопленных населённых пунктах в сельской местности (на плавсредствах)",
                        Amount = _RuralPopulatedLocalitiesNumber,
                        Units = POPULATED_LOCALITIES_UNITS,
                        ForcesAndEquipment = new[]
                        {
                            new ResourceAmount
                            {
                                //Наименование ресурса
                                Type = reconSquadType,
                                //Количество
                                Amount = _RuralPopulatedLocalitiesNumber
                            }
                        }
                    });
                }

                _Result.TownPopulationRescueForce = townSquads;
                _Result.RuralPopulationRescueForce = ruralReconSquads;
            }



            // The vehicle counts are written under two pairs of properties with the same values.
            _Result.FloatingCraftsForPeopleEvacuationNumber = requiredForce.NFloatingCrafts;
            _Result.LandTransportForPeopleEvacuationNumber = requiredForce.NCars;
            _Result.EvacuationTime = requiredForce.EvacuationTime;

            _Result.NFloatingCrafts = requiredForce.NFloatingCrafts;
            _Result.NCars = requiredForce.NCars;
            _Result.FloatingCraft = requiredForce.FloatingCraft;
            _Result.LandTransport = requiredForce.LandTransport;

            // Overwrites nothing set earlier in this class; the flooded city area here comes from
            // the evacuation calculator, separate from FloodedTownArea.
            _Result.FloodedCityArea = requiredForce.FloodedCityArea;
        }

        /// <summary>
        /// Выполняет расчет мероприятий по эвакуации животных
        /// </summary>
        private void _PlanLivestockEvacuation(FreshetRescueOperationsInputData inputData)
        {
            // Always reports zero boats for livestock, and no livestock operation is added.
            _Result.FloatingCraftsForLivestockEvacuationNumber = 0;
        }

        /// <summary>
        /// Fills the zone fields. Each value is taken from the input when it is present and derived
        /// from the map otherwise.
        /// </summary>
        private void _CalculateFloodZoneParameters(FreshetRescueOperationsInputData inputData, IGeoService geoProvider, IPopulationProvider populationProvider)
        {
            FreshetTaskElement settings = CommonSettings.Instance?.TaskSettings.FreshetTask;
            string settlementLayerName = settings.SettlementLayerName;
            string populationLayerName = settings.BuildingsLayerName;
            string townLayerName = settings.TownLayerName;
            string townQuarterLayerName = settings.TownQuartersLayerName;
            // All map queries below use this coordinate system, so the zone is reprojected into it
            // first.
            int defaultCs = CommonSettings.Instance.DefaultCS;

            // The polygon is parsed with code 0 and only gets its real system through the
            // transform below.
            Primitive zone = Primitive.FromWkt(inputData.FloodZoneWkt, 0);

            if (inputData.FloodZoneCoordSystemCode != defaultCs)
            {
                // Reprojects only when the input system differs from the default one.
                zone = geoProvider.Transform(zone, inputData.FloodZoneCoordSystemCode, defaultCs);
            }
            #region Расчет общих характеристик зоны

            //рассчитываем площадь затопления
            _FloodZoneArea = inputData.FloodZoneArea != null
                ? ((double)inputData.FloodZoneArea)
                : PrimitiveOp.GetArea(zone) / SQUARE_METERS_PER_SQUARE_KILOMETER;

            //рассчитываем периметр затопления
            _FloodZoneLength = inputData.FloodZoneLength != null
                 ? ((double) inputData.FloodZoneLength)
                 : PrimitiveOp.GetPerimeter(zone);
            #endregion

            #region Расчет для городов

            //запрашиваем объекты поселений, которые частично или полностью попадают в контур затопленной зоны
            MapObject[] townsInZone = geoProvider.GetIntersection(townLayerName, zone
                , defaultCs
                , null, null)
                .ToArray();

            // When both town values are supplied, the geometry union and population lookups are
            // skipped.
            if (inputData.FloodedTownArea != null && inputData.FloodZoneTownPopulation != null)
            {
                _FloodedTownArea = (double) inputData.FloodedTownArea;
                _FloodZoneTownPopulation = (int) inputData.FloodZoneTownPopulation;
            }
            else
            {
                // Merges all intersecting town geometries into one polygon; the code expects null
                // when there is nothing to merge and then falls back to zero.
                Primitive townsGeometryUnion = PrimitiveHelper.Union(
                    townsInZone.Select(town => town.Geometry),
                    GeometryType.Polygon);

                //расчет площади затопленных районов городской застройки
                if (inputData.FloodedTownArea != null)
                {
                    _FloodedTownArea = (double) inputData.FloodedTownArea;
                }
                else
                {
                    // Measures the area of every town that intersects the zone, not just the
                    // flooded part.
                    _FloodedTownArea = townsGeometryUnion == null? 0 : PrimitiveOp.GetArea(townsGeometryUnion) / SQUARE_METERS_PER_SQUARE_KILOMETER;
                }

                if (inputData.FloodZoneTownPopulation != null)
                {
                    _FloodZoneTownPopulation = (int)inputData.FloodZoneTownPopulation;
                }
                else if (inputData.EvacueeObjects != null && inputData.EvacueeObjects.Length > 0)
                {
                    // Objects with more than 300 evacuees count as town population; the rural
                    // branch below takes those with 1 to 300, so one with exactly 300 is rural and
                    // one with 0 counts in neither.
                    _FloodZoneTownPopulation = inputData.EvacueeObjects.Where(evacueeObject => evacueeObject.NumEvacuee > 300).Sum(evacueeObject => evacueeObject.NumEvacuee);  
                }
                else
                {
                    //определение общей численности городского населения в зоне затопления
                    _FloodZoneTownPopulation = townsGeometryUnion == null ? 0 : populationProvider.GetPopulationBySpatialFilter(populationLayerName
                        , townsGeometryUnion.ToWkt()
                        , defaultCs
                        , null);
                }
            }
            Trace.WriteLine($@"площадь затопленной городской застройки {_FloodedTownArea}");
            Trace.WriteLine($@"численность городского населения {_FloodZoneTownPopulation}");
            #endregion

            #region Расчет для поселков

            // Rural localities follow the same priority: explicit count, then evacuee objects,
            // then a spatial query.
            if (inputData.RuralPopulatedLocalitiesNumber != null)
            {
                _RuralPopulatedLocalitiesNumber = (int) inputData.RuralPopulatedLocalitiesNumber;
            }
            else if (inputData.EvacueeObjects != null && inputData.EvacueeObjects.Length > 0)
            {
                // Counts objects rather than summing people, which pairs with the
                // one-squad-per-locality rule in the planning steps.
                _RuralPopulatedLocalitiesNumber = inputData.EvacueeObjects.Count(evacueeObject => evacueeObject.NumEvacuee <= 300 && evacueeObject.NumEvacuee > 0);
            }
            else
            {
                // Queries the settlement layer with the whole zone, so every returned object
                // counts as one flooded locality.
                var populationForObjects = populationProvider.GetPopulationForObjectsBySpatialFilter(settlementLayerName, zone.ToWkt(), defaultCs
                    , null);
                _RuralPopulatedLocalitiesNumber = populationForObjects.Length;
            }            
            Trace.WriteLine($@"количество затопленных сельских населённых пунктов {_RuralPopulatedLocalitiesNumber}");
            #endregion

            //сохранение расчитанных параметров в результативную структуру
            _Result.FloodZoneTownPopulation = _FloodZoneTownPopulation;
            _Result.FloodedTownArea = _FloodedTownArea;
            _Result.FloodZoneArea = _FloodZoneArea;
            _Result.RuralPopulatedLocalitiesNumber = _RuralPopulatedLocalitiesNumber;

            #region Длина реки (метры)
            // River length is stored only on the result; _PlanWaterReconnaissance reads it from
            // there, so this must run first.
            var riverLayer = CommonSettings.Instance.TaskSettings.FreshetTask.RiverLayerName;
            List<MapObject> riversLines = geoProvider.GetIntersection(riverLayer, zone
                , defaultCs
                , null, null).ToList();
            Trace.WriteLine($@"Кол-во линий рек {riversLines.Count}");
            // Null entries are skipped. The perimeter of each intersecting river geometry is
            // summed, which gives meters per the region title.
            _Result.LengthFlooding = riversLines.Where(riverLine => riverLine != null).Sum(riverLine => PrimitiveOp.GetPerimeter(riverLine.Geometry));
            #endregion
        }

        #endregion
        #endregion
    }
}
