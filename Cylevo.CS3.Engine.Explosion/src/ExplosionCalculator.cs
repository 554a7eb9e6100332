/*
 * Turns a blast-wave model into zone results for one explosion. A caller's wave function is
 * sampled at growing distances from the epicentre until overpressure falls to a threshold, and the
 * sample list is then handed to the private CreateResult. That method runs a series of damage
 * calculators on the shared samples. After each one, it picks the sample nearest to a target
 * probability or overpressure to set zone radii, and every zone is placed at the epicentre
 * converted to the output coordinate system. Rubble, an emergency circle and casualties are
 * derived last from the assembled result.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Engine.Common.Helpers;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.Explosion;
using Cylevo.InterMap.Geometry;

namespace Cylevo.CS3.Engine.Explosion
{
    public static class ExplosionCalculator
    {
        /// <summary>
        /// Stopping threshold for sampling: the loop stops after the first sample whose
        /// overpressure is not above this value, so that sample is still kept.
        /// </summary>
        private const double MIN_OVERPRESSURE = 1000.0;

        /// <summary>
        /// Finds the radius at which the wave's current ExtendedValue reaches a given percent. The
        /// zone takes the chosen sample's distance, overpressure and impulse, and its Wkt is only
        /// the epicentre point. Without a matching sample the zone is marked empty with a fixed
        /// message.
        /// </summary>
        private static ExplosionProbabilityZone createProbabilityZone(IEnumerable<WaveValue> wave, string title, string group, double probability, ExplosionInputData inputData, IGeoService geoService)
        {
            var pZone = new ExplosionProbabilityZone { Title = title, Value = probability, CoordSystemCode = inputData.OutputCoordSystemCode, Group = group };

            // ExtendedValue is compared in percent. A zone is built only if some non-empty sample
            // exceeds probability minus 2; the closest sample is then taken from those within 2
            // of probability. Example: for 50%, samples between 48 and 52 qualify, and 49.5
            // beats 47 and 53.
            var minPrZone = (wave.Count(v => (!v.IsEmpty && (v.ExtendedValue > probability - 2.0))) > 0
                                ? wave.Where(v => !v.IsEmpty).Where(v => (v.ExtendedValue > probability - 2.0 && v.ExtendedValue < probability + 2.0)).MinItem(v => Math.Abs(v.ExtendedValue - probability))
                                : null);

            if (minPrZone != null)
            {
                pZone.Radius = minPrZone.Distance;
                pZone.Overpressure = minPrZone.Overpressure;
                pZone.WaveImpulse = minPrZone.WaveImpulse;
                pZone.Wkt = PrimitiveFactory.Point(geoService.Transform(new PointF((float)inputData.Longitude, (float)inputData.Latitude), inputData.InputCoordSystemCode, inputData.OutputCoordSystemCode)).ToWkt();
            }
            else
            {
                pZone.IsEmpty = true;
                pZone.Comments = "Невозможно выполнить расчёт в соответствии с выбранной методикой";
            }

            return pZone;
        }

        /// <summary>
        /// Builds a distance band for a probability range given in fractions. The distance found
        /// for LowerLimit is stored as Range.UpperLimit and the one for UpperLimit as
        /// Range.LowerLimit, so the band reads from near to far. Example: for 0.5 to 0.99, the 99%
        /// sample's distance becomes the inner edge and the 50% sample's distance the outer edge.
        /// </summary>
        private static RangeZone createDamageZone(IEnumerable<WaveValue> wave, string title, Range probabilityRange, ExplosionInputData inputData, IGeoService geoService)
        {
            var dZone = new RangeZone { Title = title, Range = new Range(), CoordSystemCode = inputData.OutputCoordSystemCode };

            var radiusLow = 0.0;
            var radiusHigh = 0.0;

            WaveValue minPrZone = null;
            // An infinite lower limit, as in the safe-distance entry, skips the search and leaves
            // the outer distance at 0. Limits are scaled by 100 to match ExtendedValue percent.
            // Candidates here are any samples below limit plus 2, and the closest one wins.
            if (!double.IsNegativeInfinity(probabilityRange.LowerLimit) && wave.Count(v => (!v.IsEmpty && (v.ExtendedValue > probabilityRange.LowerLimit * 100.0 - 2.0))) > 0)
            {
                minPrZone = wave.Where(v => !v.IsEmpty).Where(v => (v.ExtendedValue < probabilityRange.LowerLimit * 100.0 + 2.0)).MinItem(v => Math.Abs(v.ExtendedValue - probabilityRange.LowerLimit * 100.0));
            }

            if (minPrZone != null)
            {
                dZone.Range.UpperLimit = minPrZone.Distance;
                radiusLow = minPrZone.Distance;
            }

            minPrZone = null;
            // Same search for the upper limit; an infinite upper limit, as in the lethal entry,
            // leaves the inner distance at 0.
            if (!double.IsPositiveInfinity(probabilityRange.UpperLimit) && wave.Count(v => (!v.IsEmpty && (v.ExtendedValue > probabilityRange.UpperLimit * 100.0 - 2.0))) > 0)
            {
                minPrZone = wave.Where(v => !v.IsEmpty).Where(v => (v.ExtendedValue < probabilityRange.UpperLimit * 100.0 + 2.0)).MinItem(v => Math.Abs(v.ExtendedValue - probabilityRange.UpperLimit * 100.0));
            }

            if (minPrZone != null)
            {
                dZone.Range.LowerLimit = minPrZone.Distance;
                radiusHigh = minPrZone.Distance;
            }

            Primitive interZone = null;
            // With at least one radius found, the zone is a circle of the larger radius around the
            // epicentre in the output system. When both are found, the smaller circle's ring is
            // added as a second part, so the shape carries the inner boundary too. With neither,
            // only the epicentre point is written.
            if (Math.Max(radiusLow, radiusHigh) > 0.0)
            {
                interZone = new Primitive(GeometryType.Multipolygon, 0);
                interZone = PrimitiveFactory.Circle(geoService.Transform(new PointF((float)inputData.Longitude, (float)inputData.Latitude), inputData.InputCoordSystemCode, inputData.OutputCoordSystemCode), (float)Math.Max(radiusLow, radiusHigh), 0.01f, GeometryType.Multipolygon);
                if (Math.Min(radiusLow, radiusHigh) > 0.0)
                {
                    var points = PrimitiveFactory.Circle(geoService.Transform(new PointF((float)inputData.Longitude, (float)inputData.Latitude), inputData.InputCoordSystemCode, inputData.OutputCoordSystemCode), (float)Math.Min(radiusLow, radiusHigh), 0.01f, GeometryType.Multipolygon)[0].Points;
                    interZone.AddPart(new Part(points));
                }
            }
            else
            {
                interZone = PrimitiveFactory.Point(geoService.Transform(new PointF((float)inputData.Longitude, (float)inputData.Latitude), inputData.InputCoordSystemCode, inputData.OutputCoordSystemCode));
            }

            dZone.Wkt = interZone.ToWkt();

            return dZone;
        }

		/// <summary>
		/// Samples the wave at minCalculationRadius (or one step), then one step further each time:
		/// with a step of 10 and no minimum, radii 10, 20, 30 and so on. The context is passed
		/// unchanged to every call. At least one sample is always taken. The step must be positive
		/// and overpressure must eventually drop to MIN_OVERPRESSURE, or the loop does not end.
		/// </summary>
		public static ExplosionResult CreateResult(Func<double, dynamic, WaveValue> waveCalculator, dynamic context, ExplosionInputData inputData, IGeoService geoService, double? minCalculationRadius = null)
        {
            var wave = new List<WaveValue>();

            WaveValue w;
            var calculationRadius = minCalculationRadius ?? inputData.CalculationRadiusStep;
			do
			{
				w = waveCalculator(calculationRadius, context);
                wave.Add(w);

				calculationRadius += inputData.CalculationRadiusStep;
            }
            while (w.Overpressure > MIN_OVERPRESSURE);

            return CreateResult(wave, inputData, geoService);
        }

		/// <summary>
		/// Same sampling as the overload above, for wave functions that need no context.
		/// </summary>
		public static ExplosionResult CreateResult(Func<double, WaveValue> waveCalculator, ExplosionInputData inputData, IGeoService geoService, double? minCalculationRadius = null)
		{
			var wave = new List<WaveValue>();

			WaveValue w;
			var calculationRadius = minCalculationRadius ?? inputData.CalculationRadiusStep;
			do
			{
				w = waveCalculator(calculationRadius);
				wave.Add(w);

				calculationRadius += inputData.CalculationRadiusStep;
			}
			while (w.Overpressure > MIN_OVERPRESSURE);

			return CreateResult(wave, inputData, geoService);
		}

		/// <summary>
		/// Builds every zone group from the same sample list and returns one result in the output
		/// coordinate system.
		/// </summary>
		private static ExplosionResult CreateResult(List<WaveValue> wave, ExplosionInputData inputData, IGeoService geoService)
        {
            var result = new ExplosionResult {CoordSystemCode = inputData.OutputCoordSystemCode};

            // Zone builders read ExtendedValue from the shared wave list, so each calculator's
            // Calculate runs on it just before its own zones are built. The damage-range zones
            // below come after the medium-building calculator and before the destruction one.
            var ctuz = new HumanContusionDamageCalculator();
            ctuz.Calculate(wave);
            // prob takes 90, 50 and 10, giving three zones per group; the next value, -30, ends
            // the loop.
            for (var prob = 90.0; prob >= 10d; prob -= 40d)
            {
                var title = string.Format("Зона {0}%-ной вероятности контузии человека на открытой местности", prob);
                var prZone = createProbabilityZone(wave, title, "Контузия человека ударной волной взрыва", prob, inputData, geoService);
                result.HumanDamageProbabilityZones.Add(prZone);
            }

            var tymp = new HumanTympanumDamageCalculator();
            tymp.Calculate(wave);
            for (var prob = 90.0; prob >= 10d; prob -= 40d)
            {
                var title = string.Format("Зона {0}%-ной вероятности разрыва барабанных перепонок человека на открытой местности", prob);
                var prZone = createProbabilityZone(wave, title, "Разрыв барабанных перепонок", prob, inputData, geoService);
                result.HumanDamageProbabilityZones.Add(prZone);
            }

            var impulse = new HumanBodyImpactDamageCalculator();
            impulse.Calculate(wave);
            for (var prob = 90.0; prob >= 10d; prob -= 40d)
            {
                var title = string.Format("Зона {0}%-ной вероятности отбрасывания тела на открытой местности", prob);
                var prZone = createProbabilityZone(wave, title, "Отбрасывание тела ударной волной взрыва", prob, inputData, geoService);
                result.HumanDamageProbabilityZones.Add(prZone);
            }

            var med = new MediumBuildingDamageCalculator();
            med.Calculate(wave);
            for (var prob = 90.0; prob >= 10d; prob -= 40d)
            {
                var title = string.Format("Зона {0}% вероятности среднего повреждения промышленных зданий", prob);
                result.DefeatZones.Add(createProbabilityZone(wave, title, "Средние повреждения промышленных зданий", prob, inputData, geoService));
            }

            // Ranges are probability fractions. The lethal entry has no upper bound and the
            // safe-distance entry no lower bound, which createDamageZone treats as missing edges
            // of the band.
            IDictionary<string, Range> damageRanges = new Dictionary<string, Range>();
            damageRanges.Add("Смертельные поражения", new Range(0.99d, double.PositiveInfinity, false, false));
            damageRanges.Add("Тяжёлые поражения", new Range(0.5d, 0.99d, false, true));
            damageRanges.Add("Средние поражения", new Range(0.33d, 0.5d, false, true));
            damageRanges.Add("Лёгкие поражения", new Range(0.01d, 0.33, false, true));
            damageRanges.Add("Безопасное расстояние", new Range(double.NegativeInfinity, 0.01, false, true));

            foreach (var pair in damageRanges)
            {
                var title = pair.Key;
                var dZone = createDamageZone(wave, title, pair.Value, inputData, geoService);
                if (dZone != null)
                {
                    result.DangerZones.Add(dZone);
                }
            }

            var des = new BuildingDestuctionProbabilityCalculator();
            des.Calculate(wave);
            for (var prob = 90.0; prob >= 10d; prob -= 40d)
            {
                var title = string.Format("Зона {0}% вероятности полного разрушения промышленных зданий", prob);
                result.DefeatZones.Add(createProbabilityZone(wave, title, "Полное разрушение промышленных зданий", prob, inputData, geoService));
            }

            {
                // Reference zones are matched on overpressure rather than on probability, so they
                // do not depend on which calculator ran last.
                var zones = new ExplosionZonesProvider();
                foreach (var zoneName in zones.GetNames())
                {
                    var damageZone = zones.GetObject(zoneName);

                    var pZone = new ExplosionZone { Title = zoneName, CoordSystemCode = inputData.OutputCoordSystemCode };

                    // A sample qualifies if its overpressure is within 5% of the reference, and
                    // the closest one wins. Example: for a reference of 10000, 9600 (4% off)
                    // qualifies and 9400 (6% off) does not. The stored Overpressure is the
                    // reference value, not the sample's.
                    var minPrZone = wave.Where(v => !v.IsEmpty).Where(v => Math.Abs(v.Overpressure - damageZone.Overpressure) * 100 / damageZone.Overpressure < 5).MinItem(v => Math.Abs(v.Overpressure - damageZone.Overpressure));
                    if (minPrZone != null)
                    {
                        pZone.Radius = minPrZone.Distance;
                        pZone.Overpressure = damageZone.Overpressure;
                        pZone.WaveImpulse = minPrZone.WaveImpulse;
                        var point = PrimitiveFactory.Point(geoService.Transform(new PointF((float)inputData.Longitude, (float)inputData.Latitude), inputData.InputCoordSystemCode, inputData.OutputCoordSystemCode));
                        pZone.Wkt = point.ToWkt();
                    }
                    else
                    {
                        pZone.IsEmpty = true;
                        pZone.Comments = "Невозможно выполнить расчёт в соответствии с выбранной методикой";
                    }

                    result.ExplosionZones.Add(pZone);
                }
            }

            {
                var scale = new BuildingDamageScale();

                foreach (var itemName in scale.GetNames())
                {
                    var buildingDamageScaleRange = scale.GetObject(itemName);

                    var buildingZone = new BuildingDamageZone
                    {
                        Title = itemName,
                        CoordSystemCode = inputData.OutputCoordSystemCode,
                        DestructionDegree = buildingDamageScaleRange.DestructionDegree
                    };

                    // Same 5% overpressure match as for the explosion zones, against the scale
                    // entry's overpressure.
                    var minPrZone = wave.Where(v => !v.IsEmpty).Where(v => Math.Abs(v.Overpressure - buildingDamageScaleRange.Overpressure) * 100 / buildingDamageScaleRange.Overpressure < 5).MinItem(v => Math.Abs(v.Overpressure - buildingDamageScaleRange.Overpressure));
                    if (minPrZone != null)
                    {
                        buildingZone.Radius = minPrZone.Distance;
                        buildingZone.Overpressure = buildingDamageScaleRange.Overpressure;
                        buildingZone.WaveImpulse = minPrZone.WaveImpulse;
                        var point = PrimitiveFactory.Point(geoService.Transform(new PointF((float)inputData.Longitude, (float)inputData.Latitude), inputData.InputCoordSystemCode, inputData.OutputCoordSystemCode));
                        buildingZone.Wkt = point.ToWkt();
                    }
                    else
                    {
                        buildingZone.IsEmpty = true;
                        buildingZone.Comments = "Невозможно выполнить расчёт в соответствии с выбранной методикой";
                    }

                    result.BuildingDamageZones.Add(buildingZone);
                }

                // Receives the whole result built so far, so this call stays after the building
                // zones are added.
                result.RubblesData = TotalRubbleVolumeCalculator.Calculate(result, geoService);

                // The emergency radius is the largest non-empty defeat-zone radius, widened to the
                // largest non-empty explosion-zone radius when that is larger. With no non-empty
                // defeat zone, no emergency zone is made even if explosion zones exist.
                var maxDefeatZone = result.DefeatZones.Where(z => !z.IsEmpty).OrderByDescending(z => z.Radius).FirstOrDefault();
                var maxDangerZone = result.ExplosionZones.Where(z => !z.IsEmpty).OrderByDescending(z => z.Radius).FirstOrDefault();

				var emergencyZone = maxDefeatZone != null ? CreateCircleZone(geoService, inputData, maxDefeatZone.Radius) : null;
	            if (maxDangerZone != null && emergencyZone != null && maxDangerZone.Radius > emergencyZone.Radius)
	            {
					emergencyZone = CreateCircleZone(geoService, inputData, maxDangerZone.Radius);
	            }

				if (emergencyZone != null)
				{
					result.EmergencyZoneWkt = emergencyZone.Wkt;
					result.CoordSystemCode = inputData.OutputCoordSystemCode;
				}

                // Called last, with the complete result including the emergency zone.
                result.AccidentZonePopulations = CasualtiesCalculator.Calculate(result, geoService, inputData.ExplosionDateTime);

                return result;
            }
        }

	    /// <summary>
	    /// Builds the circle in the default coordinate system from settings, so the radius is taken
	    /// in that system's units, then transforms the polygon to the output system. The other
	    /// circles in this class are drawn directly in the output system.
	    /// </summary>
	    private static ExplosionZone CreateCircleZone(IGeoService geoService, ExplosionInputData inputData, double radius)
	    {
		    var defaultCoordSystem = CommonSettings.Instance.DefaultCS;

		    var circle = PrimitiveFactory.Circle(geoService.Transform(new PointF((float) inputData.Longitude, (float) inputData.Latitude), inputData.InputCoordSystemCode, defaultCoordSystem), (float) radius, 0.1f, GeometryType.Multipolygon);
		    circle = geoService.Transform(circle, defaultCoordSystem, inputData.OutputCoordSystemCode);
		    var zone = new ExplosionZone();
		    zone.Wkt = circle.ToWkt();
		    zone.Radius = radius;
		    zone.CoordSystemCode = inputData.OutputCoordSystemCode;

		    return zone;
	    }
    }
}
