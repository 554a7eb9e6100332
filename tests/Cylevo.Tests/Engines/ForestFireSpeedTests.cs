/*
 * Tests the static front-speed lookup of ForestFireSpeedCalculator (m/h from hazard class, fire
 * type, forest type and wind speed): which hazard classes share a table, and where ground-fire
 * speed jumps with wind.
 */
using Cylevo.CS3.Model.ForestFire;
using Cylevo.CS3.Source.ForestFire;
using Xunit;
using FireHazardClass = Cylevo.CS3.Model.Common.Weather.FireHazardClass;

namespace Cylevo.Tests.Engines
{
    public class ForestFireSpeedTests
    {
        [Fact]
        public void HazardClassesPickTables()
        {
            // Лиственный лес, ветер 1 м/с (4-й столбец): класс II - 10 м/ч, классы III и V - таблица
            // класса 3, 18 м/ч; класс I - пожара нет.
            Assert.Equal(10, ForestFireSpeedCalculator.CalcFrontSpeed(FireHazardClass.II, ForestFireType.Upper, ForestType.Deciduous, 1));
            Assert.Equal(18, ForestFireSpeedCalculator.CalcFrontSpeed(FireHazardClass.III, ForestFireType.Upper, ForestType.Deciduous, 1));
            // Class V returns the same 18 m/h as class III, so both use one table.
            Assert.Equal(18, ForestFireSpeedCalculator.CalcFrontSpeed(FireHazardClass.V, ForestFireType.Upper, ForestType.Deciduous, 1));
            Assert.Equal(0, ForestFireSpeedCalculator.CalcFrontSpeed(FireHazardClass.I, ForestFireType.Upper, ForestType.Deciduous, 1));
        }

        /// <summary>
        /// Ground-fire speed jumps between these winds; 5 m/s itself still gives the lower 120 m/h.
        /// </summary>
        [Theory]
        [InlineData(5, 120)]
        [InlineData(5.5, 450)]
        public void GroundFireFrontSpeedStepsAtFiveMetresPerSecond(double wind, double speed)
        {
            Assert.Equal(speed, ForestFireSpeedCalculator.CalcFrontSpeed(FireHazardClass.III, ForestFireType.Ground, ForestType.Coniferous, wind));
        }
    }
}
