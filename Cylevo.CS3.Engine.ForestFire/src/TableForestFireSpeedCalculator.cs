using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.ForestFire;
using Cylevo.CS3.Source.ForestFire;

namespace Cylevo.CS3.Engine.ForestFire
{
    /// <summary> Табличный алгоритм расчёта скоростей распространения лесного пожара (таблицы ForestFireSpeedCalculator) </summary>
    public class TableForestFireSpeedCalculator : IForestFireSpeedCalculator
    {
        /// <summary> Расчёт скорости лесного пожара на фронте </summary>
        public double CalcFrontSpeed(Weather.FireHazardClass weatherFireHazardClass, ForestFireType fireType, ForestType forestType, double windSpeed)
        {
            return ForestFireSpeedCalculator.CalcFrontSpeed(weatherFireHazardClass, fireType, forestType, windSpeed);
        }

        /// <summary> Расчёт скорости лесного пожара на флангах</summary>
        public double CalcFlankSpeed(Weather.FireHazardClass weatherFireHazardClass, ForestFireType fireType, ForestType forestType, double windSpeed)
        {
            return ForestFireSpeedCalculator.CalcFlankSpeed(weatherFireHazardClass, fireType, forestType, windSpeed);
        }

        /// <summary> Расчёт скорости лесного пожара в тылу </summary>
        public double СalcRearSpeed(Weather.FireHazardClass weatherFireHazardClass, ForestFireType fireType, ForestType forestType, double windSpeed)
        {
            return ForestFireSpeedCalculator.СalcRearSpeed(weatherFireHazardClass, fireType, forestType, windSpeed);
        }
    }
}
