/*
 * Turns thermal-radiation samples of a fire into map zones. Each distance-based CreateResult
 * overload calls a caller-supplied calculator at radii from CalculationRadiusStep up to a limit.
 * For every material and people category it then takes the sample whose intensity lies within 5%
 * of that category's threshold and draws a circle of that radius around the spill point: input
 * coordinates go to the default system, the shape is built there and converted to the output
 * system as WKT. Probability zones are matched the same way after
 * DefeatPeopleProbabilityCalculator.Calculate has run over the samples. The later overloads add a
 * second pass bounded by the 4 kW/m² safe zone, a 100% zone equal to the spill circle, population
 * lookups inside the safe zone and, in the last one, wind-oriented two-sector shapes built from
 * back-side values.
 */
namespace Cylevo.CS3.Engine.Fire
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;

    using Cylevo.CS3.Configurations;
    using Cylevo.CS3.Engine.Common.Helpers;
    using Cylevo.CS3.Engine.Common.Services;
    using Cylevo.CS3.Model.Common;
    using Cylevo.CS3.Model.Fire;
    using Cylevo.InterMap;
    using Cylevo.InterMap.Geometry;

    public static class FireCalculator
    {
        #region Constants

        /// <summary>
        /// Target intensity for the safe zone. The safe-zone titles give it as 4 kW/m², so it is
        /// compared against sample intensities in that unit.
        /// </summary>
        private const double SAFE_THERMINAL_RADIATION_VALUE = 4;

        #endregion

        #region Static methods

        /// <summary>
        /// Builds one threshold zone. It finds the sample whose intensity matches
        /// thermalRadiationIntensity and uses that sample's distance as the circle radius. It does
        /// not interpolate between samples, so the radius is always one of the sampled distances.
        /// With no match it returns a zone flagged IsEmpty, with a message and no geometry.
        /// </summary>
        private static FireZone createFireZone(IEnumerable<ThermalRadiationValue> thermalRadiation,
                                               string title, 
                                               double thermalRadiationIntensity, 
                                               FireInputData inputData,
                                               IGeoService geoService)
        {
            var zone = new FireZone() { Title          = title,
                                        CoordSystemCode = inputData.OutputCoordSystemCode };
            var defaultCS = CommonSettings.Instance.DefaultCS;
            // A sample qualifies when its deviation is under 5% of the target, and MinItem is
            // keyed on the absolute deviation among those. For example, with a target of 10, a
            // sample of 10.4 gives 0.4*100/10 = 4 and qualifies, while 10.6 gives 6 and does not.
            // With a target of 0 the ratio is NaN or infinite, so nothing qualifies and the zone
            // comes out empty.
            var distance = thermalRadiation.Where(v => v.IsEmpty == false)
                                           .Where(v => (Math.Abs(v.ThermalRadiationIntensity - thermalRadiationIntensity) * 100) / 
                                                        thermalRadiationIntensity < 5)
                                           .MinItem(v => Math.Abs(v.ThermalRadiationIntensity - thermalRadiationIntensity));
            if (distance != null)
            {
                // Radius is in the units of Distance as passed to the wave calculator. The same
                // number is used directly as the circle radius in the default coordinate system.
                zone.Radius = distance.Distance;
                zone.ThermalRadiationIntensity = thermalRadiationIntensity;
                // The centre is converted from the input system to the default system before the
                // circle is drawn, so the radius is applied in default-system units. The 0.1f
                // argument and the MultiPolygon type are the same for every circle in this class.
                var primitive = PrimitiveFactory.Circle(geoService.Transform(new PointF((float)inputData.Longitude,
                                                                                        (float)inputData.Latitude),
                                                                             inputData.InputCoordSystemCode,
                                                                             defaultCS),
                                                        (float)zone.Radius, 
                                                        0.1f, 
                                                        GeometryType.MultiPolygon);
                // Only after the shape is built is it converted to the output system, so Wkt and
                // CoordSystemCode agree.
                primitive = geoService.Transform(primitive, defaultCS, inputData.OutputCoordSystemCode);
                zone.Wkt = primitive.ToWkt();
            }
            else
            {
                zone.IsEmpty = true;
                zone.Comments = "Для данного теплового излучения расчет не возможен";
            }

            return zone;
        }

        /// <summary>
        /// Works like createFireZone but matches on a damage probability in percent instead of an
        /// intensity. The zone records the intensity of the matched sample rather than a target
        /// value.
        /// </summary>
        private static FireProbabilityZone createProbabilityZone(IEnumerable<ThermalRadiationValue> thermalRadiation,
                                                                 double probability,
                                                                 FireInputData inputData,
                                                                 IGeoService geoService)
        {
            var zone = new FireProbabilityZone() { Title           = string.Format("Зона {0}% вероятности поражения человека", probability),
                                                   Value           = probability,
                                                   CoordSystemCode = inputData.OutputCoordSystemCode };
            // The probability is read from ExtendedValue. Callers run
            // DefeatPeopleProbabilityCalculator.Calculate over the list before calling this. The
            // 5% tolerance is relative, so it narrows for low probabilities: 90 accepts 85.5–94.5,
            // while 10 accepts only 9.5–10.5.
            var distance = thermalRadiation.Where(v => v.IsEmpty == false)
                                           .Where(v => (Math.Abs(v.ExtendedValue - probability) * 100) / probability < 5)
                                           .MinItem(v => Math.Abs(v.ExtendedValue - probability));
            if (distance != null)
            {
                zone.Radius                     = distance.Distance;
                // The intensity comes from the matched sample, so it shows what radiation level
                // corresponds to that probability at that distance.
                zone.ThermalRadiationIntensity  = distance.ThermalRadiationIntensity;
                var defaultCS = CommonSettings.Instance.DefaultCS;
                var primitive = PrimitiveFactory.Circle(geoService.Transform(new PointF((float)inputData.Longitude,
                                                                                        (float)inputData.Latitude),
                                                                             inputData.InputCoordSystemCode,
                                                                             defaultCS),
                                                        (float)zone.Radius,
                                                        0.1f,
                                                        GeometryType.MultiPolygon);
                primitive = geoService.Transform(primitive, defaultCS, inputData.OutputCoordSystemCode);
                zone.Wkt = primitive.ToWkt();
            }
            else
            {
                zone.IsEmpty = true;
                zone.Comments = "Для вероятности расчет невозможен.";
            }

            return zone;
        }

        /// <summary>
        /// Single-pass variant. One set of samples serves the material zones, the people zones and
        /// nine probability zones (90% down to 10%). The largest non-empty people zone is then
        /// copied as the emergency zone.
        /// </summary>
        public static FireResult CreateResult(Func<double, object, ThermalRadiationValue> waveCalculator, 
                                              object context, 
                                              FireInputData inputData,
                                              IGeoService geoService,
                                              IObjectProvider<MaterialCharacteristics> materialProvider,
                                              IPeopleDamageProvider peopleDamageProvider)
        {
            var result = new FireResult() { CoordSystemCode = inputData.OutputCoordSystemCode };
            var thermalRadiation = new List<ThermalRadiationValue>();
            // Radii start at one step, not zero, and grow by repeated addition while they do not
            // exceed the maximum. For example, a step of 10 and a maximum of 50 give samples at
            // 10, 20, 30, 40 and 50.
            for (double radius = inputData.CalculationRadiusStep; radius <= inputData.MaxCalculationRadius; radius += inputData.CalculationRadiusStep)
                thermalRadiation.Add(waveCalculator(radius, context));

            // Runs before any probability zone is built, because createProbabilityZone reads
            // ExtendedValue from these same samples.
            DefeatPeopleProbabilityCalculator.Calculate(thermalRadiation);

            // Each material name yields one zone, in the order the provider returns the names. A
            // zone with no matching sample is still added, flagged empty.
            foreach (var materialName in materialProvider.GetNames())
            {
                var material = materialProvider.GetObject(materialName);

                result.FireZones.Add(createFireZone(thermalRadiation, 
                                                    materialName, 
                                                    material.IntensityThermalRadiationFire, 
                                                    inputData,
                                                    geoService));
            }

            foreach (var peopleName in peopleDamageProvider.GetNames())
            {
                var people = peopleDamageProvider.GetPeopleDamage(peopleName);

                result.PeopleZones.Add(createFireZone(thermalRadiation, 
                                                      peopleName, 
                                                      people.IntensityThermalRadiationFire, 
                                                      inputData,
                                                      geoService));
            }

            // Probabilities 90, 80, … 10 yield nine zones. The loop stops before 0, where the
            // relative tolerance would divide by zero.
            for (double probability = 90; probability > 0; probability -= 10)
                result.PeopleProbabilityZones.Add(createProbabilityZone(thermalRadiation, probability, inputData, geoService));

            // Only non-empty people zones count. If there are none, EmergencyZoneWkt stays unset
            // and CoordSystemCode remains the output system set above.
            var emergencyZone = result.PeopleZones.Where(z => z.IsEmpty == false)
                                                  .OrderByDescending(z => z.Radius)
                                                  .FirstOrDefault();
            if (emergencyZone != null)
            {
                result.EmergencyZoneWkt = emergencyZone.Wkt;
                result.CoordSystemCode = emergencyZone.CoordSystemCode;
            }
            
            return result;
        }

        /// <summary>
        /// Two-pass variant. The first pass (third argument null) gives the material, people and
        /// safe zones. The second pass re-runs the calculator out to the safe-zone radius, passing
        /// that radius in, and the probability zones come from it. Probability zones start with a
        /// 100% zone equal to the spill circle, followed by 90% to 10%, ten entries in all.
        /// </summary>
        public static FireResult CreateResult(Func<double, object, double?, ThermalRadiationValue> waveCalculator,
                                              object context, 
                                              FireInputData inputData,
                                              IGeoService geoService,
                                              IObjectProvider<MaterialCharacteristics> materialProvider,
                                              IPeopleDamageProvider peopleDamageProvider,
                                              double spillageRadius,
                                              Func<FireResult, object, AccidentZonePopulation[]> accidentZonePopulationsCalculator)
        {
            var result = new FireResult() { CoordSystemCode = inputData.OutputCoordSystemCode };
            var thermalRadiation = new List<ThermalRadiationValue>();
            for (double radius = inputData.CalculationRadiusStep; radius <= inputData.MaxCalculationRadius; radius += inputData.CalculationRadiusStep)
                thermalRadiation.Add(waveCalculator(radius, context, null));

            foreach (var materialName in materialProvider.GetNames())
            {
                var material = materialProvider.GetObject(materialName);

                result.FireZones.Add(createFireZone(thermalRadiation, 
                                                    materialName, 
                                                    material.IntensityThermalRadiationFire, 
                                                    inputData,
                                                    geoService));
            }

            foreach (var peopleName in peopleDamageProvider.GetNames())
            {
                var people = peopleDamageProvider.GetPeopleDamage(peopleName);

                result.PeopleZones.Add(createFireZone(thermalRadiation, 
                                                      peopleName, 
                                                      people.IntensityThermalRadiationFire, 
                                                      inputData,
                                                      geoService));
            }

            var emergencyZone = result.PeopleZones.Where(z => z.IsEmpty == false)
                                                  .OrderByDescending(z => z.Radius)
                                                  .FirstOrDefault();
            if (emergencyZone != null)
            {
                result.EmergencyZoneWkt = emergencyZone.Wkt;
                result.CoordSystemCode = emergencyZone.CoordSystemCode;
            }

            // The safe zone is matched like any threshold zone. It is not added to the result; its
            // radius bounds the second pass, and its shape selects the population.
            var safeZone = createFireZone(thermalRadiation: thermalRadiation, 
                                          title: "зона, вне границ которой интенсивность теплового излучения меньше 4 кВт/м2",
                                          thermalRadiationIntensity: SAFE_THERMINAL_RADIATION_VALUE,
                                          inputData: inputData,
                                          geoService: geoService);

            var thermalRadiationFor100Prob = new List<ThermalRadiationValue>();
            // The loop stops at the safe-zone radius rather than MaxCalculationRadius. If the safe
            // zone found no match, its Radius was not set by createFireZone, so the list can end
            // up empty.
            for (double radius = inputData.CalculationRadiusStep; radius <= safeZone.Radius; radius += inputData.CalculationRadiusStep)
                thermalRadiationFor100Prob.Add(waveCalculator(radius, context, safeZone.Radius));

            var spillageCenter = new PointD(inputData.Longitude, inputData.Latitude);
            var defaultCS = CommonSettings.Instance.DefaultCS;
            // Converts the centre only when the input system differs from the default, using
            // GeoTransform directly rather than geoService.
            if (inputData.InputCoordSystemCode != defaultCS)
                spillageCenter = GeoTransform.FromCodes(inputData.InputCoordSystemCode, defaultCS).Transform(spillageCenter);
            
            // The spill circle is built in the default system with spillageRadius taken as is,
            // then converted to the output system only when that system differs.
            var spillagePrimitive = PrimitiveFactory.Circle(spillageCenter.ToPointF(),
                                                            (float)spillageRadius, 
                                                            0.1f, 
                                                            GeometryType.MultiPolygon);
            if (inputData.OutputCoordSystemCode != defaultCS)
            {
                var geoTransform = GeoTransform.FromCodes(defaultCS, inputData.OutputCoordSystemCode);
                spillagePrimitive = spillagePrimitive.Transform(geoTransform);
            }

            // The 100% zone takes the intensity of the first second-pass sample, the one at one
            // step from the centre. It falls back to NaN when the second pass produced no samples.
            var thermalRadiationValue = thermalRadiationFor100Prob.FirstOrDefault();
            result.PeopleProbabilityZones.Add(new FireProbabilityZone()
            {
                Title = string.Format("Зона {0}% вероятности поражения человека", 100),
                Value = 100,
                CoordSystemCode = inputData.OutputCoordSystemCode,
                Wkt = spillagePrimitive.ToWkt(),
                IsEmpty = false,
                Radius = spillageRadius,
                ThermalRadiationIntensity = (thermalRadiationValue != null) ? 
                                                thermalRadiationValue.ThermalRadiationIntensity : double.NaN
            });

            // Runs after the 100% zone has read its intensity and before the probability zones
            // below, which read ExtendedValue from these samples.
            DefeatPeopleProbabilityCalculator.Calculate(thermalRadiationFor100Prob);

            for (double probability = 90; probability > 0; probability -= 10)
                result.PeopleProbabilityZones.Add(createProbabilityZone(thermalRadiationFor100Prob, 
                                                                        probability, 
                                                                        inputData,
                                                                        geoService));

            // Without a safe-zone shape there is no area in which to count population, so
            // AccidentZonePopulations is left unset.
            if (safeZone.IsEmpty)
                return result;

            // The safe-zone WKT is in the output system. It is converted back to the default
            // system so the population calculator receives default-system geometry.
            var safePrimitive = Primitive.FromWkt(safeZone.Wkt, 0);
            if (safeZone.CoordSystemCode != defaultCS)
            {
                var geoTransform = GeoTransform.FromCodes(inputData.OutputCoordSystemCode, defaultCS);
                safePrimitive = safePrimitive.Transform(geoTransform);
            }

            // The calculator receives the result built so far, including every zone, together with
            // the safe-zone shape.
            var accidentZonePopulations = accidentZonePopulationsCalculator(result, safePrimitive);
            result.AccidentZonePopulations = accidentZonePopulations;

            return result;
        }

        /// <summary>
        /// Зоны с учётом направления ветра. Излучение с подветренной стороны (пламя наклонено к точке)
        /// задаёт радиус зоны по ветру, излучение с обратной стороны - радиус против ветра. Без
        /// направления ветра (наихудший вариант) зоны строятся кругами по подветренной стороне.
        /// Пострадавшие объекты сводятся в численность населения в зоне аварии.
        /// </summary>
        public static FireResult CreateResult(Func<double, object, double?, double?, ThermalRadiationValue> waveCalculator,
                                              object context,
                                              FireInputData inputData,
                                              IGeoService geoService,
                                              IObjectProvider<MaterialCharacteristics> materialProvider,
                                              IPeopleDamageProvider peopleDamageProvider,
                                              double spillageRadius,
                                              Func<FireResult, object, AffectedObject[]> affectedObjectsCalculator,
                                              double? windDirection)
        {
            // Both passes here take four calculator arguments: radius, context, the forward safe
            // radius and the back safe radius, with both null in the first pass. Every zone is
            // matched twice, on forward and on back samples. directZone merges each pair and keeps
            // the forward Radius.
            var result = new FireResult() { CoordSystemCode = inputData.OutputCoordSystemCode };
            var thermalRadiation = new List<ThermalRadiationValue>();
            for (double radius = inputData.CalculationRadiusStep; radius <= inputData.MaxCalculationRadius; radius += inputData.CalculationRadiusStep)
                thermalRadiation.Add(waveCalculator(radius, context, null, null));
            // The back copy shares distances with the forward samples, so the same matching code
            // finds back-side radii.
            var thermalRadiationBack = getBackValues(thermalRadiation);

            foreach (var materialName in materialProvider.GetNames())
            {
                var intensity = materialProvider.GetObject(materialName).IntensityThermalRadiationFire;
                // The forward zone supplies the radius and the zone object. The back zone only
                // limits the upwind sector.
                result.FireZones.Add(directZone(createFireZone(thermalRadiation, materialName, intensity, inputData, geoService),
                                                createFireZone(thermalRadiationBack, materialName, intensity, inputData, geoService),
                                                inputData, geoService, windDirection));
            }

            foreach (var peopleName in peopleDamageProvider.GetNames())
            {
                var intensity = peopleDamageProvider.GetPeopleDamage(peopleName).IntensityThermalRadiationFire;
                result.PeopleZones.Add(directZone(createFireZone(thermalRadiation, peopleName, intensity, inputData, geoService),
                                                  createFireZone(thermalRadiationBack, peopleName, intensity, inputData, geoService),
                                                  inputData, geoService, windDirection));
            }

            // Zones are ranked by their forward Radius, which directZone leaves unchanged.
            var emergencyZone = result.PeopleZones.Where(z => z.IsEmpty == false)
                                                  .OrderByDescending(z => z.Radius)
                                                  .FirstOrDefault();
            if (emergencyZone != null)
            {
                result.EmergencyZoneWkt = emergencyZone.Wkt;
                result.CoordSystemCode = emergencyZone.CoordSystemCode;
            }

            const string safeZoneTitle = "зона, вне границ которой интенсивность теплового излучения меньше 4 кВт/м2";
            // The back safe zone is kept separately because its radius is passed into the second
            // pass.
            var safeZoneBack = createFireZone(thermalRadiationBack, safeZoneTitle, SAFE_THERMINAL_RADIATION_VALUE, inputData, geoService);
            var safeZone = directZone(createFireZone(thermalRadiation, safeZoneTitle, SAFE_THERMINAL_RADIATION_VALUE, inputData, geoService),
                                      safeZoneBack, inputData, geoService, windDirection);

            // Второй проход до границы безопасной зоны: время воздействия - время выхода из зоны
            // по каждой стороне.
            var thermalRadiationFor100Prob = new List<ThermalRadiationValue>();
            // The loop is bounded by the forward safe radius. The back radius only reaches the
            // calculator as an argument.
            for (double radius = inputData.CalculationRadiusStep; radius <= safeZone.Radius; radius += inputData.CalculationRadiusStep)
                thermalRadiationFor100Prob.Add(waveCalculator(radius, context, safeZone.Radius, safeZoneBack.Radius));
            // Copied before Calculate runs. getBackValues does not carry ExtendedValue, so each
            // list gets its probabilities from its own Calculate call below.
            var thermalRadiationFor100ProbBack = getBackValues(thermalRadiationFor100Prob);

            var defaultCS = CommonSettings.Instance.DefaultCS;
            // Unlike the previous overload, the centre always goes through geoService, even when
            // input and default systems match.
            var spillageCenter = geoService.Transform(new PointF((float)inputData.Longitude, (float)inputData.Latitude), inputData.InputCoordSystemCode, defaultCS);
            var spillagePrimitive = PrimitiveFactory.Circle(spillageCenter, (float)spillageRadius, 0.1f, GeometryType.MultiPolygon);
            var thermalRadiationValue = thermalRadiationFor100Prob.FirstOrDefault();
            result.PeopleProbabilityZones.Add(new FireProbabilityZone()
            {
                Title = string.Format("Зона {0}% вероятности поражения человека", 100),
                Value = 100,
                CoordSystemCode = inputData.OutputCoordSystemCode,
                Wkt = geoService.Transform(spillagePrimitive, defaultCS, inputData.OutputCoordSystemCode).ToWkt(),
                IsEmpty = false,
                Radius = spillageRadius,
                ThermalRadiationIntensity = (thermalRadiationValue != null) ?
                                                thermalRadiationValue.ThermalRadiationIntensity : double.NaN
            });

            DefeatPeopleProbabilityCalculator.Calculate(thermalRadiationFor100Prob);
            DefeatPeopleProbabilityCalculator.Calculate(thermalRadiationFor100ProbBack);

            // Each probability yields a forward and a back zone, merged into one entry. Matching
            // is independent, so a probability can have a forward match and an empty back zone,
            // which directZone treats as a zero upwind radius.
            for (double probability = 90; probability > 0; probability -= 10)
                result.PeopleProbabilityZones.Add(directZone(createProbabilityZone(thermalRadiationFor100Prob, probability, inputData, geoService),
                                                             createProbabilityZone(thermalRadiationFor100ProbBack, probability, inputData, geoService),
                                                             inputData, geoService, windDirection));

            if (safeZone.IsEmpty)
                return result;

            // With wind given, the safe-zone shape is the two-sector outline, so population is
            // counted inside that shape rather than a circle.
            var safePrimitive = geoService.Transform(Primitive.FromWkt(safeZone.Wkt, 0), inputData.OutputCoordSystemCode, defaultCS);

            // Only AffectedAddressObject entries are kept. Other affected-object types from the
            // calculator are dropped.
            result.AccidentZonePopulations = affectedObjectsCalculator(result, safePrimitive)
                .OfType<AffectedAddressObject>()
                .Select(toAccidentZonePopulation)
                .ToArray();

            return result;
        }

        /// <summary>
        /// Значения излучения с обратной стороны в том виде, в котором их читают расчёты зон.
        /// </summary>
        private static List<ThermalRadiationValue> getBackValues(IEnumerable<ThermalRadiationValue> thermalRadiation)
        {
            // Moves the back-side intensity and lifetime into the ordinary fields that
            // createFireZone and createProbabilityZone read. Distance, Comments and IsEmpty are
            // copied as they are.
            return thermalRadiation.Select(v => new ThermalRadiationValue
            {
                Distance = v.Distance,
                ThermalRadiationIntensity = v.ThermalRadiationIntensityBack,
                Lifetime = v.LifetimeBack,
                Comments = v.Comments,
                IsEmpty = v.IsEmpty
            }).ToList();
        }

        /// <summary>
        /// Заменяет круг зоны зоной из двух секторов: по ветру - радиус зоны, против ветра - радиус
        /// зоны с обратной стороны. Без направления ветра зона остаётся кругом.
        /// </summary>
        private static T directZone<T>(T zone, T zoneBack, FireInputData inputData, IGeoService geoService, double? windDirection)
            where T : FireZone
        {
            // The zone is returned unchanged, as a circle, when there is no wind direction or when
            // the forward zone is empty. Otherwise the zone is changed in place and the same
            // object is returned.
            if (!windDirection.HasValue || zone.IsEmpty)
                return zone;

            var defaultCS = CommonSettings.Instance.DefaultCS;
            var center = geoService.Transform(new PointF((float)inputData.Longitude, (float)inputData.Latitude), inputData.InputCoordSystemCode, defaultCS);
            // Направление ветра - откуда он дует, пламя наклонено в обратную сторону.
            var primitive = new TwoSectorZoneBuilder { CoordinateSystemCode = defaultCS }
                .TwoSectorZone(new PointD(center.X, center.Y), windDirection.Value + 180, zone.Radius,
                               zoneBack.IsEmpty ? 0 : Math.Min(zoneBack.Radius, zone.Radius));
            // Only Wkt is replaced. Radius keeps the forward distance, and zoneBack is used only
            // for its radius. The upwind radius is capped at the forward one: with forward 120 and
            // back 150, both sectors get 120.
            zone.Wkt = geoService.Transform(primitive, defaultCS, inputData.OutputCoordSystemCode).ToWkt();

            return zone;
        }

        private static AccidentZonePopulation toAccidentZonePopulation(AffectedAddressObject affectedObject)
        {
            // Recurses through ChildObjects and keeps only AffectedAddressObject children at every
            // level. The output tree therefore mirrors the input tree with other object types
            // pruned.
            return new AccidentZonePopulation
            {
                Name = affectedObject.Name,
                AffectedArea = affectedObject.AffectedArea,
                AffectedPeopleInfo = affectedObject.AffectedPeopleInfo,
                PopulationInAccidentZone = affectedObject.PopulationInAccidentZone,
                ChildObjects = affectedObject.ChildObjects.OfType<AffectedAddressObject>().Select(toAccidentZonePopulation).ToList()
            };
        }

        public static FireZone CreateResult(Func<object, double> calculator, 
                                            object context, 
                                            FireInputData inputData,
                                            IGeoService geoService)
        {
            // The result is held as dynamic, so double.IsNaN and the Radius assignment are bound
            // at run time on the boxed double.
            dynamic value = calculator(context);

            var zone = new FireZone() { Title           = "Пожар-вспышка - зона поражения продуктами сгорания паровоздушной смеси",
                                        CoordSystemCode = inputData.OutputCoordSystemCode };

            // NaN marks a failed calculation, and the zone is returned empty with a message.
            if (!double.IsNaN(value))
            {
                zone.Radius = value;
                // A zero or negative radius gives a zone that is not flagged empty but has no Wkt.
                if (zone.Radius > 0)
                {
                    // The circle is drawn in the default coordinate system, like the other zones,
                    // and then converted to the output system.
                    var defaultCS = CommonSettings.Instance.DefaultCS;
                    var primitive = PrimitiveFactory.Circle(geoService.Transform(new PointF((float)inputData.Longitude, 
                                                                                            (float)inputData.Latitude), 
                                                                                 inputData.InputCoordSystemCode, 
                                                                                 defaultCS),
                                                            (float)zone.Radius,
                                                            0.1f,
                                                            GeometryType.MultiPolygon);
                    primitive = geoService.Transform(primitive, defaultCS, inputData.OutputCoordSystemCode);
                    zone.Wkt = primitive.ToWkt();
                }
            }
            else
            {
                zone.IsEmpty = true;
                zone.Comments = "Расчет невозможен.";
            }

            return zone;
        }

        #endregion
    }
}
