/*
 * Estimates people harmed by a chemical release in two ways. Calculate fits a fan of rays around
 * the wind direction to the zone's area and depth. The share of ray length that falls inside towns
 * weighs town density against rural density, and that weighted density is multiplied by the actual
 * zone area and split into killed, seriously injured and the remainder. CalculateAffectedPeople
 * passes town and rural parts of the zone to AccidentZonePopulationCalculator with a callback. For
 * each map object the callback finds the cloud arrival time at its point, and
 * GetAffectedPeopleBrief applies exposure limits and protection shares. Both methods read layer
 * names and default protection shares from CommonSettings.Instance.
 */
namespace Cylevo.CS3.Engine.AhovRd90.Calculators
{
	using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using Cylevo.CS3.Configurations;
    using Cylevo.CS3.Engine.Common;
	using Cylevo.CS3.Engine.Common.Calculators;
	using Cylevo.CS3.Engine.Common.Helpers;
    using Cylevo.CS3.Engine.Common.Services;
    using Cylevo.CS3.Model.AhovRd90;
    using Cylevo.CS3.Model.Common;
	using Cylevo.InterMap.Geometry;
    
	/// <summary>
	/// Калькулятор потерь населения.
	/// </summary>
	public static class PopulationLossCalculator
	{
		/// <summary>
		/// Шаг направления.
		/// </summary>
		private const double ANGLE_STEP = 1.0;

		/// <summary>
		/// Upper bound, in hours, on the exposure time in GetAffectedPeopleBrief; for example, a
		/// computed 4.5 h is cut to 4 h.
		/// </summary>
		private const int EXPOSURE_TIME_LIMIT = 4;

		/// <summary>
		/// Коэффициент смертности.
		/// </summary>
		private const double LETHAL_RATIO = 0.35;

		/// <summary>
		/// Коэффициент смертности, способ 2.
		/// </summary>
		private const double LETHAL_RATIO_METHOD_2 = 0.10;

		/// <summary>
		/// Коэффициент тяжелого поражения.
		/// </summary>
		private const double HEAVY_INJURY_RATIO = 0.4;

		/// <summary>
		/// Коэффициент тяжелого поражения, способ 2.
		/// </summary>
		private const double HEAVY_INJURY_RATIO_METHOD_2 = 0.15;

		/// <summary>
		/// Коэффициент легкого поражения.
		/// </summary>
		private const double LIGHT_INJURY_RATIO = 0.25;

		/// <summary>
		/// Коэффициент легкого поражения, способ 2.
		/// </summary>
		private const double LIGHT_INJURY_RATIO_METHOD_2 = 0.20;

		/// <summary>
		/// Коэффициент Пороговые поражения, способ 2.
		/// </summary>
		private const double THRESHOLD_RATIO_METHOD = 0.55;
		
		/// <summary>
		/// Защитный коэффициент с помощью средств защиты кожи и противогаза.
		/// </summary>
		private const double PROTECTION_COEFFICIENT_WITH_GASMASK = 0.7;

		/// <summary>
		/// Защитный коэффициент укрытия.
		/// </summary>
		private const double PROTECTION_COEFFICIENT_IN_SHELTER = 1;
		
		/// <summary>
		/// Поле Имя.
		/// </summary>
		private const string NAME_FIELD = "Name";
		
		/// <summary>
		/// Поле Население.
		/// </summary>
		private const string POPULATION_FIELD = "Population";
		
		/// <summary>
		/// Поле Адрес.
		/// </summary>
		private const string ADDRESS_FIELD = "Address";
		
		/// <summary>
		/// Определить количество погибших и пострадавших.
		/// </summary>
		/// <param name="populationProvider">Поставщик данных о численности населения.</param>
		/// <param name="geoProvider">Поставщик геопространственных данных.</param>
		/// <param name="task">Задача прогнозирования последствий выброса АХОВ.</param>
		/// <param name="populationProtectionInfo">Информация о защите от последствий выброса АХОВ.</param>
		/// <returns>Данные о пострадавших в результате выброса АХОВ - погибшие, получившие ранения различной степени тяжести.</returns>
		public static DetailedCasualties Calculate(IPopulationProvider populationProvider, IGeoService geoProvider, AhovRd90Task task, PopulationProtectionInfo populationProtectionInfo = null)
		{
            // Определяем слои, используемые в расчете.
			string settlementsLayerName = CommonSettings.Instance.TaskSettings.AhovRd90Task.SettelmentLayer;
            string buildingsLayerName = CommonSettings.Instance.TaskSettings.AhovRd90Task.BuildingsLayerName;
			// townQuartersLayerName may be empty, and then the quarter lookup below is skipped.
			string townLayerName = CommonSettings.Instance.TaskSettings.AhovRd90Task.TownLayer;
            string townQuartersLayerName = CommonSettings.Instance.TaskSettings.AhovRd90Task.TownQuartersLayer;

			// With no caller value, a new object is filled from the settings, so a null argument
			// means the configured default shares.
			if (populationProtectionInfo == null)
			{
				populationProtectionInfo = new PopulationProtectionInfo
				{ 
					RuralPopulationWithGasMask = CommonSettings.Instance.TaskSettings.AhovRd90Task.RuralPopulationWithGasMask,
					ShelterForRuralPopulation = CommonSettings.Instance.TaskSettings.AhovRd90Task.ShelterForRuralPopulation,
					ShelterForTownPopulation = CommonSettings.Instance.TaskSettings.AhovRd90Task.ShelterForTownPopulation,
					TownPopulationWithGasMask = CommonSettings.Instance.TaskSettings.AhovRd90Task.TownPopulationWithGasMask
				};
			}

			// Геометрия зоны химического заражения атмосферы.
            int gisCoordSystemCode = CommonSettings.Instance.DefaultCS;
            // The zone is moved into the GIS coordinate system only when its codes differ, so that
            // the area, the rays and the layer queries all use one system.
            Primitive accidentZonePrimitive = Primitive.FromWkt(task.Result.ZoneAllWkt);
			int zoneFigureCoordSystemCode = task.Result.CoordSystemCode;
			if (zoneFigureCoordSystemCode != gisCoordSystemCode)
			{
				accidentZonePrimitive = geoProvider.Transform(accidentZonePrimitive, zoneFigureCoordSystemCode, gisCoordSystemCode);
			}

            
            // The sector formula sets this area against π·R² with R in metres (kilometres × 1000).
            // Example: area 5π·10⁶ and depth 10 km give R = 10000 and a sector of
            // 5π·10⁶·360/(π·10⁸) = 18°.
            double zoneArea = accidentZonePrimitive.GetArea();

            // DepthContaminationZoneAll возвращается в км
            double R = task.Result.DepthContaminationZoneAll * 1000;
            // Вычисляем угол сектора круга радиуса R, соответствующий заданной площади
            double totalSectorAngle = zoneArea * 360 / (Math.PI * R * R);
			
			// Угол разворота от 0 до 360 в градусах
			double angleOfRotation = CalcAngleOfRotation(task.InputData.WindDirection);
            // Координаты источника выброса
            PointF accidentSourcePoint = new PointF(
				(float)task.InputData.Longitude, 
				(float)task.InputData.Latitude);
			int inputCoordSystemCode = task.InputData.InputCoordSystemCode;
			if (inputCoordSystemCode != gisCoordSystemCode)
			{
				// The source point is converted the same way, so it can serve as the origin of the
				// local frame.
				accidentSourcePoint = geoProvider.Transform(accidentSourcePoint, task.InputData.InputCoordSystemCode, gisCoordSystemCode);
			}

			// The rotation comes from CalcAngleOfRotation in radians, (270 − wind direction)°, so
			// wind direction 90 gives π. The frame's origin is the source, so the ray end points
			// below are built relative to the source and mapped to map points through this
			// transformation.
			LinearCoordinateTransformation localCoordinateTransformation = new LinearCoordinateTransformation(
                angleOfRotation, 
                accidentSourcePoint);

			List<Primitive> sectors = new List<Primitive>();
            // Steps one degree at a time from −half to +half of the sector. For 18° this gives
            // rays at about −9 … 9, 19 in all, and a zero-width sector still gives the single ray
            // at 0.
            for (double sectorAngle = (-totalSectorAngle / 2); sectorAngle <= (totalSectorAngle / 2); sectorAngle++)
            {
                // Each end point lies at distance R from the source, x along the zone axis and y
                // to the side, before rotation.
                double x = R * Math.Cos(sectorAngle * Math.PI / 180.0);
				double y = R * Math.Sin(sectorAngle * Math.PI / 180.0);

                PointF sectorArcPoint = localCoordinateTransformation.Transform((float)x, (float)y);
				// Each ray is a two-point polyline from the source to the arc point; its overlap
				// with town geometry measures how far into towns the zone reaches in that
				// direction.
				Primitive sectorLine = PrimitiveFactory.Polyline(new PointF[] { accidentSourcePoint, sectorArcPoint });
				sectors.Add(sectorLine);
			}

			// Towns touching the zone, with their OriginalGeometry semantic requested; their
			// geometries are merged into one multipolygon.
			var intersectedTowns = geoProvider.GetIntersection(townLayerName, accidentZonePrimitive, gisCoordSystemCode, null, "OriginalGeometry");
			Primitive townsGeometry = intersectedTowns.Select(town => town.Geometry).Union(GeometryType.MultiPolygon);
			// Если задан слой кварталов, то используем геометрию кварталов
			if (!string.IsNullOrEmpty(townQuartersLayerName))
			{
				// Quarters are searched inside the merged towns, or inside the whole zone when
				// that union is null, and they replace the towns in all later steps.
				var intersectionGeometry = townsGeometry ?? accidentZonePrimitive;
				intersectedTowns = geoProvider.GetIntersection(townQuartersLayerName, intersectionGeometry, gisCoordSystemCode, null, "OriginalGeometry");
				townsGeometry = intersectedTowns.Select(town => town.Geometry).Union(GeometryType.MultiPolygon);
			}
			
			// Плотность населения в городах
			IEnumerable<double> sectorIntersections = sectors.Select(r => (r.Intersection(townsGeometry)).GetPerimeter()).Where(r => r > 0);
			// Rays whose intersection perimeter is 0 are dropped, so the average covers only rays
			// that reach a town. The query is deferred, so Count and Sum each compute the
			// intersections again.
			int count = sectorIntersections.Count();
			// With no ray touching a town the average is 0, which makes t zero and leaves only the
			// rural density term.
			double avSectorIntersection = count > 0 ? sectorIntersections.Sum() / count : 0;
			double denseTown = populationProvider.GetAverageDensityBySpatialFilter(buildingsLayerName, townsGeometry.ToWkt(), gisCoordSystemCode);
			// A NaN density from the provider becomes 0, so that group adds nothing instead of
			// making s NaN.
			denseTown = double.IsNaN(denseTown) ? 0 : denseTown;
            
            // Население остальной части зоны химического заражения
            Primitive towns = PrimitiveHelper.Union(intersectedTowns.Select(town => town.Semantics.TryGetValue("OriginalGeometry")).Cast<Primitive>().Where(originalGeometry => originalGeometry != null), GeometryType.MultiPolygon);
			// The union is built from each object's OriginalGeometry semantic rather than its
			// clipped Geometry. Subtracting it from the zone leaves the non-town part whose
			// settlement density is averaged next.
			Primitive dif = accidentZonePrimitive.Substruction(towns);
			double denseCountry = populationProvider.GetAverageDensityBySpatialFilter(settlementsLayerName, dif.ToWkt(), gisCoordSystemCode);
			denseCountry = double.IsNaN(denseCountry) ? 0 : denseCountry;

			// Share with neither gas mask nor shelter; for example, gas mask 0.3 and shelter 0.2
			// leave 0.5.
			double townWithoutProtection = 1 - populationProtectionInfo.TownPopulationWithGasMask - populationProtectionInfo.ShelterForTownPopulation;
			double ruralWithoutProtection = 1 - populationProtectionInfo.RuralPopulationWithGasMask - populationProtectionInfo.ShelterForRuralPopulation;
				
			// Average in-town ray length as a fraction of the zone depth; it weighs town density
			// against rural density below.
			double t = avSectorIntersection / R;
			// SActualAll in km² is scaled by 10⁶ to m², then multiplied by the t-weighted
			// unprotected density. Example: S = 2, t = 0.25, town density 0.004 × 0.5 and rural
			// 0.0002 × 1 give 2·10⁶ × (0.0005 + 0.00015) = 1300.
			double s = task.Result.SActualAll * 1000000 * (t * denseTown * townWithoutProtection + (1 - t) * denseCountry * ruralWithoutProtection);
			// Total casualties, rounded up; the three categories below must add up to this count.
			int k1 = (int)Math.Ceiling(s);
			DetailedCasualties detailedCasualties = new DetailedCasualties();
			int withoutInjuryPeople = 0;
			// Killed and serious are each rounded up on their own; for s = 1299.6 this gives k1 =
			// 1300, killed = 455 and serious = 520.
			detailedCasualties.Killed = (int)Math.Ceiling(s*LETHAL_RATIO);
			int serious = (int)Math.Ceiling(s * HEAVY_INJURY_RATIO);
			// Rounding both up can exceed the total: s = 0.9 gives k1 = 1, killed 1 and serious 1,
			// so serious is cut to 0 and slight stays 0.
			if(serious + detailedCasualties.Killed > k1)
			{
				serious = k1 - detailedCasualties.Killed.Value;
			}
			else
			{
                // Slightly injured is the remainder, not a separate ratio: for k1 = 1300 it is
                // 1300 − 455 − 520 = 325.
                withoutInjuryPeople = k1 - detailedCasualties.Killed.Value - serious;
			}
			detailedCasualties.SeriouslyInjured = serious;
			detailedCasualties.SlightlyInjured = withoutInjuryPeople;

			return detailedCasualties;
        }

        /// <summary>
        /// Определить количество потерпевших в зоне ЧС.
        /// </summary>
        /// <param name="geoProvider">Поставщик геопространственных данных.</param>
        /// <param name="task">Задача прогнозирования последствия выброса АХОВ.</param>
        /// <param name="isPopulationInformed"> Оповещение и информированность населения проведены. </param>
        /// <param name="populationProtectionInfo">Информация о защите от последствий выброса АХОВ.</param>
        /// <returns>Информация о потерпевших в зоне ЧС.</returns>
        public static List<AccidentZonePopulation> CalculateAffectedPeople(
            IGeoService geoProvider,
            AhovRd90Task task,
            bool isPopulationInformed,
            PopulationProtectionInfo populationProtectionInfo = null)
        {
            System.Diagnostics.Trace.WriteLine("Определяем количество потерпевших в зоне ЧС.");
            // Needs a computed result; a task without one stops here with an exception.
            if (!task.IsResult)
            {
                throw new Exception("Задача прогнозирования последствий выброса АХОВ не содержит результатов расчета.");
            }

            List<AccidentZonePopulation> accidentZonePopulation = new List<AccidentZonePopulation>();
            // An empty zone WKT means no zone to search, so an empty list is returned.
            if (string.IsNullOrEmpty(task.Result.ZoneAllWkt))
            {
                return accidentZonePopulation;
            }

            // Уточняем слои, используемые в расчете
            string settlementsLayerName = CommonSettings.Instance.TaskSettings.AhovRd90Task.SettelmentLayer;
            string buildingsLayerName = CommonSettings.Instance.TaskSettings.AhovRd90Task.BuildingsLayerName;
            string townLayerName = CommonSettings.Instance.TaskSettings.AhovRd90Task.TownLayer;

            // Filled from the settings when null. When a caller passes an object, the checks below
            // may zero its shares, which changes the caller's object.
            if (populationProtectionInfo == null)
            {
                populationProtectionInfo = new PopulationProtectionInfo
                {
                    RuralPopulationWithGasMask = CommonSettings.Instance.TaskSettings.AhovRd90Task.RuralPopulationWithGasMask,
                    ShelterForRuralPopulation = CommonSettings.Instance.TaskSettings.AhovRd90Task.ShelterForRuralPopulation,
                    ShelterForTownPopulation = CommonSettings.Instance.TaskSettings.AhovRd90Task.ShelterForTownPopulation,
                    TownPopulationWithGasMask = CommonSettings.Instance.TaskSettings.AhovRd90Task.TownPopulationWithGasMask
                };
            }
            
            // Расчет потерпевших в городски зонах.
            System.Diagnostics.Trace.WriteLine("Определяем потерпевших в городах.");
            // Shelter and gas-mask shares above 1 together are logged as an error and both are set
            // to 0, so the whole town population is treated as unprotected.
            if (populationProtectionInfo.ShelterForTownPopulation + populationProtectionInfo.TownPopulationWithGasMask > 1)
            {
                System.Diagnostics.Trace.TraceError("Некорректное значение долей населения обеспеченного убежищами и противогазами для города. Производим расчет для случая отсутствия защиты для населения.");
                populationProtectionInfo.TownPopulationWithGasMask = populationProtectionInfo.ShelterForTownPopulation = 0;
            }

            // Town layer objects within the zone are passed to the callback with their population;
            // the lambda reads the town shares from populationProtectionInfo and passes
            // isRuralArea false.
            var townAccidentZonePopulation = AccidentZonePopulationCalculator.Calculate(
                geoProvider,
                townLayerName, 
                buildingsLayerName, 
                task.Result.ZoneAllWkt, 
                task.Result.CoordSystemCode,
                task.InputData.AccidentDateTime,
                (mapObject, population) =>
                    CalculateAffectedPeopleForObject(
                        mapObject.Geometry, population, 
                        populationProtectionInfo.ShelterForTownPopulation, 
                        populationProtectionInfo.TownPopulationWithGasMask, 
                        task, 
                        isPopulationInformed,
                        false));

            accidentZonePopulation.AddRange(townAccidentZonePopulation);
            // The zone stays in the task's result coordinate system, and the same code is given to
            // GetObjects, with no transformation as in Calculate.
            Primitive accidentZonePrimitive = Primitive.FromWkt(task.Result.ZoneAllWkt);
			
			// Геометрия зоны застройки.
			var intersectedTowns = geoProvider.GetObjects(townLayerName, accidentZonePrimitive, task.Result.CoordSystemCode);
			Primitive townsGeometry = intersectedTowns.Select(town => town.Geometry).Union(GeometryType.MultiPolygon);

			System.Diagnostics.Trace.WriteLine("Определяем потерпевших в загородной зоне.");
			// Zone minus all town geometry is the rural part passed to the second population call.
			Primitive dif = accidentZonePrimitive.Substruction(townsGeometry);
            // Same check as for towns, applied to the rural shares.
            if (populationProtectionInfo.ShelterForRuralPopulation + populationProtectionInfo.RuralPopulationWithGasMask > 1)
            {
                System.Diagnostics.Trace.TraceError("Некорректное значение долей населения обеспеченного убежищами и противогазами для загородной зоны. Производим расчет для случая отсутствия защиты для населения.");
                populationProtectionInfo.RuralPopulationWithGasMask = populationProtectionInfo.ShelterForRuralPopulation = 0;
            }

            // Uses the settlements layer over the non-town part, isRuralArea true and
            // includeBuilding false.
            var ruralAccidentZonePopulation = AccidentZonePopulationCalculator.Calculate(
                geoProvider,
                settlementsLayerName,
                buildingsLayerName,
                dif.ToWkt(),  
                task.Result.CoordSystemCode,
                task.InputData.AccidentDateTime, 
                (mapObject, population) =>
                    CalculateAffectedPeopleForObject(
                        mapObject.Geometry, 
                        population, 
                        populationProtectionInfo.ShelterForRuralPopulation,
                        populationProtectionInfo.RuralPopulationWithGasMask, 
                        task, 
                        isPopulationInformed,
                        true),
                includeBuilding: false);

            accidentZonePopulation.AddRange(ruralAccidentZonePopulation);

            System.Diagnostics.Trace.WriteLine("Определение количества потерпевших завершено.");
            return accidentZonePopulation;
        }

		/// <summary>
		/// Рассчитать угол разворота прогнозируемой зоны, с учетом
		/// того, что зона смещается по направлению ветра (с+90), ось ординат системы 
		/// координат зоны направлена на юго-восток (с-180).
		/// </summary>
		/// <param name="angle">Направление ветра.</param>
		/// <returns>Угол разворота прогнозируемой зоны.</returns>
		private static double CalcAngleOfRotation(double angle) => (-angle + 90 + 180) * Math.PI / 180.0;

        /// <summary>
        /// Рассчитать подверженных поражению на конкретном обекте.
        /// </summary>
        /// <param name="objectGeometry">Геометрия объекта.</param>
        /// <param name="population">Численность населения.</param>
        /// <param name="qInShelter">Доля населения, обеспеченного убежищами.</param>
        /// <param name="qWithGasMask">Доля населения, обеспеченного противогазами.</param>
        /// <param name="task">Задача прогнозирования последствий выброса АХОВ.</param>
        /// <param name="isPopulationInformed">Оповещение и информированность населения проведены.</param>
        /// <param name="isRuralArea">Является ли регион сельской местностью.</param>
        /// <returns>Информация о подверженных поражению населения на конкретном объекте.</returns>
        private static AffectedPeopleBrief CalculateAffectedPeopleForObject(
            Primitive objectGeometry,
            int population,
            double qInShelter,
            double qWithGasMask,
            AhovRd90Task task,
            bool isPopulationInformed,
            bool isRuralArea)
        {
            // The point takes the default coordinate system code, and its coordinates come
            // straight from the object geometry.
            GeoPoint point = new GeoPoint
            {
                CoordinateSystemCode = CommonSettings.Instance.DefaultCS
            };

            // A point geometry uses its first vertex; any other shape uses its center.
            if (objectGeometry.GeometryType == GeometryType.Point)
            {
                point.Latitude = objectGeometry[0][0].Y;
                point.Longitude = objectGeometry[0][0].X;
            }
            else
            {
                var center = objectGeometry.GetCenter();
                point.Latitude = center.Y;
                point.Longitude = center.X;
            }

            var cloudArrivalTime = CloudArrivalTimeCalculator.Calculate(point, task);
            // With no arrival time at this point the object yields null instead of a brief.
            if (!cloudArrivalTime.HasValue)
            {
                return null;
            }
            
            return GetAffectedPeopleBrief(
                population,
                cloudArrivalTime,
                qInShelter,
                qWithGasMask,
                task.InputData.AccidentDateTime,
                task.InputData.TimeAfterAccident,
                isPopulationInformed,
                isRuralArea);
        }
        
        /// <summary>
        /// Рассчитать подверженных поражению на конкретном обекте.
        /// </summary>
        /// <param name="population">Численность населения.</param>
        /// <param name="cloudArrivalTime">Время прибытия облака зараженного воздуха.</param>
        /// <param name="qInShelter">Доля населения, обеспеченного убежищами.</param>
        /// <param name="qWithGasMask">Доля населения, обеспеченного противогазами.</param>
        /// <param name="accidentDateTime">Дата и время ЧС.</param>
        /// <param name="predictionIntervalDuration">Продолжительность интервала прогнозирования.</param>
        /// <param name="isRuralArea">Является ли регион сельской местностью.</param>
        /// <param name="isPopulationInformed">Оповещение и информированность населения проведены.</param>
        /// <returns>Информация о потерпевших и получивших поражение на конкретном объекте.</returns>
        private static AffectedPeopleBrief GetAffectedPeopleBrief(
            int population,
            TimeSpan? cloudArrivalTime,
            double qInShelter,
            double qWithGasMask,
            DateTime accidentDateTime,
            double predictionIntervalDuration,
            bool isPopulationInformed,
            bool isRuralArea)
        {
            AffectedPeopleBrief affectedPeopleBrief = new AffectedPeopleBrief();
            // No population means an empty brief, with no date and no casualties.
            if (population == 0)
            {
                return affectedPeopleBrief;
            }

            double qWithoutProtection = 1 - qInShelter - qWithGasMask;
            // Exposure is the prediction interval in hours minus the cloud arrival time. For a 6 h
            // interval and 1.5 h arrival it is 4.5 h; it is negative when the cloud arrives after
            // the interval.
            TimeSpan exposureTime = TimeSpan.FromHours(predictionIntervalDuration).Subtract(cloudArrivalTime.Value);

            if (exposureTime.TotalHours > EXPOSURE_TIME_LIMIT)
            {
                // Exposure is cut to EXPOSURE_TIME_LIMIT, so 4.5 h becomes 4 h.
                exposureTime = TimeSpan.FromHours(EXPOSURE_TIME_LIMIT);
            }

            // Time stamp of the end of exposure: accident time plus arrival plus the capped
            // exposure.
            affectedPeopleBrief.DateTime = accidentDateTime.Add(cloudArrivalTime.Value).Add(exposureTime);
            
            // Applies only to the unprotected share; gas-mask and shelter shares use the fixed
            // coefficients below.
            double protectionCoefficient = ProtectionCoefficient.Calculate(exposureTime, isPopulationInformed, isRuralArea, accidentDateTime);

            double protectionCoefficientWithGasMask = 0;
            // Gas masks count only under 3 h of exposure; at 3 h or more this coefficient stays 0
            // and that group counts in full.
            if (exposureTime.TotalHours < 3)
            {
                protectionCoefficientWithGasMask = PROTECTION_COEFFICIENT_WITH_GASMASK;
            }
            
            double protectionCoefficientInShelter = 0;
            // Shelters follow the same 3 h rule, and below it a coefficient of 1 removes the
            // sheltered group entirely.
            if (exposureTime.TotalHours < 3)
            {
                protectionCoefficientInShelter = PROTECTION_COEFFICIENT_IN_SHELTER;
            }

            // Sum over the three groups of group size times the share not protected. Under 3 h the
            // sheltered group adds 0 and the gas-mask group adds 30% of its size.
            double affectedPeopleNumber =
                (population * (1 - protectionCoefficient) * qWithoutProtection) +
                (population * (1 - protectionCoefficientInShelter) * qInShelter) + 
                (population * (1 - protectionCoefficientWithGasMask) * qWithGasMask);

            int affectedPeople = (int)Math.Ceiling(affectedPeopleNumber);
            // Truncated, while the other counts are rounded up; for 287.4 this gives 158, next to
            // affected 288, killed 29, severe 44 and slight 58.
            int deadPeopleCount = (int)Math.Truncate(affectedPeopleNumber * THRESHOLD_RATIO_METHOD);
            int killed = (int)Math.Ceiling(affectedPeopleNumber * LETHAL_RATIO_METHOD_2);
            int severelyInjured = (int)Math.Ceiling(affectedPeopleNumber * HEAVY_INJURY_RATIO_METHOD_2);
            int slightlyInjured = (int)Math.Ceiling(affectedPeopleNumber * LIGHT_INJURY_RATIO_METHOD_2);

            // The last argument is affected minus deadPeopleCount, 288 − 158 = 130 in the example.
            affectedPeopleBrief.Casualties = DetailedCasualties.Round(killed, severelyInjured, null, slightlyInjured, affectedPeople - deadPeopleCount);
            // AffectedPeople is set to the truncated THRESHOLD_RATIO_METHOD count, not to the
            // rounded-up total.
            affectedPeopleBrief.AffectedPeople = deadPeopleCount;
            return affectedPeopleBrief;
        }
    }
}
