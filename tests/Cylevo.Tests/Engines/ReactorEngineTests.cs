using System;
using System.IO;
using System.Linq;
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Engine.ReactorDestruction;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.ReactorDestruction;
using Cylevo.InterMap.Geometry;
using Xunit;

namespace Cylevo.Tests.Engines
{
    /// <summary>
    /// Модуль аварии на АЭС (056): реактор ВВЭР-1000 в начале координат системы расчётов (3857),
    /// ветер северный (0°) 5 м/с - изотермия, след идёт на юг (-Y).
    /// </summary>
    [Collection(Providers.CommonSettingsCollection.Name)]
    public class ReactorEngineTests
    {
        private readonly EvacuationGeoService _geo = new EvacuationGeoService();

        public ReactorEngineTests()
        {
            // Расчёт пострадавших создаёт картографический сервис по типу из настроек.
            string file = Path.Combine(Path.GetTempPath(), "Cylevo.CS3.Reactor." + Guid.NewGuid().ToString("N") + ".config");
            File.WriteAllText(file,
                "<Cylevo.Configuration defaultCS=\"3857\"><providers>" +
                "<geoProvider type=\"Cylevo.Tests.Engines.EvacuationGeoService, Cylevo.Tests\"/>" +
                "</providers></Cylevo.Configuration>");
            Assert.True(CommonSettings.FromXml(file));
            File.Delete(file);
            EvacuationGeoService.Layers.Clear();
        }

        private static ReactorDestructionTaskInputData Input()
        {
            return new ReactorDestructionTaskInputData
            {
                ReactorType = ReactorType.Wwer1000,
                Weather = new Weather
                {
                    Cloudiness = Cloudiness.Clear,
                    IsSnowCoverPresent = false,
                    Wind = new Wind { Speed = 5, Direction = 0 }
                },
                CoordSystemCode = 3857,
                OutputCoordSystemCode = 3857,
                EndTime = 24,
                EarlyPhaseDoseTime = TimeSpan.FromDays(1),
                MiddlePhaseDoseTime = TimeSpan.FromDays(10),
                DateTime = new DateTime(2024, 1, 10, 12, 0, 0)
            };
        }

        [Fact]
        public void GammaDoseRateInPoint()
        {
            // Точка (500, -20000): 20 км по следу и 0.5 км от оси. P1 на оси (Wwer1000-Gamma, 20 км,
            // изотермия 5 м/с) = 0.3354 мЗв/ч, Ky(20 км, 0.5 км) = 0.249 (Ky-Isothermal), спад к
            // 24 ч Kt(1, 24) = 0.2805 (Kt-Gamma): 0.3354 * 0.249 * 0.2805 = 0.023426 мЗв/ч.
            double doseRate = Input().GetGammaIrradiationInPoint("POINT(500 -20000)", _geo);
            Assert.Equal(0.023426, doseRate, 5);

            // Ближе 3 км от реактора методика не применяется.
            Assert.ThrowsAny<Exception>(() => Input().GetGammaIrradiationInPoint("POINT(0 -2000)", _geo));
        }

        [Fact]
        public void EvacuationRouteAcrossTrace()
        {
            // Маршрут поперёк следа в 20 км: от (-1000, -20000) до (1000, -20000), то есть от y = -1
            // до y = 1 км; на оси добавляется точка (20, 0). Длина 2 км, 20 км/ч - 0.1 ч. Выезд через
            // 1 ч (Kt = 1): мощности 0.3354 * 0.004 (Ky(20, 1)), 0.3354, 0.3354 * 0.004; по трапециям
            // (0.0013416 * 1 + 0.3354 * 2 + 0.0013416 * 1) / (2 * 20) = 0.0168371 мЗв.
            var input = Input();
            input.StartTimeInPoint = TimeSpan.FromHours(1);
            var result = input.GetEvacuationIrradiation("LINESTRING(-1000 -20000,1000 -20000)", 20, _geo);

            Assert.Equal(2, result.Length, 6);
            Assert.Equal(TimeSpan.FromHours(0.1), result.Duration);
            Assert.Equal(0.0168371, result.Dose, 6);
        }

        [Fact]
        public void GammaZoneEllipseAlongTrace()
        {
            var task = new ReactorDestructionTask { InputData = Input() };
            task.Calculate(_geo);

            // Доза 5 мЗв за 24 ч (Vver-Isothermy-4mps-Depth, строка 5, столбец 1d): глубина 17.4 км,
            // ширина 17.4 * 0.03 = 0.522 км, площадь 17.4 * 0.522 * 0.8 = 7.26624 км2. Эллипс от
            // реактора на юг: полуоси 8700 и 261 м, центр (0, -8700).
            var zone = task.Result.GammaIrradiationZones.First();
            Assert.Equal("5", zone.Comments);
            Assert.Equal(17.4, zone.Depth.Value, 6);
            Assert.Equal(0.522, zone.Width.Value, 6);
            Assert.Equal(7.26624, zone.Area.Value, 6);
            var extent = Primitive.FromWkt(zone.Wkt).Extent;
            Assert.Equal(-261, extent.XMin, 0);
            Assert.Equal(261, extent.XMax, 0);
            Assert.Equal(-17400, extent.YMin, 0);
            Assert.Equal(0, extent.YMax, 0);

            // 100 мЗв за сутки - глубина 2.4 км, меньше 3 км: зоны нет.
            Assert.True(task.Result.GammaIrradiationZones.Single(z => z.Comments == "100").IsEmpty);
            // Ось следа - до конца самой глубокой зоны.
            var axis = Primitive.FromWkt(task.Result.TraceAxisWkt)[0].Points;
            Assert.Equal(0, axis[1].X, 0);
            Assert.Equal(-17400, axis[1].Y, 0);
        }
    }
}
