using System;
using System.Linq;
using Cylevo.CS3.Model.ForestFire;
using Cylevo.InterMap.Geometry;

namespace Cylevo.CS3.Engine.ForestFire
{
    /// <summary>
    /// Растет и вперед, и назад.
    /// Высчитывает приближенный "экстент" пожара.
    /// </summary>
    public class ForestFireExtentCalculator
    {
        /// <summary>
        /// В сторону (послнечной) роза ветров прибавляется некий запас.
        /// </summary>
        private const double RESERVE_RATIO = 1.2;
        
        /// <summary>
        /// Дистанция, на которую растет экстент, для случая когда "роза ветров" вырождается в точку.
        /// </summary>
        private const double RESERVE_DISTANCE = 100;

        /// <summary>
        /// Estimates the area the fire can reach by summing, along each of 360 one-degree bearings,
        /// the largest of the deciduous and coniferous speeds over the weather periods, then
        /// widening the initial zone's extent by the extreme X and Y offsets with a reserve.
        /// </summary>
        public ExtentD Calculate(ForestFireInputData inputData, Primitive initialFireZone)
        {
            // Вычисляет приближенный экстент пожара. Используем полигон очага пожара.
            // Вдоль 360 румбов, с шагом 1 градус, вычисляем максимальное относительное удалениие от объекта(координаты по Х и Y в метрах)
            // Максимальное удаление по X дает минимальную и максимальную границу по X; 
            // Максимальное удаление по Y дает минимальную и максимальную границу по Y.
            //
            // Для каждого румба берем наибольшую из скоростей для лиственного и хвойного леса.

            ForestFireSpeedInterpolator speedCalc = new ForestFireSpeedInterpolator { FireType = inputData.FireType, ForestType = ForestType.Deciduous };
            // Two interpolators are kept so that each bearing takes the faster of the two forest
            // types, giving an upper bound on spread.
            ForestFireSpeedInterpolator coniferousSpeedCalc = new ForestFireSpeedInterpolator { FireType = inputData.FireType, ForestType = ForestType.Coniferous };
            
            // The bounds start at zero so that the extent can only grow, never shrink below the
            // initial zone's own extent.
            var minX = 0d; // минус вверх, это по X
            var minY = 0d; // минус на запад, это -по Y
            var maxX = 0d; // плюс вниз, это +по X
            var maxY = 0d; // плюс на восток, это+ по Y
            
            // пробегаем по каждому из 360 румбов, с шагом в 1 градус, и вычисляем оценку максимального удаления фронта пожара от начального объекта по X и Y.
            for (int i = 0; i < 360; i++)
            {
                // Bearing i is used both as the angle passed to CalculateFireSpeed and for the X/Y
                // projection, so the speed and the offset share one angle convention.
                var cos = Math.Cos(i * Math.PI / 180);
                var sin = Math.Sin(i * Math.PI / 180);

                double sumX = 0d;
                double sumY = 0d;
                // Hours since detection at which the current weather period starts; the first
                // period is taken to start at detection.
                double periodStartHours = 0d;

                // Считаем что ветер дует постоянно
                for (int j = 0; j < inputData.Weathers.Count; j++)
                {
                    speedCalc.Weather = inputData.Weathers[j];
                    coniferousSpeedCalc.Weather = inputData.Weathers[j];
                    var deciduousSpeed = speedCalc.CalculateFireSpeed(i);
                    var coniferousSpeed = coniferousSpeedCalc.CalculateFireSpeed(i);
                    var fireSpeed = Math.Max(deciduousSpeed, coniferousSpeed);

                    double periodEndHours;
                    // A period ends where the next one begins; the last one runs until the
                    // forecast time inputData.Time.
                    if (j + 1 < inputData.Weathers.Count)
                    {
                        periodEndHours = (inputData.Weathers[j + 1].DateTime - inputData.DetectionDateTime).TotalHours;
                    }
                    else
                    {
                        periodEndHours = inputData.Time.TotalHours;
                    }
                    // Stops summing once period boundaries stop increasing, so out-of-order
                    // weather or a forecast shorter than the last period start adds no negative
                    // distance.
                    if (periodEndHours < periodStartHours)
                    {
                        break;
                    }
                    // Example: speed 200 per hour for 3 hours at bearing 0 gives sumX +=
                    // 1*200*3 = 600 and sumY += 0.
                    sumX += cos*fireSpeed*(periodEndHours - periodStartHours);
                    sumY += sin*fireSpeed*(periodEndHours - periodStartHours);
                    periodStartHours = periodEndHours;
                }
            
                // The else-if is sound because minX starts at 0 and maxX never goes below 0: a
                // value under minX can never also exceed maxX.
                if (sumX < minX)
                {
                    minX = sumX;
                }
                else if (sumX > maxX)
                {
                    maxX = sumX;
                }

                if (sumY < minY)
                {
                    minY = sumY;
                }
                else if (sumY > maxY)
                {
                    maxY = sumY;
                }
            }

            // The cast yields the extent that is then grown and returned.
            ExtentD retVal = (ExtentD)initialFireZone.Extent;

            // minX is never positive, so -minX*RESERVE_RATIO + RESERVE_DISTANCE is a positive
            // margin. Example: minX = -500 moves XMin down by 500*1.2 + 100 = 700.
            retVal.XMin -= (-minX * RESERVE_RATIO + RESERVE_DISTANCE);
            retVal.YMin -= (-minY * RESERVE_RATIO + RESERVE_DISTANCE);
            // RESERVE_DISTANCE is still added when no spread is found in a direction, so the
            // extent is never equal to the bare fire zone.
            retVal.XMax += maxX * RESERVE_RATIO + RESERVE_DISTANCE;
            retVal.YMax += maxY * RESERVE_RATIO + RESERVE_DISTANCE;
            return retVal;
        }
    }
}
