using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.ForestFire;
using Cylevo.CS3.Source.ForestFire;
using Cylevo.InterMap.Geometry;
using ForestFireType = Cylevo.CS3.Model.ForestFire.ForestFireType;

namespace Cylevo.CS3.Engine.ForestFire
{
    /// <summary> Постоянный алгоритм расчёта скоростей распространения лесного пожара</summary>
    public class ConstForestFireSpeedCalculator : IForestFireSpeedCalculator
    {
        /// <summary>
        /// Fixed front speed returned regardless of inputs; the fitting calculator overwrites it on
        /// every trial, so one instance's values change between calls.
        /// </summary>
        public double FrontSpeed { get; set; }

        public double FlankSpeed { get; set; }

        public double RearSpeed { get; set; }

        /// <summary> Расчёт скорости лесного пожара на фронте </summary>
        /// <See cref="Weather.FireHazardClass">Класс пожарной опасности</See>
        /// <See cref="ForestFireType">Вид пожара</See>
        /// <See cref="ForestType">Тип леса</See>
        public double CalcFrontSpeed(Weather.FireHazardClass weatherFireHazardClass, ForestFireType fireType, ForestType forestType, double windSpeed)
        {
            // Every argument is ignored: the result depends only on the property last assigned.
            return FrontSpeed;
        }

        /// <summary> Расчёт скорости лесного пожара на флангах</summary>
        public double CalcFlankSpeed(Weather.FireHazardClass weatherFireHazardClass, ForestFireType fireType, ForestType forestType, double windSpeed)
        {
            return FlankSpeed;
        }

        /// <summary> Расчёт скорости лесного пожара в тылу </summary>
        public double СalcRearSpeed(Weather.FireHazardClass weatherFireHazardClass, ForestFireType fireType, ForestType forestType, double windSpeed)
        {
            return RearSpeed;
        }
    }
}
