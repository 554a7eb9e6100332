using System;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.ReactorDestruction;
using Cylevo.CS3.Source.ReactorDestruction;
using Xunit;

namespace Cylevo.Tests.Engines
{
    public class ReactorDestructionTests
    {
        // Ветер 5 м/с (сильнее 4 м/с) - изотермия; направление 90°.
        private static Weather IsothermyWind5()
        {
            return new Weather
            {
                Cloudiness = Cloudiness.Clear,
                IsSnowCoverPresent = false,
                Wind = new Wind { Speed = 5, Direction = 90 }
            };
        }

        [Fact]
        public void GammaDoseInPoint()
        {
            // РБМК-1000, изотермия 5 м/с: P1 на оси в 20 км = 1.118 мЗв/ч (Rbmk1000-Gamma), Ky(20 км,
            // 0.5 км) = 0.249 (Ky-Isothermal). Облако (6 км/ч на 1 м/с, 30 км/ч) приходит через
            // 20 / 30 = 0.667 ч, облучение с 0.667 до 24 ч: Kd = 10.12 + (9.553 - 10.12) / 3 = 9.931
            // (Kd-Gamma, строки 0.5 и 1), доза 1.118 * 0.249 * 9.931 = 2.7646 мЗв; мощность дозы
            // через 24 ч: Kt(1, 24) = 0.2805, 1.118 * 0.249 * 0.2805 = 0.07809 мЗв/ч.
            var result = new GammaIrradiationCalculator().CalculateGammaIrradiationInPoint(new GammaIrradiationInPointInputData
            {
                ReactorType = ReactorType.Rbmk1000,
                Weather = IsothermyWind5(),
                X = 20,
                Y = 0.5,
                EndTime = TimeSpan.FromHours(24)
            });

            Assert.Equal(TimeSpan.FromHours(20.0 / 30), result.RadioactiveCloudArrivalTime);
            Assert.Equal(2.7646, result.Dose, 3);
            Assert.Equal(0.07809, result.DoseRate, 4);
        }

        [Fact]
        public void ZoneDepthNextToCellBeyondTable()
        {
            // Доза 7.5 мЗв (между строками 5 и 10), 2700 ч (четверть между 3m = 2160 ч и 6m = 4320 ч).
            // Угол "5 мЗв, 6m" - '*', он заменяется плоскостью через три других: 240.2 + 199.8 - 151.3
            // = 288.7; далее 252.325 и 163.425 по столбцам, 207.875 км между строками.
            var zone = new GammaIrradiationCalculator().CalculateGammaIrradiationZone(new GammaIrradiationZoneInputData
            {
                ReactorType = ReactorType.Rbmk1000,
                Weather = IsothermyWind5(),
                Dose = 7.5,
                EndTime = TimeSpan.FromHours(2700)
            }).Zone;

            Assert.Equal(207.875, zone.Depth, 6);
        }

        [Fact]
        public void IodineEvacuationZoneTakesChildrenDepth()
        {
            // Эвакуация (взрослые и дети вместе), йод: уровень А 50 мЗв, Б 500 мЗв; берётся большая
            // из глубин (Rbmk1000-Iodine-Depth, изотермия 5 м/с): дети 66.3 и 14.3 км.
            var zones = new ProtectiveMeasuresCalculator().CalculateProtectiveMeasuresZones(new ProtectiveMeasuresZonesInputData
            {
                ReactorType = ReactorType.Rbmk1000,
                Weather = IsothermyWind5(),
                EarlyPhaseDoseTime = TimeSpan.FromDays(1),
                MiddlePhaseDoseTime = TimeSpan.FromDays(10),
                IrradiationTypes = IrradiationTypes.Iodine
            }).Zones;

            var evacuation = zones[ProtectiveMeasures.Evacuation];
            Assert.Equal(66.3, evacuation.A.Depth, 6);
            Assert.Equal(14.3, evacuation.B.Depth, 6);
            Assert.Equal(IrradiationTypes.Iodine, evacuation.IrradiationTypeA);
        }
    }
}
