/*
 * Turns a fire start location and a grid of fire times into a timed series of burned-area zones.
 * Calculate converts the start geometry into the working coordinate system given by
 * CoordinateSystemCode. It then cuts level lines from the fire grid at each step time, clips them
 * to the forest outline and merges in a buffer around the start. _CreateForestFireZone measures
 * each shape and converts it to the output coordinate system. Spread stops at the first weather
 * entry of hazard class I, and later steps reuse the final shape. GetNoFireHazardResult builds the
 * series without a grid, from a fixed buffer around the start.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Cylevo.CS3.Engine.Common;
using Cylevo.CS3.Engine.Common.Helpers;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.ForestFire;
using Cylevo.CS3.Model.Operations;
using Cylevo.CS3.Source.ForestFire;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids;
using FireHazardClass = Cylevo.CS3.Model.Common.Weather.FireHazardClass;
using GeometryType = Cylevo.InterMap.Geometry.GeometryType;

namespace Cylevo.CS3.Engine.ForestFire
{
	#region Class: ForestFireZoneCalculator

	public class ForestFireZoneCalculator
	{
		#region private

		/// <summary>
		/// Distance, in working-system units, by which GetNoFireHazardResult grows the start zone
		/// to form every later zone.
		/// </summary>
		private const float FIRST_FIRE_HAZARD_CLASS_BUFFER = 5;
		/// <summary>
		/// Segment count passed to PrimitiveOp.Buffer for rounded buffer edges in Calculate and
		/// _CalculateZoneContour.
		/// </summary>
		private const int NUM_ROUND_POINTS = 12;

		/// <summary>
		/// Получить конечное время
		/// </summary>
		private double _GetEndTime(ForestFireInputData inputData)
		{
			var result = inputData.Time.TotalHours;

			for (var i = 0; i < inputData.Weathers.Count; ++i)
			{
				var weather = inputData.Weathers[i];

				if (weather.FireHazard == FireHazardClass.I)
				{
					// Время наступления первого класса пожарной опасности
					var weatherTime = weather.DateTime.Subtract(inputData.DetectionDateTime).TotalHours;

					const double startTime = 0;

					var time = startTime;

					if (weatherTime > 0)
						time = weatherTime;

					if (time < result)
					{
						result = time;
					}
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Вычислить начальную зону
		/// </summary>
		private Primitive _GetInitialFireZone(ForestFireInputData inputData, IGeoService geoService)
		{
			var primitive = PrimitiveHelper.ToPrimitiveFromWkt(inputData.FirePlaceWkt);

			// Area, perimeter and buffers are all computed in the working coordinate system, so
			// CoordinateSystemCode must be set before this runs.
			primitive = geoService.Transform(primitive, inputData.InputCoordSystemCode, CoordinateSystemCode);

			PrimitiveOp.FullNormalize(primitive);

			return primitive;
		}

		/// <summary>
		/// Создать зону горения
		/// </summary>
		private ForestFireZone _CreateForestFireZone(Primitive zone, Primitive contour, ForestFireInputData inputData, IGeoService geoService, double time)
		{
			ForestFireZone result;

			// The extended type carries weather, speeds and a wind-aligned bounding box, which are
			// filled further down.
			if (IsFillExtendedParameters)
				result = new ForestFireZoneForSertification();
			else
				result = new ForestFireZone();

			if (zone.GeometryType == GeometryType.Polygon)
			{
				result.Area = PrimitiveOp.GetArea(zone);
				// This is the radius of a circle of equal area, e.g. area 314.16 gives radius 10.
				// Area and perimeter are taken before the zone leaves the working coordinate
				// system.
				result.Radius = Math.Sqrt(result.Area / Math.PI);
				result.Perimeter = PrimitiveOp.GetPerimeter(zone);
				
			}

			if (contour != null)
			{
				// A polygon contour is turned into its outline, and only a polyline result is
				// stored. Any other geometry type leaves ContourWkt unset.
				contour = geoService.Transform(contour, CoordinateSystemCode, inputData.OutputCoordSystemCode);
				
				if (contour.GeometryType == GeometryType.Polygon)
					contour = PrimitiveOp.BuildContours(contour);
				
				if (contour.GeometryType == GeometryType.Polyline)
					result.ContourWkt = contour.ToWkt();
			}

			result.CoordSystemCode = inputData.OutputCoordSystemCode;
			result.Time = time;

			// At least one weather entry is required. Without it the extended fields stay unfilled
			// even when IsFillExtendedParameters is set.
			if (IsFillExtendedParameters && inputData.Weathers != null && inputData.Weathers.Count > 0)
			{
				var extendedData = (ForestFireZoneForSertification)result;
				_FillWeatherAndSpeeds(extendedData, inputData);
				// The box is built while the zone is still in working coordinates and is converted
				// afterwards.
				var boundingBox = _CalcBoundingBox(zone, extendedData.Weather);
				boundingBox = geoService.Transform(boundingBox, CoordinateSystemCode, inputData.OutputCoordSystemCode);
				extendedData.BoundingBoxWkt = boundingBox.ToWkt();
			}

			// The zone is converted last because the measurements above need working coordinates.
			zone = geoService.Transform(zone , CoordinateSystemCode, inputData.OutputCoordSystemCode);

			result.FireZoneWkt = zone.ToWkt();

			return result;
		}

		/// <summary>
		/// Вычислить контур зоны
		/// </summary>
		/// <param name="innerZone">зона, вычитаемая из зоны контура, и в дальнейшем используемая, как линия распротанения огня, выпячиваясь на tolerance</param>
		private Primitive _CalculateZoneContour(Primitive zone, ref Primitive innerZone, float tolerance)
		{
			if (zone.GeometryType != GeometryType.Polygon)
				return null;

			// Non-polygons return null above, so lines and points get no contour.
			var contourZone = PrimitiveOp.BuildContours(zone);

            // Subtracting the previous zone, grown by tolerance, leaves only the new edge of the
            // fire. innerZone is replaced below, so successive calls must run in time order and
            // share one variable.
            if (innerZone != null)
                contourZone = PrimitiveOp.Substruction(contourZone, innerZone);

			try
			{
                innerZone = PrimitiveOp.Buffer(zone, tolerance, NUM_ROUND_POINTS);
			}
			catch
			{
                // If buffering fails, the unbuffered zone becomes the next inner zone.
                innerZone = zone;
			}

			return contourZone;
		}

		/// <summary>
		/// Получить контур леса
		/// </summary>
		private Primitive _GetForestZone(Grid forestGrid)
		{
			// The 0.5 level line of the forest grid serves as the forest outline. Single throws
			// unless exactly one primitive comes back.
			return GridOp.GetLevelLines(forestGrid, new[] { 0.5 }, 0.1).Single();
		}

		private void _FillWeatherAndSpeeds(ForestFireZoneForSertification zone, ForestFireInputData inputData)
		{
			if (inputData.Weathers == null || inputData.Weathers.Count == 0)
				return;

			var zoneTime = inputData.DetectionDateTime + TimeSpan.FromHours(zone.Time);

			// Picks the latest weather at or before the zone time. If every entry is later, the
			// earliest one is used.
			var weather = inputData.Weathers
					.Where(w => w.DateTime <= zoneTime)
					.OrderBy(w => w.DateTime)
					.LastOrDefault()
				??
				inputData.Weathers.OrderBy(w => w.DateTime).First();

			zone.Weather = weather;

			// A missing hazard class defaults to II and missing wind to speed 0, for both
			// coniferous and deciduous stands.
			zone.ConiferousFrontSpeed = ForestFireSpeedCalculator.CalcFrontSpeed(weather.FireHazard ?? FireHazardClass.II, inputData.FireType, ForestType.Coniferous, weather.Wind?.Speed ?? 0);
			zone.ConiferousFlankSpeed = ForestFireSpeedCalculator.CalcFlankSpeed(weather.FireHazard ?? FireHazardClass.II, inputData.FireType, ForestType.Coniferous, weather.Wind?.Speed ?? 0);
			zone.ConiferousRearSpeed = ForestFireSpeedCalculator.СalcRearSpeed(weather.FireHazard ?? FireHazardClass.II, inputData.FireType, ForestType.Coniferous, weather.Wind?.Speed ?? 0);
			zone.DeciduousFrontSpeed = ForestFireSpeedCalculator.CalcFrontSpeed(weather.FireHazard ?? FireHazardClass.II, inputData.FireType, ForestType.Deciduous, weather.Wind?.Speed ?? 0);
			zone.DeciduousFlankSpeed = ForestFireSpeedCalculator.CalcFlankSpeed(weather.FireHazard ?? FireHazardClass.II, inputData.FireType, ForestType.Deciduous, weather.Wind?.Speed ?? 0);
			zone.DeciduousRearSpeed = ForestFireSpeedCalculator.СalcRearSpeed(weather.FireHazard ?? FireHazardClass.II, inputData.FireType, ForestType.Deciduous, weather.Wind?.Speed ?? 0);
		}

		/// <summary>
		/// Recalc a bounding rectangle for a fire zone
		/// The bounding rectangle is changed in accordance with wind direction
		/// </summary>
		/// <param name="zone">Fire zone</param>
		private Primitive _CalcBoundingBox(Primitive zone, Weather weather)
		{
			// Points are rotated by minus the wind direction, the extremes are found in that
			// frame, and the corners are rotated back, so the box turns with the wind. With no
			// direction, 90 degrees is used. Direction 0 gives an ordinary axis-aligned box.
			var windAngleInRadians = -(weather.Wind?.Direction ?? 90) * Math.PI / 180;

			var cos = Math.Cos(windAngleInRadians);
			var sin = Math.Sin(windAngleInRadians);

			var minX = Double.PositiveInfinity;
			var maxX = Double.NegativeInfinity;
			var minY = Double.PositiveInfinity;
			var maxY = Double.NegativeInfinity;

			// Определить максимальные и минимальный размеры зоны
			foreach (Part part in zone)
			{
				foreach (PointF point in part)
				{
					var newX = point.X * cos + point.Y * sin;
					var newY = point.X * -sin + point.Y * cos;

					if (newX < minX)
						minX = newX;

					if (newX > maxX)
						maxX = newX;

					if (newY < minY)
						minY = newY;

					if (newY > maxY)
						maxY = newY;
				}
			}

			// Each corner applies the inverse of the rotation above, placing the box back in
			// working coordinates.
			return PrimitiveFactory.Polygon(CoordinateSystemCode, new[]
				{
					new PointF((float)(minX * cos + minY * -sin), (float)(minX * sin + minY * cos)),
					new PointF((float)(minX * cos + maxY * -sin), (float)(minX * sin + maxY * cos)),
					new PointF((float)(maxX * cos + maxY * -sin), (float)(maxX * sin + maxY * cos)),
					new PointF((float)(maxX * cos + minY * -sin), (float)(maxX * sin + minY * cos)),
				});
		}

        /// <summary>
        /// Working coordinate system for all geometry operations. Input is converted into it and
        /// results are converted out of it.
        /// </summary>
        public int CoordinateSystemCode { get; set; }

        /// <summary>
        /// When set, zones are created as ForestFireZoneForSertification with extra weather and
        /// speed data.
        /// </summary>
        public bool IsFillExtendedParameters { get; set; }

		#endregion

		#region public

		/// <summary>
		/// Вычислить зоны пожара
		/// </summary>
		/// <param name="inputData">Входные данные</param>
		/// <param name="fireGrid">Таблица пожара в соответствии со временем или null, если у погоды нет направления ветра, или нет класса опасности</param>
		public ForestFireResult Calculate(ForestFireInputData inputData, IGeoService geoService, Grid fireGrid, Grid forestGrid)
		{

			var result = new ForestFireResult();

            var fireZone = _GetInitialFireZone(inputData, geoService);

            // The start polygon serves as its own contour and as the first inner zone that
            // _CalculateZoneContour subtracts.
            Primitive firstFireZone = (fireZone.GeometryType == GeometryType.Polygon) ? fireZone : null;

            result.Zones.Add(_CreateForestFireZone(fireZone, firstFireZone, inputData, geoService, 0));

			// Without a fire grid, only the start zone is returned.
			if (fireGrid == null)
				return result;

			// The buffer width is half the diagonal of a square cell, e.g. StepX 100 gives 70.7.
			// The buffer is merged into the later zones.
			var redBuffer = PrimitiveOp.Buffer(fireZone, (float)(fireGrid.StepX / Math.Sqrt(2)), NUM_ROUND_POINTS);
			var forestZone = _GetForestZone(forestGrid);
			
			// В таблицах пожара указаны не времена в пути, а время создания данной зоны
			GridOp.Mul(fireGrid, -1);

			// Вычислить конечное время
			var endTime = _GetEndTime(inputData);

			// Если надо, вычислить промежуточные зоны

			if (inputData.StepTime > 0 && inputData.StepTime < endTime)
			{
				// Добавить все второстепенные зоны
				var levels = new List<double>();

				// The grid was negated in place just above, so the caller's grid is changed and
				// the levels are negative times. Example: StepTime 1 and endTime 3.5 give levels
				// -1, -2 and -3.
				for (var time = inputData.StepTime; time < endTime; time += inputData.StepTime)
				{
					levels.Add(-time);
				}

				// One level line is returned per requested level, indexed like levels.
				var fireTimeLines = GridOp.GetLevelLines(fireGrid, levels.ToArray(), 0.1);

				// Пройтись по всему массиву зон
				for (var index = 0; index < levels.Count; index++)
				{
					var fireTimeLine = fireTimeLines[index];

					// Empty levels are skipped, so the inner zone is not advanced for them.
					if (fireTimeLine.IsEmpty)
						continue;

					// Clipping to the forest outline limits spread to forest. The start buffer is
					// then merged back in.
					fireTimeLine = PrimitiveOp.Intersection(fireTimeLine, forestZone);
					fireTimeLine = PrimitiveOp.Union(fireTimeLine, redBuffer);

                    // The contour tolerance is a fifth of the grid step. This call replaces
                    // firstFireZone for the next level.
                    var zoneContour = _CalculateZoneContour(fireTimeLine, ref firstFireZone, (float)(fireGrid.StepX * 0.2));
                    
					// Положить зону
					var zone = _CreateForestFireZone(fireTimeLine, zoneContour, inputData, geoService, -levels[index]);
                    
					result.Zones.Add(zone);
				}
			}

            // Добавить заключительную зону

            var lastfireZone = GridOp.GetLevelLines(fireGrid, new [] { -endTime }, 0.1).Single();
		    
			// Получаем пересечение зоны с лесом
            lastfireZone = PrimitiveOp.Intersection(lastfireZone, forestZone);

			// Объединяем с красной зоной
			try
			{
                // If the union throws, the zone clipped to the forest is kept without the start
                // buffer.
                lastfireZone = PrimitiveOp.Union(lastfireZone, redBuffer);
			}
			catch (Exception) {}

			// Steps from endTime up to the forecast length repeat the final shape, since spread
			// stopped there. Example: Time 6 h, StepTime 2 and endTime 3 give zones at 0, 2, 4 and
			// 6.
			if (inputData.StepTime > 0)
			{
				// Добавить промежуточные зоны после конечного времени
				for (var time = inputData.StepTime; time < inputData.Time.TotalHours; time += inputData.StepTime)
				{
					if (time >= endTime)
					{
						// Добавить зону
						var zone = _CreateForestFireZone(lastfireZone, null, inputData, geoService, time);
						result.Zones.Add(zone);
					}
				}
			}

            // The final zone time is rounded to three decimals.
            var totalTime = Math.Round(inputData.Time.TotalHours, 3);

            // Положить зону
            var lastZone = _CreateForestFireZone(lastfireZone, null, inputData, geoService, totalTime);
			result.Zones.Add(lastZone);

            // The final zone's geometry is reported as the emergency zone.
            result.EmergencyZoneWkt = lastZone.FireZoneWkt;
            result.CoordSystemCode = inputData.OutputCoordSystemCode;

			return result;
		}

        /// <summary>
        /// Builds a result without a fire grid: every zone after the start is the same fixed
        /// buffer.
        /// </summary>
        public ForestFireResult GetNoFireHazardResult(ForestFireInputData inputData, IGeoService geoService)
        {
            var result = new ForestFireResult();

            var fireZone = _GetInitialFireZone(inputData, geoService);

            var firstFireZone = (fireZone.GeometryType == GeometryType.Polygon) ? fireZone : null;

            result.Zones.Add(_CreateForestFireZone(fireZone, firstFireZone, inputData, geoService, 0));

            // Зона распространения - это сам буфер
            var redBuffer = PrimitiveOp.Buffer(fireZone, FIRST_FIRE_HAZARD_CLASS_BUFFER, 10);

            // The step zones and the final zone all share redBuffer, so the area does not grow
            // with time.
            if (inputData.StepTime > 0)
            {
                // Добавить промежуточные зоны

                for (var time = inputData.StepTime; time < inputData.Time.TotalHours; time += inputData.StepTime)
                {
                    // Положить зону
                    var fz = _CreateForestFireZone(redBuffer, null, inputData, geoService, time);
                    fz.Time = time;
                    result.Zones.Add(fz);
                }
            }

            var totalTime = Math.Round(inputData.Time.TotalHours, 3);

            // Положить зону
            var lastZone = _CreateForestFireZone(redBuffer, null, inputData, geoService, totalTime);
            result.Zones.Add(lastZone);

            result.EmergencyZoneWkt = lastZone.FireZoneWkt;
            result.CoordSystemCode = inputData.OutputCoordSystemCode;

            return result;
        }

		#endregion
	}

	#endregion
}
