using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Engine.Oil.OilSpillage;
using Cylevo.CS3.Model.Oil.OilSpillage;
using Cylevo.CS3.Provider.Relief.File;
using Cylevo.CS3.Service.Wcf.Oil.OilSpillage;
using Cylevo.InterMap.Geometry;
using Xunit;

namespace Cylevo.Tests.Engines
{
    [Collection(Providers.CommonSettingsCollection.Name)]
    public class OilSpillageTests : IDisposable
    {
        private const double X0 = 4400000, Y0 = 7900000;
        private readonly string _reliefFile = Path.Combine(Path.GetTempPath(), "relief" + Guid.NewGuid().ToString("N") + ".xyz");
        private readonly string _configFile = Path.Combine(Path.GetTempPath(), "Cylevo.CS3." + Guid.NewGuid().ToString("N") + ".config");

        public OilSpillageTests()
        {
            // Ровный рельеф 41×41 узел с шагом 10 м (3857) вокруг точки разлива; образец настроек
            // района со ссылкой на него.
            var xyz = new StringBuilder();
            for (int i = -20; i <= 20; i++)
                for (int j = -20; j <= 20; j++)
                    xyz.AppendLine(FormattableString.Invariant($"{X0 + j * 10},{Y0 + i * 10},100"));
            File.WriteAllText(_reliefFile, xyz.ToString());
            string sample = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Models", "Data", "Cylevo.CS3.Area.config"));
            File.WriteAllText(_configFile, sample.Replace("/usr/share/cylevo/prognoz/MapData/relief.grd", _reliefFile));
            Assert.True(CommonSettings.FromXml(_configFile));
        }

        public void Dispose()
        {
            File.Delete(_reliefFile);
            File.Delete(_configFile);
        }

        [Fact]
        public void ServiceRefusesSpillWithoutLicenceAndCountsForces()
        {
            var service = new OilSpillageService();

            var task = new OilSpillageTask { InputData = new OilSpillageInputData { Longitude = X0, Latitude = Y0, InputCoordSystemCode = 3857, OutputCoordSystemCode = 3857, Volume = 10 } };
            var error = Assert.Throws<AggregateException>(() => service.ExecuteTask(task));
            Assert.IsType<UnauthorizedAccessException>(error.InnerException);

            // Результат, как его пишет модуль: 10 м³, пятно 20×20 м = 0,04 га, 2 м³ попали в реку.
            task.Result = new OilSpillageResult { Volume = 10, SpillageZoneWkt = Square(X0, Y0, 10).ToWkt() };
            task.Result.OilWaterContactPoints.Add(new OilWaterContactPoint { Volume = 2 });
            var forces = service.CalculateRequiredForcesAndEquipment(new RequiredForcesAndEquipmentTaskInputData(task));

            // Настройки по умолчанию: Kк = Kи = 0,7, T = 12 ч, нефтесборщик 100 т/ч, река 20 м, 0,5 м/с.
            // Производительность 10·0,7/(12·0,7) = 0,8333, нефтесборщиков 1. Периметр круга 0,04 га:
            // 2π·sqrt(400/π) = 70,90 м; бульдозеров ceil(0,7·70,90/2·0,7/360) = 1, экскаваторов
            // ceil(0,25·70,90/3·0,7/336) = 1; персонал (1+1)·2+1 = 5, ceil(1·2,5+0,5) = 3, доставка 3, всего 11.
            // Течение 0,5 м/с: угол 40°, бон 2·20/sin 40° = 62,23 м, берегозащита 2·20·cos 40° = 30,64 м.
            Assert.Equal(0.8333, forces.TotalPerformanceOilSkimmer, 4);
            Assert.Equal(1, forces.TotalOilSkimmerQuantity);
            Assert.Equal(1, forces.BulldozerQuantity);
            Assert.Equal(1, forces.ExcavatorQuantity);
            Assert.Equal(11, forces.AllForceQuantity);
            Assert.Equal(62.23, forces.OilBoomLength, 2);
            Assert.Equal(30.64, forces.ShoreProtectionLength, 2);
        }

        [Fact]
        public void GroundSpillOnFlatReliefTakesEmpiricalArea()
        {
            // Расчет зоны загрязнения (внутренний класс модуля за проверкой лицензии).
            var calculatorType = typeof(OilSpillageModule).Assembly.GetType("Cylevo.CS3.Engine.Oil.OilSpillage.OilPollutionZoneCalculator");
            object calculator = Activator.CreateInstance(calculatorType, true);
            object result = calculatorType.GetMethod("CalculateOilPollutionZone")
                .Invoke(calculator, new object[] { new FileReliefService(_reliefFile, 3857), null, new PointD(X0, Y0), 10.0 });

            // Без воды вся нефть на земле; площадь свободного растекания 53,3·V^0,89 = 53,3·10^0,89 = 413,74 м².
            double area = (double)result.GetType().GetProperty("GroundPollutionZoneArea").GetValue(result);
            var zone = (Primitive)result.GetType().GetProperty("GroundPollutionZone").GetValue(result);
            Assert.Equal(413.74, area, 2);
            Assert.Equal(10.0, (double)result.GetType().GetProperty("OilOnGroundVolume").GetValue(result));
            // Контур покрытия подбирается под эту площадь (с точностью до ячейки 10×10 м) вокруг точки разлива.
            Assert.InRange(zone.GetArea(), 413.74 - 100, 413.74 + 100);
            Assert.True(PrimitiveOp.IsPointInside(new PointD(X0, Y0).ToPointF(), zone, true));
        }

        [Fact]
        public void RiverOilLossesAlongSegments()
        {
            var narrow = new RiverSegment { Width = 5, Length = 2000, Speed = 0.5 };
            var wide = new RiverSegment { Width = 50, Length = 1000, Speed = 1 };

            var points = new RiverOilPollutionCalculator().Calculate(10, new[] { narrow, wide });

            // Поглощение на км 1/(2 + 98·(B-5)/45): 0,5 для 5 м, 0,01 для 50 м. После 2 км узкой реки
            // остается 10·e^-1 = 3,6788 т (через 4000 с), после 1 км широкой 3,6788·e^-0,01 = 3,6422 т
            // (через 5000 с); остаток больше 1 т дает точку в конце последнего участка.
            Assert.Equal(new[] { 10, 3.6788, 3.6422 }, points.Select(p => Math.Round(p.Volume, 4)));
            Assert.Equal(new[] { 0, 1.1111, 1.3889 }, points.Select(p => Math.Round(p.Time, 4)));
            Assert.Equal(new[] { 0.0, 2000, 3000 }, points.Select(p => p.Pos));
            Assert.Same(wide, points.Last().Segment);
        }

        [Fact]
        public void RiverNarrowerThanFiveMetresAbsorbsOilAsFiveMetreRiver()
        {
            // Река 3 м поглощает, как река 5 м (0,5 на км): после 2 км остается 10·e^-1 = 3,6788 т,
            // объем нефти по течению не растет.
            var points = new RiverOilPollutionCalculator().Calculate(10, new[] { new RiverSegment { Width = 3, Length = 2000, Speed = 0.5 } });

            Assert.Equal(new[] { 10, 3.6788 }, points.Select(p => Math.Round(p.Volume, 4)));
        }

        private static Primitive Square(double x, double y, double half)
        {
            return Primitive.FromWkt(FormattableString.Invariant($"POLYGON(({x - half} {y - half},{x + half} {y - half},{x + half} {y + half},{x - half} {y + half},{x - half} {y - half}))"));
        }
    }
}
