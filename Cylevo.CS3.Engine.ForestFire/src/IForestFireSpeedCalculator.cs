using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.ForestFire;

namespace Cylevo.CS3.Engine.ForestFire
{
    /// <summary> Алгоритм расчёта скоростей распространения лесного пожара (м/мин) </summary>
    public interface IForestFireSpeedCalculator
    {
        /// <summary> Расчёт скорости лесного пожара на фронте </summary>
        double CalcFrontSpeed(Weather.FireHazardClass weatherFireHazardClass, ForestFireType fireType, ForestType forestType, double windSpeed);

        /// <summary> Расчёт скорости лесного пожара на флангах</summary>
        double CalcFlankSpeed(Weather.FireHazardClass weatherFireHazardClass, ForestFireType fireType, ForestType forestType, double windSpeed);

        /// <summary> Расчёт скорости лесного пожара в тылу </summary>
        double СalcRearSpeed(Weather.FireHazardClass weatherFireHazardClass, ForestFireType fireType, ForestType forestType, double windSpeed);
    }
}
