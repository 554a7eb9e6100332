/*
 * Assembles a freshet flood prediction report on top of the generic prediction report. The
 * constructor takes the zone task, and separate setters then load resource norms, accommodation
 * points, repair and rescue operation results, and flooded localities and buildings. The rescue
 * setter derives evacuation routes, their grouping by source, squad totals and the distributed
 * count from the rescue task's operations. Map images are drawn from the task's flood zone
 * geometry, using snapshots looked up by name in the report settings.
 */
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Configurations.Reports;
using Cylevo.CS3.Model.Common.Helpers;
using Cylevo.CS3.Model.Evacuation;
using Cylevo.CS3.Model.Flood.Freshet;
using Cylevo.CS3.Model.Operations;
using Cylevo.CS3.Report.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Cylevo.CS3.Report.Freshet {
	/// <summary>
	/// Groups evacuation routes that share one source; First is null when the group is empty.
	/// </summary>
	public class EvacuationRouteGroup {
		public string Key { get; set; }
		public int? TotalEvacuees { get; set; }
		public List<EvacuationRouteInfo> Elements { get; set; }
		public EvacuationRouteInfo First =>
			Elements.Count > 0
			? Elements[0]
			: null;

		public EvacuationRouteGroup(string key, IEnumerable<EvacuationRouteInfo> elements) {
			Key = key;
			Elements = elements.ToList();
			// Routes with no amount count as zero and the int cast drops any fractional part of
			// the sum, so amounts 120, null and 30 give 150.
			TotalEvacuees = (int)Elements.Sum(route => route.Operation.Amount ?? 0);
		}
	}

	public class FreshetPredictionReport : PredictionReport<FreshetZoneTask, FreshetZoneInputData, FreshetZoneResult> {
		private const string ACCIDENT_ZONE_MAP_SMAPSHOT_NAME = "Зоны ЧС";
		private const string WARNING_ZONE_MAP_SMAPSHOT_NAME = "Оповещение населения";

		public ResourceGroup[] ResourceGroups { get; private set; }
		public EvacuationPoint[] TemporaryAccommodationPoints { get; private set; }
		public EvacuationPoint[] LongStayPoints { get; private set; }
		public EvacuationRouteInfo[] EvacuationRoutes { get; private set; }
		public EvacuationRouteGroup[] EvacuationRouteGroups { get; private set; }
		public List<OperationInfo> RescueOperations { get; private set; }
		public List<OperationInfo> RepairOperations { get; private set; }
		public List<ParameterInfo> FreshetRepairOperationsInputParameters { get; private set; }
		public List<ParameterInfo> FreshetRescueOperationsInputParameters { get; private set; }
		public FreshetRescueOperationsResult FreshetRescueOperationsResult { get; private set; }
		public FreshetRepairOperationsResult FreshetRepairOperationsResult { get; private set; }
		public int NumEvacuees { get; private set; }
		public int EvacuationDuration { get; private set; }
		public SquadInfo[] RescueSquads { get; private set; }
		public SquadInfo[] RepairSquads { get; private set; }
		public double TotalDistributed { get; private set; }
		public PopulatedLocalityInfo[] FloodedLocalities { get; private set; }
		public FloodedBuildingInfo[] FloodedBuildings { get; private set; }

		/// <summary>
		/// Both counts throw if read before the matching setter has supplied the array, since Count
		/// is then called on null.
		/// </summary>
		public int FloodedLocalitiesCount => FloodedLocalities.Count();
		public int FloodedBuildingsCount => FloodedBuildings.Count();
		public int? TotalPopulationInFloodedLocalities =>
			ReportHelper.CalculateTotal(FloodedLocalities, locality => locality.Population);
		public int? TotalPopulationInFloodedBuildings =>
			ReportHelper.CalculateTotal(FloodedBuildings, building => building.Population);

		public FreshetPredictionReport(FreshetZoneTask task) : base(task) {
			AccidentDescription = "Паводковое наводнение";
			// An input date left at DateTime.MinValue leaves the base report's accident time
			// untouched.
			if(InputData.AccidentDateTime > DateTime.MinValue)
				AccidentDateTime = InputData.AccidentDateTime;
		}

		public void SetResourceNorms(IEnumerable<ResourceNorm> essentialResources, int numEvacuees, TimeSpan evacuationDuration, int numSupplyVehicles) {
			// Norms are bucketed by their type's category, giving one ResourceGroup per distinct
			// category in first-seen order.
			ResourceGroups =
				essentialResources.GroupBy(resource => resource.Type.Category)
				.Select(group =>
					new ResourceGroup() {
						Category = group.Key,
						Resources = group.ToArray(),
					}
				).ToArray();

			NumEvacuees = numEvacuees;
			// Partial days round up, so a duration of 36 hours (1.5 days) is reported as 2.
			EvacuationDuration = (int)Math.Ceiling(evacuationDuration.TotalDays);
			// The food-supply operation is appended only if SetFreshetRescueOperationsTask has
			// already filled RescueOperations; called before it, nothing is added, and each
			// repeated call adds another copy.
			if(RescueOperations != null) {
				Operation operation =
					new Operation() {
						Name = "Обеспечение продовольствием эвакуированного населения",
						Duration = evacuationDuration,
						Amount = numEvacuees,
						Units = "чел"
					};
				// Trucks are listed only for a positive vehicle count; otherwise the operation
				// carries no forces.
				if(numSupplyVehicles > 0)
					operation.ForcesAndEquipment = new ResourceAmount[] {
						new ResourceAmount() {
							Type = new TransportType() { Name = "Грузовой автомобиль" },
							Amount = numSupplyVehicles
						}
					};
				RescueOperations.Add(new OperationInfo(operation));
			}
		}

		public void SetAccommodationPoints(IEnumerable<EvacuationPoint> temporaryAccommodationPoints, IEnumerable<EvacuationPoint> longStayPoints) {
			TemporaryAccommodationPoints = temporaryAccommodationPoints.ToArray();
			LongStayPoints = longStayPoints.ToArray();
		}

		public void SetFreshetRepairOperationsTask(FreshetRepairOperationsTask task) {
			FreshetRepairOperationsInputParameters = _GetParameters(task.InputData);
			FreshetRepairOperationsResult = task.Result;
			RepairOperations =
				FreshetRepairOperationsResult.Operations.Select(operation =>
					new OperationInfo(operation)
				).ToList();
			// Each squad entry's Type must be a SquadType, or the cast throws
			// InvalidCastException.
			RepairSquads =
				FreshetRepairOperationsResult.Squads.Select(resourceAmount =>
					new SquadInfo() {
						Type = (SquadType)resourceAmount.Type,
						Amount = resourceAmount.Amount
					}
				).ToArray();
		}

		public void SetFreshetRescueOperationsTask(FreshetRescueOperationsTask task) {
			FreshetRescueOperationsInputParameters = _GetParameters(task.InputData);
			FreshetRescueOperationsResult = task.Result;
			RescueOperations =
				FreshetRescueOperationsResult.Operations.Select(operation =>
					new OperationInfo(operation)
				).ToList();

			if(FreshetRescueOperationsResult.EvacuationOperation != null) {
				// Each transportation suboperation of the evacuation becomes a route, and its
				// water and land legs are the first nested transport suboperations whose names
				// contain the "по воде" or "по суше" marker. When EvacuationOperation is null,
				// routes, groups and TotalDistributed keep their earlier values.
				EvacuationRoutes =
					FreshetRescueOperationsResult.EvacuationOperation.Suboperations.OfType<TransportationOperation>()
					.Select(routeOperation =>
						new EvacuationRouteInfo() {
							Operation = routeOperation,
							WaterPart = routeOperation.Suboperations.OfType<TransportationOperation>().FirstOrDefault(
								suboperation => suboperation.Name.Contains("по воде")
							),
							LandPart = routeOperation.Suboperations.OfType<TransportationOperation>().FirstOrDefault(
								suboperation => suboperation.Name.Contains("по суше")
							),
						}
					).ToArray();
			}
			// Forces and equipment of all rescue operations are merged by type name with amounts
			// summed, so entries of one squad with 2 and 3 become a single SquadInfo of 5.
			// Non-squad types are removed only after grouping, by the first entry's type.
			RescueSquads =
				FreshetRescueOperationsResult.Operations.SelectMany(operation => operation.ForcesAndEquipment)
				.Cast<ResourceAmount>()
				.GroupBy(resourceAmount => resourceAmount.Type.Name)
				.Select(group => new ResourceAmount { Type = group.First().Type, Amount = group.Sum(resourceAmount => resourceAmount.Amount) })
				.Where(resourceAmount => resourceAmount.Type is SquadType)
				.Select(resourceAmount =>
					new SquadInfo() {
						Type = (SquadType)resourceAmount.Type,
						Amount = resourceAmount.Amount
					}
				).ToArray();

			if(EvacuationRoutes != null) {
				// Each group's TotalEvacuees therefore covers everyone leaving that source.
				EvacuationRouteGroups =
					EvacuationRoutes.GroupBy(route => route.Operation.Source)
					.Select(group => new EvacuationRouteGroup(group.Key, group))
					.ToArray();
				// Only routes with an amount contribute, so amounts 100, null and 40 give 140.
				TotalDistributed =
					EvacuationRoutes.Where(e => e.Operation.Amount.HasValue)
					.Sum(e => e.Operation.Amount.Value);
			}
		}

		public void SetFloodedLocalities(IEnumerable<PopulatedLocalityInfo> floodedLocalities) {
			FloodedLocalities = floodedLocalities.ToArray();
		}

		public void SetFloodedBuildings(IEnumerable<FloodedBuildingInfo> floodedBuildings) {
			FloodedBuildings = floodedBuildings.ToArray();
		}

		public void SetFloodedMplObjects(IEnumerable<ObjectOfInterestInfo> floodedMlpObjects) {
		}

		public void SetNumEvacuees(int numEvecuees) {
			NumEvacuees = numEvecuees;
		}

		public override void PrepareMapSnapshot(Guid id) {
			// When no snapshot with the accident-zone name is configured, MapImage keeps its
			// earlier value.
			MapSnapshot mapSnapshot = CommonSettings.Instance.ReportSettings.FreshetReport.GetMapSnapshot(ACCIDENT_ZONE_MAP_SMAPSHOT_NAME);
			if(mapSnapshot == null)
				return;

			MapImage = PrepareImage(new List<string> { Task.Result.FloodZoneWkt }, Task.Result.CoordSystemCode, id, mapSnapshot);
		}

		public void PrepareWarningZoneImage(Guid id) {
			MapSnapshot mapSnapshot = CommonSettings.Instance.ReportSettings.FreshetReport.GetMapSnapshot(WARNING_ZONE_MAP_SMAPSHOT_NAME);
			if(mapSnapshot == null)
				return;

			// Draws the same flood-zone geometry as the main map into WarningZoneImage, using the
			// warning-zone snapshot.
			WarningZoneImage = PrepareImage(new[] { Task.Result.FloodZoneWkt }, Task.Result.CoordSystemCode, id, mapSnapshot);
		}

		/// <summary>
		/// Turns an object's public properties into described parameters by reflection. Strings are
		/// kept even though string is IEnumerable, other collections are skipped, and entries whose
		/// Description is null are dropped.
		/// </summary>
		private List<ParameterInfo> _GetParameters(object obj) {
			return
				obj.GetType().GetProperties()
				.Where(property => property.PropertyType == typeof(string) || !typeof(IEnumerable).IsAssignableFrom(property.PropertyType))
				.Select(property => new ParameterInfo(ReflectionHelper.GetPropertyDescription(property), property.GetValue(obj)))
				.Where(parameterInfo => parameterInfo.Description != null)
				.ToList();
		}

	}
}
