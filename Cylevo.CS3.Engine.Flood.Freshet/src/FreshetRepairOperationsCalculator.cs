/*
 * Plans post-flood repair work from a flood-zone polygon and the per-squad staffing given in the
 * input. It first derives the flooded town area, the town population and the counts of towns and
 * settlements, taking input values where present and map layers otherwise. A fixed series of steps
 * then turns those figures into work volumes and labour, and sizes each kind of squad. Every step
 * appends operations to a shared list and writes its squad count into a shared result object.
 * Finally the squads are totalled per squad type and expanded into personnel and machinery needs.
 * Because working state lives in instance fields, one instance should not run two calculations at
 * once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Cylevo.CS3.Configurations;
using Cylevo.CS3.Engine.Common.Helpers;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Model.Flood.Freshet;
using Cylevo.CS3.Model.Operations;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;

namespace Cylevo.CS3.Engine.Flood.Freshet
{
	/// <summary>
	/// Holds per-call working state in fields, so each Calculate call overwrites the previous
	/// call's flood-zone figures before any step reads them.
	/// </summary>
	public class FreshetRepairOperationsCalculator
	{
		private const string POPULATED_LOCALITIES_UNITS = "нас. пункт";

		private const double METERS_PER_KILOMETER = 1000.0;

		/// <summary>
		/// Converts an area from square meters to square kilometers; for example, 2,300,000 m²
		/// becomes 2.3 km².
		/// </summary>
		private const double SQUARE_METERS_PER_SQUARE_KILOMETER = 1_000_000.0;

		#region Статические переменные

		/// <summary>
		/// Resource types shared by every squad and every instance; the resource list refers to
		/// these same objects, so per-type totals can be matched by reference.
		/// </summary>
		private static ForceType _Personnel = new ForceType { Name = "Личный состав" };
		private static VehicleType _Vehicle = new VehicleType { Name = "Автомобиль" };
		private static VehicleType _Tipper = new VehicleType { Name = "Автосамосвал" };
		private static VehicleType _Excavator = new VehicleType { Name = "Экскаватор" };
		private static VehicleType _Bulldozer = new VehicleType { Name = "Бульдозер" };
		private static VehicleType _PileDriver = new VehicleType { Name = "Копер" };
		private static VehicleType _TruckCrane = new VehicleType { Name = "Автокран" };
		private static VehicleType _Grader = new VehicleType { Name = "Грейдер" };
		private static VehicleType _RoadRoller = new VehicleType { Name = "Каток" };
		private static EquipmentType _PowerSaw = new EquipmentType { Name = "Мотопила" };

		#endregion

		#region Параметры

		/// <summary>
		/// Both factors multiply every labour estimate, so together they scale labour by 1.5 × 1.25
		/// = 1.875 unless a caller changes them.
		/// </summary>
		public double DayTimeFactor { get; set; } = 1.5;
		public double UnderwaterFactor { get; set; } = 1.25;

		#endregion

		#region Расчетные переменные

		/// <summary>
		/// Collects operations across all repair steps of one Calculate call; the finally block in
		/// Calculate empties it.
		/// </summary>
		private List<Operation> _Operations = new List<Operation>();
		private FreshetRepairOperationsResult _Result;

		#endregion

		// Входные параметры
		private int _FloodedTownsNumber;
		/// <summary>
		/// Set by _CalculateFloodZoneParameters and read by the repair steps, so they are valid
		/// only after that method has run in the same call.
		/// </summary>
		private int _FloodedSettlementsNumber;
		private double _FloodedTownArea;
		private int _FloodZoneTownPopulation;

		#region Методы Calculate

		/// <summary>
		/// Runs the flood-zone analysis and then each repair step in a fixed order, and assembles
		/// operations, squads and resources into one result.
		/// </summary>
		public FreshetRepairOperationsResult Calculate(
			FreshetRepairOperationsInputData inputData,
			IGeoService geoProvider,
			IPopulationProvider populationProvider)
		{
			// The finally block resets the working list and result even when a step throws, so the
			// next call starts clean.
			try
			{
				// Created before any step because every step writes its squad count into it.
				_Result = new FreshetRepairOperationsResult();

				// Must precede the repair steps, which read the town, settlement, area and
				// population fields it sets.
				_CalculateFloodZoneParameters(inputData, geoProvider, populationProvider);

				// The order of these calls fixes the order of operations in the result; each call
				// appends only its own entries.
				_RepairMagistralPowerLines(inputData);
				_RepairCommunicationLink(inputData);
				_RepairPowerLines(inputData);
				_RepairWaterSupplyNetwork(inputData);
				_RepairSewerage(inputData);
				_RepairHeatSupplyNetwork(inputData);
				_RepairAndBuildDams(inputData);
				_RepairRoads(inputData);
				_RepairBridgesAndBuildWharfs(inputData);
				_BuryCattle(inputData);

				// ToArray copies the list, so clearing _Operations in finally does not empty the
				// returned operations.
				_Result.Operations = _Operations.ToArray();
				_Result.Squads = _ConstructRepairTeams(_Operations);
				// Built from the grouped squads, so resources follow squad totals rather than
				// individual operations.
				_Result.Resources = _CalculateResources(_Result.Squads);

				return _Result;
			}
			finally
			{
				_Operations.Clear();
				_Result = null;
			}
		}

		/// <summary>
		/// Sizes squads for main power lines from an assumed line length per flooded town or
		/// settlement, at 375 labour units per km.
		/// </summary>
		private void _RepairMagistralPowerLines(FreshetRepairOperationsInputData inputData)
		{
			int releasedStuffNumber = inputData.HighEnergyLinesSquadStuffNumber;
			SquadType squadType = new SquadType
			{
				Name = "АТК восстановления ЛЭП",
				Forces = new[]
				{
					new ResourceAmount
					{
						Type = _Personnel,
						Amount = releasedStuffNumber
					}
				}
			};

			// Example: 2 km per town with 3 towns and 2 settlements gives 10 km. Labour is then
			// 375 × 10 × 1.875 = 7031.25.
			double powerLinesLength = inputData.PowerLinesLengthPerTown * (_FloodedTownsNumber + _FloodedSettlementsNumber);
			double laboriousness = 375 * powerLinesLength * DayTimeFactor * UnderwaterFactor;

			int squadsNumber = _CalcNumSquads(
				laboriousness,
				releasedStuffNumber,
				inputData.Duration.TotalHours,
				inputData.InterchangesNumber);

			// With zero length no operation is added, and the squad count is also 0 because the
			// labour is 0.
			if (powerLinesLength > 0)
				_Operations.Add(new CyclicOperation
				{
					Name = "Восстановление ЛЭП",
					Amount = powerLinesLength,
					Units = "км",
					ForcesAndEquipment =
					{
						new ResourceAmount
						{
							Type = squadType,
							Amount = squadsNumber
						}
					}
				});

			_Result.MagistralPowerLinesSquadsNumber = squadsNumber;
		}

		/// <summary>
		/// Estimates power network breakdowns from flooded town area and gives each 30 labour
		/// units.
		/// </summary>
		private void _RepairPowerLines(FreshetRepairOperationsInputData inputData)
		{
			int releasedStuffNumber = inputData.PowerLinesSquadStuffNumber;
			SquadType squadType = new SquadType
			{
				Name = "АТК для ликвидации аварий на электросетях",
				Forces = new[]
				{
					new ResourceAmount
					{
						Type = _Personnel,
						Amount = (double)releasedStuffNumber
					}
				}
			};

			// Example: 2.3 km² × 1.75 = 4.025, rounded up to 5 breakdowns. A zero area gives 0,
			// and the operation is skipped.
			int brokenPowerLines = (int)Math.Ceiling(1.75 * _FloodedTownArea);
			double laboriousness = 30 * brokenPowerLines * DayTimeFactor * UnderwaterFactor;
			int squadsNumber = _CalcNumSquads(
				laboriousness,
				releasedStuffNumber,
				inputData.Duration.TotalHours,
				inputData.InterchangesNumber);

			if (brokenPowerLines > 0)
				_Operations.Add(new CyclicOperation
				{
					Name = "Ликвидация аварий на электросетях",
					Amount = brokenPowerLines,
					Units = "аварий",
					ForcesAndEquipment =
					{
						new ResourceAmount
						{
							Type = squadType,
							Amount = (double)squadsNumber
						}
					}
				});

			_Result.PowerLinesSquadsNumber = squadsNumber;
		}

		/// <summary>
		/// Same pattern as the main power lines, but with communication line length per place and
		/// 100 labour units per km.
		/// </summary>
		private void _RepairCommunicationLink(FreshetRepairOperationsInputData inputData)
		{
			int releasedStuffNumber = inputData.CommunicationLinesSquadStuffNumber;
			SquadType squadType = new SquadType
			{
				Name = "АТК восстановления магистральных кабельных линий связи",
				Forces = new[]
				{
					new ResourceAmount
					{
						Type = _Personnel,
						Amount = releasedStuffNumber
					}
				}
			};

			double communicationLinesLength = inputData.CommunicationLinesLengthPerTown * (_FloodedTownsNumber + _FloodedSettlementsNumber);
			double laboriousness = 100 * communicationLinesLength * DayTimeFactor * UnderwaterFactor;
			int squadsNumber = _CalcNumSquads(
				laboriousness,
				releasedStuffNumber,
				inputData.Duration.TotalHours,
				inputData.InterchangesNumber);

			if (communicationLinesLength > 0)
				_Operations.Add(new CyclicOperation
				{
					Name = "Восстановление магистральных кабельных линий связи",
					Amount = communicationLinesLength,
					Units = "км",
					ForcesAndEquipment =
					{
						new ResourceAmount
						{
							Type = squadType,
							Amount = squadsNumber
						}
					}
				});

			_Result.CommunicationLinkSquadsNumber = squadsNumber;
		}

		/// <summary>
		/// Estimates water main breaks at 1.25 per km² of flooded town area, each costing 30 labour
		/// units.
		/// </summary>
		private void _RepairWaterSupplyNetwork(FreshetRepairOperationsInputData inputData)
		{
			int releasedStuffNumber = inputData.WaterSupplyNetworkSquadStuffNumber;
			SquadType squadType = new SquadType
			{
				Name = "АТК для ликвидации аварий на водопроводных сетях",
				Forces = new[] {
					new ResourceAmount {
						Type = _Personnel,
						Amount = (double)releasedStuffNumber
					}
				}
			};

			// Example: 2.3 km² × 1.25 = 2.875, rounded up to 3 breaks.
			int waterSupplyNetworkBreaks = (int)Math.Ceiling(1.25 * _FloodedTownArea);
			double laboriousness = 30 * waterSupplyNetworkBreaks * DayTimeFactor * UnderwaterFactor;
			int squadsNumber = _CalcNumSquads(laboriousness, releasedStuffNumber, inputData.Duration.TotalHours, inputData.InterchangesNumber);

			if (waterSupplyNetworkBreaks > 0)
				_Operations.Add(new CyclicOperation
				{
					Name = "Ликвидации аварий на водопроводных сетях",
					Amount = waterSupplyNetworkBreaks,
					Units = "аварий",
					ForcesAndEquipment = new[]
					{
						new ResourceAmount
						{
							Type = squadType,
							Amount = (double)squadsNumber
						}
					}
				});

			_Result.WaterSupplyNetworkSquadsNumber = squadsNumber;
		}

		/// <summary>
		/// Uses the same 1.25-per-km² rate as the water network, so with equal staffing both steps
		/// give the same squad count.
		/// </summary>
		private void _RepairSewerage(FreshetRepairOperationsInputData input)
		{
			int releasedStuffNumber = input.SewerageSquadStuffNumber;
			SquadType squadType = new SquadType
			{
				Name = "АТК для ликвидации аварий на канализационных сетях",
				Forces = new[]
				{
					new ResourceAmount
					{
						Type = _Personnel,
						Amount = (double)releasedStuffNumber
					}
				}
			};

			int sewerageBreaks = (int)Math.Ceiling(1.25 * _FloodedTownArea);
			double laboriousness = 30 * sewerageBreaks * DayTimeFactor * UnderwaterFactor;
			int squadsNumber = _CalcNumSquads(laboriousness, releasedStuffNumber, input.Duration.TotalHours, input.InterchangesNumber);

			if (sewerageBreaks > 0)
				_Operations.Add(new CyclicOperation
				{
					Name = "Ликвидации аварий на канализационных сетях",
					Amount = sewerageBreaks,
					Units = "аварий",
					ForcesAndEquipment = new[]
					{
						new ResourceAmount
						{
							Type = squadType,
							Amount = (double)squadsNumber
						}
					}
				});

			_Result.SewerageSquadsNumber = squadsNumber;
		}

		private void _RepairHeatSupplyNetwork(FreshetRepairOperationsInputData inputData)
		{
			int releasedStuffNumber = inputData.HeatSupplyNetworkSquadStuffNumber;
			SquadType squadType = new SquadType
			{
				Name = "АТК для ликвидации аварий на теплосетях",
				Forces = new[]
				{
					new ResourceAmount
					{
						Type = _Personnel,
						Amount = (double)releasedStuffNumber
					}
				}
			};

			// Example: 2.3 km² × 0.75 = 1.725, rounded up to 2 breaks.
			int heatSupplyNetworkBreaks = (int)Math.Ceiling(0.75 * _FloodedTownArea);
			double laboriousness = 30 * heatSupplyNetworkBreaks * DayTimeFactor * UnderwaterFactor;
			int squadsNumber = _CalcNumSquads(laboriousness, releasedStuffNumber, inputData.Duration.TotalHours, inputData.InterchangesNumber);

			if (heatSupplyNetworkBreaks > 0)
				_Operations.Add(new CyclicOperation
				{
					Name = "Ликвидации аварий на теплосетях",
					Amount = heatSupplyNetworkBreaks,
					Units = "аварий",
					ForcesAndEquipment =
					{
						new ResourceAmount
						{
							Type = squadType,
							Amount = (double)squadsNumber
						}
					}
				});

			// This writes the heat-network squad count into its own field, leaving the
			// value the sewerage step set earlier in place.
			_Result.HeatSupplyNetworkSquadsNumber = squadsNumber;
		}

		/// <summary>
		/// Assumes 5 km of road per flooded town or settlement, at 300 labour units per km, with a
		/// squad that also carries road machinery.
		/// </summary>
		private void _RepairRoads(FreshetRepairOperationsInputData inputData)
		{
			int releasedStuffNumber = inputData.RoadRepairSquadStuffNumber;
			SquadType squadType = new SquadType
			{
				Name = "Дорожно-восстановительная команда (ДВК)",
				Forces = new[] {
					new ResourceAmount {
						Type = _Personnel,
						Amount = releasedStuffNumber
					}
				},
				Equipment = new[]
				{
					new ResourceAmount
					{
						Type = _Excavator,
						Amount = 1
					},
					new ResourceAmount
					{
						Type = _Bulldozer,
						Amount = 2
					},
					new ResourceAmount
					{
						Type = _Grader,
						Amount = 1
					},
					new ResourceAmount
					{
						Type = _Tipper,
						Amount = 2
					},
					new ResourceAmount
					{
						Type = _Vehicle,
						Amount = 2
					}
				}
			};

			// Example: 3 towns and 2 settlements give 25 km of road.
			double roads = 5 * (_FloodedTownsNumber + _FloodedSettlementsNumber);
			double laboriousness = 300 * roads * DayTimeFactor * UnderwaterFactor;
			int squadsNumber = _CalcNumSquads(
				laboriousness,
				releasedStuffNumber,
				inputData.Duration.TotalHours,
				inputData.InterchangesNumber);

			if (roads > 0)
				_Operations.Add(new CyclicOperation
				{
					Name = "Восстановление дорог",
					Amount = roads,
					Units = "км",
					ForcesAndEquipment =
					{
						new ResourceAmount
						{
							Type = squadType,
							Amount = squadsNumber
						}
					}
				});

			_Result.RoadRepairSquadsNumber = squadsNumber;
		}

		/// <summary>
		/// Sizes dam protection squads from the dam length in the input, at 2.5 labour units per
		/// running meter.
		/// </summary>
		private void _RepairAndBuildDams(FreshetRepairOperationsInputData inputData)
		{
			int releasedStuffNumber = inputData.DamRepairSquadStuffNumber;
			SquadType squadType = new SquadType
			{
				Name = "Команда по защите дамб (КЗД)",
				Forces = new[] {
					new ResourceAmount {
						Type = _Personnel,
						Amount = releasedStuffNumber
					}
				},
				Equipment = new[]
				{
					new ResourceAmount
					{
						Type = _Excavator,
						Amount = 1
					},
					new ResourceAmount
					{
						Type = _Bulldozer,
						Amount = 1
					},
					new ResourceAmount
					{
						Type = _RoadRoller,
						Amount = 1
					},
					new ResourceAmount
					{
						Type = _Tipper,
						Amount = 2
					},
					new ResourceAmount
					{
						Type = _Vehicle,
						Amount = 2
					}
				}
			};

			double damLength = inputData.DamLength;
			double laboriousness = 2.5 * damLength * DayTimeFactor * UnderwaterFactor;
			int squadsNumber = _CalcNumSquads(
				laboriousness,
				releasedStuffNumber,
				inputData.Duration.TotalHours,
				inputData.InterchangesNumber);

			if (damLength > 0)
				_Operations.Add(new CyclicOperation
				{
					Name = "Восстановление и строительство защитных дамб",
					Amount = damLength,
					Units = "пм",
					ForcesAndEquipment =
					{
						new ResourceAmount
						{
							Type = squadType,
							Amount = squadsNumber
						}
					}
				});

			_Result.DamRepairSquadsNumber = squadsNumber;
		}

		/// <summary>
		/// Sizes one squad type for three jobs: bridges, ladders and berths. Each job gets its own
		/// squad count.
		/// </summary>
		private void _RepairBridgesAndBuildWharfs(FreshetRepairOperationsInputData inputData)
		{
			int releasedStuffNumber = inputData.BridgesProtectionSquadStuffNumber;
			SquadType squadType = new SquadType
			{
				Name = "Команда по защите мостов (КЗМ)",
				Forces = new[]
				{
					new ResourceAmount
					{
						Type = _Personnel,
						Amount = releasedStuffNumber
					}
				},
				Equipment = new[]
				{
					new ResourceAmount
					{
						Type = _TruckCrane,
						Amount = 1
					},
					new ResourceAmount
					{
						Type = _Bulldozer,
						Amount = 1
					},
					new ResourceAmount
					{
						Type = _Excavator,
						Amount = 1
					},
					new ResourceAmount
					{
						Type = _PileDriver,
						Amount = 1
					},
					new ResourceAmount
					{
						Type = _Vehicle,
						Amount = 2
					},
					new ResourceAmount
					{
						Type = _PowerSaw,
						Amount = 2
					}
				}
			};

			// Bridge length is the average bridge length times flooded towns only; settlements add
			// berths instead.
			double bridges = inputData.AverageBridgeLength * _FloodedTownsNumber;
			// One ladder per 300 town residents, rounded up; for example, 1000 residents give
			// ceil(3.33) = 4.
			int ladders = (int)Math.Ceiling((double)_FloodZoneTownPopulation / 300);
			int berths = _FloodedSettlementsNumber;

			double bridgesLaboriousness = 12 * bridges * DayTimeFactor * UnderwaterFactor;
			double ladderLaboriousness = 10 * ladders * DayTimeFactor * UnderwaterFactor;
			double berthLaboriousness = 100 * berths * DayTimeFactor * UnderwaterFactor;

			// Each job is sized separately, so rounding up happens three times and the total can
			// exceed a count sized on the combined labour.
			int squadsBridgeNumber = _CalcNumSquads(bridgesLaboriousness, releasedStuffNumber, inputData.Duration.TotalHours, inputData.InterchangesNumber);
			int squadsLadderNumber = _CalcNumSquads(ladderLaboriousness, releasedStuffNumber, inputData.Duration.TotalHours, inputData.InterchangesNumber);
			int squadsBerthNumber = _CalcNumSquads(berthLaboriousness, releasedStuffNumber, inputData.Duration.TotalHours, inputData.InterchangesNumber);

			// All three operations refer to the same squadType instance, so _ConstructRepairTeams
			// merges them into one squad entry.
			if (bridges > 0)
				_Operations.Add(new CyclicOperation
				{
					Name = "Восстановление мостов",
					Amount = bridges,
					Units = "пм",
					ForcesAndEquipment =
					{
						new ResourceAmount
						{
							Type = squadType,
							Amount = squadsBridgeNumber
						}
					}
				});

			if (ladders > 0)
				_Operations.Add(new CyclicOperation
				{
					Name = "Оборудование сходней",
					Amount = ladders,
					Units = "шт",
					ForcesAndEquipment =
					{
						new ResourceAmount
						{
							Type = squadType,
							Amount = squadsLadderNumber
						}
					}
				});

			if (berths > 0)
				_Operations.Add(new CyclicOperation
				{
					Name = "Оборудование причалов",
					Amount = berths,
					Units = "шт",
					ForcesAndEquipment =
					{
						new ResourceAmount
						{
							Type = squadType,
							Amount = squadsBerthNumber
						}
					}
				});

			// Reports the sum of the three counts, which matches the merged squad total when all
			// three operations were added.
			_Result.BridgeRepairSquadsNumber = squadsBridgeNumber + squadsLadderNumber + squadsBerthNumber;
		}

		/// <summary>
		/// Estimates animal deaths from herd sizes and sizes burial squads separately for cattle
		/// and for small livestock with pigs.
		/// </summary>
		private void _BuryCattle(FreshetRepairOperationsInputData inputData)
		{
			int releasedStuffNumber = inputData.AnimalProtectionSquadStuffNumber;
			SquadType squadType = new SquadType
			{
				Name = "Бригада по защите животных",
				Forces = new[]
				{
					new ResourceAmount
					{
						Type = _Personnel,
						Amount = releasedStuffNumber
					}
				},
				Equipment = new[]
				{
					new ResourceAmount
					{
						Type = _Excavator,
						Amount = 1
					},
					new ResourceAmount
					{
						Type = _Bulldozer,
						Amount = 1
					},
					new ResourceAmount
					{
						Type = _Vehicle,
						Amount = 1
					}
				}
			};

			// Assumes 2% of cattle die, rounded up; for example, 120 head gives ceil(2.4) = 3.
			int deadCattle = (int)Math.Ceiling(inputData.FloodZoneCattleNumber * 0.02);
			// Sheep or goats and pigs are pooled at 5%; for example, 50 + 30 = 80 head gives 4.
			int deadSmallCattle = (int)Math.Ceiling((inputData.FloodZoneSmallCattleNumber + inputData.FloodZonePigsNumber) * 0.05);

			double bigCattleLaboriousness = 0.4 * deadCattle * DayTimeFactor * UnderwaterFactor;
			double smallCattleLaboriousness = 0.13 * deadSmallCattle * DayTimeFactor * UnderwaterFactor;

			int squadsCattleNumber = _CalcNumSquads(bigCattleLaboriousness, releasedStuffNumber, inputData.Duration.TotalHours, inputData.InterchangesNumber);
			int squadsSmallCattleNumber = _CalcNumSquads(smallCattleLaboriousness, releasedStuffNumber, inputData.Duration.TotalHours, inputData.InterchangesNumber);

			if (deadCattle > 0)
				_Operations.Add(new CyclicOperation
				{
					Name = "Захоронение крупного рогатого скота",
					Amount = deadCattle,
					Units = "голов",
					ForcesAndEquipment = new[]
					{
						new ResourceAmount
						{
							Type = squadType,
							Amount = squadsCattleNumber
						}
					}
				});

			if (deadSmallCattle > 0)
				_Operations.Add(new CyclicOperation
				{
					Name = "Захоронение мелкого рогатого скота и свиней",
					Amount = deadSmallCattle,
					Units = "голов",
					ForcesAndEquipment = new[]
					{
						new ResourceAmount
						{
							Type = squadType,
							Amount = squadsSmallCattleNumber
						}
					}
				});

			_Result.CattleBurialSquadsNumber = squadsCattleNumber;
			_Result.SmallCattleBurialSquadsNumber = squadsSmallCattleNumber;
		}

		#endregion

		#region Вычисление доп. параметров

		/// <summary>
		/// Fills the four flood-zone fields, preferring values from the input and falling back to
		/// map queries against the configured layers.
		/// </summary>
		private void _CalculateFloodZoneParameters(FreshetRepairOperationsInputData inputData, IGeoService geoProvider, IPopulationProvider populationProvider)
		{
			var taskSettings = CommonSettings.Instance?.TaskSettings.FreshetTask;
			string settlementsLayerName = taskSettings.SettlementLayerName;
			string buildingsLayerName = taskSettings.BuildingsLayerName;
			string townLayerName = taskSettings.TownLayerName;
			string townQuartersLayerName = taskSettings.TownQuartersLayerName;
			int defaultCS = CommonSettings.Instance.DefaultCS;

			// The flood zone comes as WKT in its own coordinate system and is moved to the default
			// system used by all later queries.
			Primitive floodZonePrimitive = Primitive.FromWkt(inputData.FloodZoneWkt);

			if (inputData.FloodZoneCoordSystemCode != defaultCS)
			{
				floodZonePrimitive = geoProvider.Transform(floodZonePrimitive, inputData.FloodZoneCoordSystemCode, defaultCS);
			}

			// Towns meeting the flood zone; this array later gives the town count when no count is
			// supplied.
			MapObject[] intersectedTowns = geoProvider
				.GetIntersection(townLayerName, floodZonePrimitive, defaultCS)
				.ToArray();

			// Атрибуты inputData
			if (inputData.FloodedTownArea.HasValue && inputData.FloodZoneTownPopulation.HasValue)
			{
				// When both area and population are supplied, no further geometry or population
				// queries are made.
				_FloodedTownArea = inputData.FloodedTownArea.Value;
				_FloodZoneTownPopulation = inputData.FloodZoneTownPopulation.Value;
			}
			else
			{
				// Вычисление геометрии городской застройки
				Primitive floodedTownQuartersGeometry = PrimitiveHelper.Union(intersectedTowns.Select(town => town.Geometry));
				if (!string.IsNullOrEmpty(townQuartersLayerName))
				{
					// With a quarters layer configured, quarters meeting the town union are used
					// instead. When the union is null, the flood zone itself is used. This also
					// replaces intersectedTowns, so a missing town count then counts quarters.
					intersectedTowns = geoProvider
						.GetIntersection(townQuartersLayerName, floodedTownQuartersGeometry ?? floodZonePrimitive, defaultCS)
						.ToArray();
					floodedTownQuartersGeometry = PrimitiveHelper.Union(intersectedTowns.Select(town => town.Geometry));
				}

				// Площадь городской застройки, попавшей в зону ЧС [кв.км]
				if (inputData.FloodedTownArea.HasValue)
				{
					_FloodedTownArea = inputData.FloodedTownArea.Value;
				}
				else if (floodedTownQuartersGeometry == null)
				{
					_FloodedTownArea = 0;
				}
				else
				{
					// Area from the geometry in square meters, converted to km². Example:
					// 2,300,000 m² gives 2.3.
					_FloodedTownArea = floodedTownQuartersGeometry.GetArea() / SQUARE_METERS_PER_SQUARE_KILOMETER;
				}

				// Численность населения городской застройки в зоне ЧС
				if (inputData.FloodZoneTownPopulation.HasValue)
				{
					_FloodZoneTownPopulation = inputData.FloodZoneTownPopulation.Value;
				}
				else if (floodedTownQuartersGeometry == null)
				{
					_FloodZoneTownPopulation = 0;
				}
				else
				{
					// Population is queried from the buildings layer inside the quarters geometry,
					// passed as WKT in the default coordinate system.
					_FloodZoneTownPopulation = populationProvider.GetPopulationBySpatialFilter(
						buildingsLayerName,
						floodedTownQuartersGeometry.ToWkt(),
						defaultCS);
				}
			}

			if (inputData.FloodedTownsNumber.HasValue)
			{
				_FloodedTownsNumber = inputData.FloodedTownsNumber.Value;
			}
			else
			{
				// Counts either towns or quarters, depending on whether the quarters layer
				// replaced the array above.
				_FloodedTownsNumber = intersectedTowns.Length;
			}

			if (inputData.FloodedSettlementsNumber.HasValue)
			{
				_FloodedSettlementsNumber = inputData.FloodedSettlementsNumber.Value;
			}
			else
			{
				// Settlements come from a separate layer query on the original flood zone, not
				// from the town union.
				MapObject[] settlements = geoProvider
					.GetObjects(settlementsLayerName, floodZonePrimitive, defaultCS)
					.ToArray();
				_FloodedSettlementsNumber = settlements.Length;
			}

			Trace.WriteLine($"площадь затопленной городской застройки {_FloodedTownArea}");
			Trace.WriteLine($"численность городского населения {_FloodZoneTownPopulation}");

			// Copies the derived figures into the result so callers see the basis of the
			// estimates.
			_Result.FloodZoneTownPopulation = _FloodZoneTownPopulation;
			_Result.FloodedTownArea = _FloodedTownArea;
		}

		/// <summary>
		/// Rounds the squad count up from labour × shifts ÷ (hours × staff per squad). Example:
		/// 1125 × 2 ÷ (24 × 10) = 9.375, so 10 squads. Zero labour gives 0 squads when the divisor
		/// is positive.
		/// </summary>
		private int _CalcNumSquads(double laboriousness, int numPersonnelPerSquad, double duration, int numInterchanges)
		{
			return (int)Math.Ceiling(laboriousness * numInterchanges / (duration * numPersonnelPerSquad));
		}

		/// <summary>
		/// Gathers the squad entries of every operation and groups them by squad type. Types that
		/// share one instance add up their counts into one entry.
		/// </summary>
		private List<ResourceAmount> _ConstructRepairTeams(IList<Operation> operations)
		{
			return operations
				.SelectMany(operation => operation.ForcesAndEquipment)
				.Cast<ResourceAmount>()
				.Where(resourceAmount => resourceAmount.Type is SquadType)
				.GroupBy(resourceAmount => resourceAmount.Type)
				.Select(group => new ResourceAmount
				{
					Type = group.Key,
					Amount = group.Sum(resourceAmount => (int)resourceAmount.Amount)
				})
				.ToList();
		}

		/// <summary>
		/// Expands each squad total into one norm per force or equipment line, with minimum and
		/// maximum both set to count × amount. Norms are not merged across squads, so a type such
		/// as personnel can appear several times.
		/// </summary>
		private List<ResourceNorm> _CalculateResources(IEnumerable<ResourceAmount> teams)
		{
			var resources = new List<ResourceNorm>();

			foreach (var team in teams)
			{
				// The cast holds because _ConstructRepairTeams keeps only entries whose type is
				// SquadType.
				var squadType = (SquadType)team.Type;
				if (squadType.Forces != null)
				{
					foreach (var resourceAmount in squadType.Forces)
					{
						resources.Add(new ResourceNorm
						{
							Type = resourceAmount.Type,
							Minimum = team.Amount * resourceAmount.Amount,
							Maximum = team.Amount * resourceAmount.Amount
						});
					}
				}
				if (squadType.Equipment != null)
				{
					foreach (var resourceAmount in squadType.Equipment)
					{
						resources.Add(new ResourceNorm
						{
							Type = resourceAmount.Type,
							Minimum = team.Amount * resourceAmount.Amount,
							Maximum = team.Amount * resourceAmount.Amount
						});
					}
				}
			}

			return resources;
		}
		#endregion
	}
}
