/*
 * Estimates how a chemical spill spreads down a river. It validates the task, projects the spill
 * point and looks up the substance and the nearest river. It then walks the river's water gauges
 * in order of their along-river distance from the spill. At each gauge it adds the travel time for
 * the segment from the previous point and derives the peak concentration, plus how long the water
 * stays above 10× and 100× the maximum permissible concentration. Finally it buffers the river
 * path up to the last gauge reached into an emergency zone, converts it back to the input
 * coordinate system as WKT and collects affected settlements.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Engine.Common.Calculators;
using Cylevo.CS3.Engine.Common.Helpers;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.Common.DataAnnotation;
using Cylevo.CS3.Model.WaterSourcePollution;
using Cylevo.CS3.Source.WaterSourcePollution;
using Cylevo.InterMap.Geometry;

namespace Cylevo.CS3.Engine.WaterSourcePollution
{
	public static class WaterSourcePollutionModule
	{
		/// <summary>
		/// Mutates the task in place: it may fill in a default roughness name, and it replaces
		/// Result. If it throws for a missing substance or river, that happens before Result is
		/// replaced.
		/// </summary>
		public static async Task Calculate(this WaterSourcePollutionTask task, IGeoProvider geoProvider,
			IObjectProvider<ChemicalAgent> chemicalAgentProvider, IFactorsProvider factorsProvider)
		{
			task.Validate(true);

			// The default name must match a key known to the factors provider, because
			// GetRoughnessFactorValue does a dictionary lookup by name.
			if (string.IsNullOrEmpty(task.InputData.RoughnessFactorName))
			{
				Trace.WriteLine("В связи с отсутствием в исходных данных значения для параметра \"Шероховатость русла\" принято значение по умолчанию - реки в благоприятных условиях течения");
				task.InputData.RoughnessFactorName = "Реки в благоприятных условиях течения";
			}

			var accidentLocation = geoProvider.ConvertToProjection(
				new PointF((float) task.InputData.Longitude, (float) task.InputData.Latitude),
				task.InputData.CoordSystemCode);

			// A null result from the provider is treated as fatal rather than falling back to
			// defaults.
			var chemicalCharacteristics = chemicalAgentProvider.GetObject(task.InputData.ChemicalAgentName);
			if (chemicalCharacteristics == null)
				throw new Exception(string.Format("Не найдены параметры для вещества '{0}'.",
					task.InputData.ChemicalAgentName));

			var river =
				await
					geoProvider.SearchRiver(accidentLocation);
			if (river.IsEmpty)
				throw new Exception(string.Format("Река рядом с точкой сброса ({0};{1}) в слое '{2}' не найдена.",
					task.InputData.Longitude, task.InputData.Latitude,
					CommonSettings.Instance.TaskSettings.WaterPollutionTask.RiverLayerName));

			var waterGauges =
				geoProvider.SearchWaterGauges(river, task.InputData.WaterGauges).ToArray();

			task.Result = new WaterSourcePollutionResult();

			// teTime is the emission duration in hours. te starts as the given concentration and
			// is replaced by a density-derived value for a pure substance.
			double teTime = task.InputData.EmissionsDuration.TotalHours, //часов
				te = task.InputData.Concentration;

			if (task.InputData.IsPureSubstance)
				te = WaterSourcePollutionCalculator.Са(chemicalCharacteristics.Density);

			// An evaporation factor is chosen only for substances boiling below 0, banded by water
			// temperature: below 5 uses factor 0, above 15 uses factor 20, and 5 to 15 inclusive
			// uses factor 10. For example, 10 degrees selects EvaporationFactor10; when nothing is
			// selected, 1 is used.
			double? эi = null;
			if (chemicalCharacteristics.BoilingTemperature < 0)
				if (task.InputData.Temperature < 5)
					эi = chemicalCharacteristics.EvaporationFactor0;
				else if (task.InputData.Temperature > 15)
					эi = chemicalCharacteristics.EvaporationFactor20;
				else
					эi = chemicalCharacteristics.EvaporationFactor10;

			if (эi == null)
				эi = 1;

			double q = WaterSourcePollutionCalculator.q(task.InputData.Volume, эi.Value, teTime);

			//Расчёт значимых величин
			double? lambda = null;
			// The self-purification bands differ from the evaporation bands: above 15 uses factor
			// 15, below 10 uses factor 10, and 10 to 15 inclusive uses the 10_15 factor.
			if (task.InputData.Temperature > 15)
				lambda = chemicalCharacteristics.SelfPurificationRateFactor15;
			else if (task.InputData.Temperature < 10)
				lambda = chemicalCharacteristics.SelfPurificationRateFactor10;
			else
				lambda = chemicalCharacteristics.SelfPurificationRateFactor10_15;

			var roughnessFactor = factorsProvider.GetRoughnessFactorValue(task.InputData.RoughnessFactorName);

			var currentLocation = accidentLocation;

			// Distance is the full along-river length from the spill to each gauge. It is used
			// both for ordering and for the mixing-factor lookup. The query is deferred, so
			// projection and ordering run when the loop starts.
			var waterGaugesWithDistance = waterGauges.Select(
				g =>
					new
					{
						WaterGauge = g,
						Distance =
							AreaOp.GetLineLength(PrimitiveHelper.Subline(river, accidentLocation,
								geoProvider.ConvertToProjection(new PointF((float) g.Longitude, (float) g.Latitude),
									g.CoordSystemCode)))
					}).OrderBy(g => g.Distance);

			// prevLocation and tTime carry across iterations, so each segment spans only
			// consecutive gauges and travel time accumulates downstream.
			var prevLocation = accidentLocation;
			double tTime = 0; //часов
			foreach (var waterGaugeWithDistance in waterGaugesWithDistance)
			{
				//Если пользователь установил, что его интересует не все время поступления загрязняющего вещества,
				//а лишь некоторое время, то расчёты прекращаются.
				if (task.InputData.PredictionDateTime != null)
				{
					// The check uses the travel time accumulated before this gauge. With a 5 h
					// window and arrivals at 3, 6 and 8 h, the first two gauges are computed and
					// the loop stops before the third.
					var passedTime = TimeSpan.FromHours(tTime);
					if (passedTime > task.InputData.PredictionDateTime - task.InputData.AccidentDateTime)
						break;
				}

				var gauge = waterGaugeWithDistance.WaterGauge;
				currentLocation =
					geoProvider.ConvertToProjection(new PointF((float) gauge.Longitude, (float) gauge.Latitude),
						gauge.CoordSystemCode);

				// The segment length is divided by 1000 to get kilometres, as the calculator
				// expects.
				double l = AreaOp.GetLineLength(PrimitiveHelper.Subline(river, prevLocation, currentLocation)) / 1000; //км

				prevLocation = currentLocation;

				double uGauge = WaterSourcePollutionCalculator.Q(gauge.Velocity, gauge.Width, gauge.Depth);
				// Travel time over this segment uses this gauge's velocity, and the result is
				// added to the running total.
				tTime += WaterSourcePollutionCalculator.tд(l, gauge.Velocity); //часов
				double tMax = WaterSourcePollutionCalculator.tmах(tTime, teTime); //часов
				// The mixing factor is keyed by the total distance from the spill, not the segment
				// length, and by this gauge's uGauge value.
				double rate = factorsProvider.GetMixingFactor(waterGaugeWithDistance.Distance, uGauge);
				double qProp = WaterSourcePollutionCalculator.J(q, rate, uGauge);
				double dPrime = WaterSourcePollutionCalculator.Z(task.InputData.IsFrost
					? factorsProvider.GetIceLongitudinalDispersionFactorValue(gauge.Depth, roughnessFactor)
					: factorsProvider.GetChannelLongitudinalDispersionFactorValue(gauge.Depth, roughnessFactor), tMax,
					gauge.Velocity, teTime);
				double qPropMax = WaterSourcePollutionCalculator.Q_2(dPrime, tMax, teTime);
				// Decay is skipped (factor 1) for conservative substances or when no
				// self-purification factor is available.
				double b = chemicalCharacteristics.IsConservative || lambda == null
					? 1
					: WaterSourcePollutionCalculator.e(lambda.Value, tTime);
				double cMax = WaterSourcePollutionCalculator.Сmах(te, qProp, qPropMax, b);
				var waterGaugeResult = new WaterGaugeResult();
				// Threshold durations are set only when the peak exceeds the threshold; otherwise
				// they keep their defaults.
				if (cMax > 10*chemicalCharacteristics.MaximumPermissibleConcentration)
					waterGaugeResult.HighConcentrationPassingDuration =
						TimeSpan.FromHours(WaterSourcePollutionCalculator.Dtз(teTime, dPrime,
							10*chemicalCharacteristics.MaximumPermissibleConcentration, cMax));

				if (cMax > 100*chemicalCharacteristics.MaximumPermissibleConcentration)
					waterGaugeResult.ExtremelyHighConcentrationPassingDuration =
						TimeSpan.FromHours(WaterSourcePollutionCalculator.Dtз(teTime, dPrime,
							100*chemicalCharacteristics.MaximumPermissibleConcentration, cMax));
				waterGaugeResult.Distance = waterGaugeWithDistance.Distance;
				waterGaugeResult.PollutionReachTime = TimeSpan.FromHours(tMax);
				waterGaugeResult.MaximumConcentration = cMax;
				waterGaugeResult.Latitude = gauge.Latitude;
				waterGaugeResult.Longitude = gauge.Longitude;
				waterGaugeResult.CoordSystemCode = gauge.CoordSystemCode;
				task.Result.WaterGauges.Add(waterGaugeResult);
			}

			// If no gauge was processed, currentLocation is still the spill point, so the subline
			// runs from that point to itself.
			var traversingPath = PrimitiveHelper.Subline(river, accidentLocation, currentLocation);

			var emergencyZone = PrimitiveOp.Buffer(traversingPath,
				(float) CommonSettings.Instance.TaskSettings.WaterPollutionTask.EmergencyZoneRadius, 72);

			task.Result.TraversingPathWkt = geoProvider.ConvertFromProjection(traversingPath, task.InputData.CoordSystemCode).ToWkt();
			task.Result.EmergencyZoneWkt = geoProvider.ConvertFromProjection(emergencyZone, task.InputData.CoordSystemCode).ToWkt();
			task.Result.CoordSystemCode = task.InputData.CoordSystemCode;
			task.Result.AffectedObjects = AffectedObjectsCalculator.Calculate(geoProvider,
				CommonSettings.Instance.TaskSettings.WaterPollutionTask.SettlementLayerName, null, task.Result.EmergencyZoneWkt, task.Result.CoordSystemCode,
					task.InputData.AccidentDateTime).ToArray();
			// IsResult is set only after every step above has succeeded.
			task.IsResult = true;
		}
	}
}
