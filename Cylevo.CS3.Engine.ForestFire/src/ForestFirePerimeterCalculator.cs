using System;

using Cylevo.CS3.Engine.Common.Helpers;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.ForestFire;
using Cylevo.CS3.Source.ForestFire;
using Cylevo.InterMap.Geometry;

namespace Cylevo.CS3.Engine.ForestFire
{
    /// <summary>
    /// Расчет времени распространения фронта от течки зажигания.
    /// </summary>
    public class ForestFirePerimeterCalculator
    {
        #region Methods

        /// <summary>
        /// Расчет длин фронта по контурам площадей.
        /// </summary>
        /// <param name="inputData">Входные данные по моделированию зоны лесного пожара.</param>
        /// <param name="time">Время моделирования.</param>
        /// <returns>Полный периметр фронта.</returns>
        public double CalculatePerimeter(ForestFireInputData inputData, IGeoService geoService, double time)
        {
            // The ignition area is transformed from the input coordinate system into the output
            // one, so the perimeter is measured in output-system units.
            Primitive contourArea = GetInitialFireZone(inputData, geoService);
            double perimeter;

            // A point source starts with zero perimeter; only the spread term below adds length.
            if (contourArea.GeometryType == GeometryType.Point)
            {
                perimeter = 0;
            }
            else
            {
                perimeter = PrimitiveOp.GetPerimeter(contourArea);
            }

            double nextHours = 0;
            int i = 0;
            // Each pass covers one weather interval, from its offset to the next record's offset
            // from detection capped at time, or to time for the last record. Indexing assumes Weathers is
            // non-empty and that the offsets grow; if the next offset is not past the current one,
            // the duration is zero or negative.
            while (nextHours < time)
            {
                Weather currentWeather = inputData.Weathers[i];
                double currentHours = nextHours;

                if (i + 1 < inputData.Weathers.Count)
                {
                    nextHours = Math.Min((inputData.Weathers[i + 1].DateTime - inputData.DetectionDateTime).TotalHours, time);
                }
                else
                {
                    nextHours = time;
                }

                double duration = nextHours - currentHours;

                double windSpeed = (currentWeather.Wind != null && currentWeather.Wind.Speed.HasValue) ?
                                   currentWeather.Wind.Speed.Value : 0;
                // A record without a fire hazard class is treated as class I.
                double frontSpeed = ForestFireSpeedCalculator.CalcFrontSpeed(
                    currentWeather.FireHazard ?? Weather.FireHazardClass.I,
                    inputData.FireType,
                    inputData.ForestType,
                    windSpeed);

                // Growth per interval is 3.3 times the front speed times the hours; for example,
                // speed 2 for 1.5 h adds 3.3 * 2 * 1.5 = 9.9.
                perimeter += 3.3 * frontSpeed * duration;
                i++;
            }

            return perimeter;
        }

        /// <summary>
        /// Получение исходной зоны пожара, полученной согласно входным данным.
        /// </summary>
        private Primitive GetInitialFireZone(ForestFireInputData inputData, IGeoService geoService)
        {
            Primitive primitive = PrimitiveHelper.ToPrimitiveFromWkt(inputData.FirePlaceWkt);
            primitive = geoService.Transform(
                primitive,
                inputData.InputCoordSystemCode,
                inputData.OutputCoordSystemCode);
            return primitive;
        }

        #endregion Methods
    }
}
