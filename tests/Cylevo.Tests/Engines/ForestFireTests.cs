using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cylevo.CS3.Engine.Common;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Engine.ForestFire;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.ForestFire;
using Cylevo.CS3.Provider.Geo.InterMap;
using Cylevo.CS3.Service.Wcf.ForestFire;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids;
using Xunit;
using static Cylevo.Tests.Providers.MapData;

namespace Cylevo.Tests.Engines
{
    [Collection(Providers.CommonSettingsCollection.Name)]
    public class ForestFireTests
    {
        /// <summary>
        /// Ровный рельеф (высота 0 м везде, EPSG:3857, шаг 10 м)
        /// </summary>
        private class FlatRelief : IReliefService
        {
            public string Name => "Ровный рельеф";
            public string Description => null;
            public int CoordSystemCode => 3857;
            public double GridStep => 10;
            public ExtentD GetExtent() => new ExtentD(-10000, -10000, 10000, 10000, 3857);
            public Task<double> ReliefPointAsync(PointD point) => Task.FromResult(0.0);

            public Task<Grid> ReliefMatrixAsync(SpatialMatrixProperties properties)
            {
                return Task.FromResult(new Grid(new double[properties.SizeY, properties.SizeX], properties.Extent, 3857));
            }
        }

        /// <summary>
        /// Поставщик матрицы леса, у которого нет матрицы на район пожара
        /// </summary>
        public class NoForestMatrix : IReliefService
        {
            public NoForestMatrix(string initString, int coordSystemCode) { }
            public string Name => "Нет матрицы леса";
            public string Description => null;
            public int CoordSystemCode => 3857;
            public double GridStep => 10;
            public ExtentD GetExtent() => new ExtentD(-10000, -10000, 10000, 10000, 3857);
            public Task<double> ReliefPointAsync(PointD point) => Task.FromResult(0.0);
            public Task<Grid> ReliefMatrixAsync(SpatialMatrixProperties properties) => Task.FromResult<Grid>(null);
        }

        /// <summary>
        /// Хвойный лес 2x2 км, очаг - квадрат 40x40 м в центре; верховой пожар, IV класс опасности,
        /// ветер 3 м/с с запада (направление 270°), прогноз на 1 ч, шаг сетки 10 м
        /// </summary>
        private static ForestFireInputData LoadForest(string taskSettings = "", string providersXml = "")
        {
            LoadSettings(new Dictionary<string, MapObject[]>
            {
                [nameof(GeoLayerType.ForestLayer)] = new[] { Object("POLYGON((-1000 -1000, 1000 -1000, 1000 1000, -1000 1000, -1000 -1000))") },
                [nameof(GeoLayerType.ForestCoverGridGenerated)] = new MapObject[0]
            }, taskSettings, providersXml: $"<reliefProvider type=\"{typeof(FlatRelief).AssemblyQualifiedName}\"/>" + providersXml);
            var detection = new DateTime(2020, 7, 1, 12, 0, 0);
            var input = new ForestFireInputData
            {
                FirePlaceWkt = "POLYGON((-20 -20, 20 -20, 20 20, -20 20, -20 -20))",
                InputCoordSystemCode = 3857,
                OutputCoordSystemCode = 3857,
                FireType = ForestFireType.Upper,
                ForestType = ForestType.Coniferous,
                DetectionDateTime = detection,
                Time = TimeSpan.FromHours(1),
                StepTime = 1,
                StepX = 10,
                StepY = 10
            };
            input.Weathers.Add(new Weather
            {
                DateTime = detection,
                Wind = new Wind { Direction = 270, Speed = 3 },
                FireHazard = Weather.FireHazardClass.IV
            });
            return input;
        }

        [Fact]
        public void ModuleRefusesWithoutLicence()
        {
            var input = LoadForest();
            var task = new ForestFireTask { InputData = input };
            Assert.Throws<UnauthorizedAccessException>(() => ForestFireModule.Calculate(task, new FlatRelief(), new InterMapGeoService()));
        }

        [Fact]
        public void FireSpreadsOverFlatGroundForOneHour()
        {
            var input = LoadForest();
            var geoService = new InterMapGeoService();
            new ForestFireService(); // передаёт модулю настройки forestFireTask, как при каждом расчёте службы

            // Как ForestFireModule.Calculate за проверкой лицензии: сетка времени прихода огня, затем зоны.
            var gridCalculator = new ForestFireGridCalculator { CoordinateSystemCode = 3857,
                CalculationDistance = ForestFireModule.CalculationDistance, IsLimitByReliefExtent = ForestFireModule.IsLimitByReliefExtent };
            var fireGrid = gridCalculator.Calculate(input, new FlatRelief(), geoService);

            // По ветру от края очага огонь идёт со скоростью фронта: узел сетки в строке центра
            // очага, первый за краем x = 20, загорается через (x - 20) / 62 ч.
            int row = Enumerable.Range(0, fireGrid.EndRow).OrderBy(r => Math.Abs(fireGrid.GetPoint(r, 0).Y)).First();
            int col = Enumerable.Range(0, fireGrid.EndCol).First(c => fireGrid.GetPoint(row, c).X > 20);
            Assert.Equal((fireGrid.GetPoint(row, col).X - 20) / 62, fireGrid[row, col], 4);
            // Узлы внутри очага горят с начала.
            int inside = Enumerable.Range(0, fireGrid.EndCol).OrderBy(c => Math.Abs(fireGrid.GetPoint(row, c).X)).First();
            Assert.Equal(0, fireGrid[row, inside]);

            var zoneCalculator = new ForestFireZoneCalculator { CoordinateSystemCode = 3857, IsFillExtendedParameters = true };
            var result = zoneCalculator.Calculate(input, geoService, fireGrid, gridCalculator.ForestGrid);

            // Класс IV берёт таблицы класса 3; хвойный лес, ветер 3 м/с (столбец 3 м/с): фронт 62,
            // фланг 30, тыл 16,5 м/ч.
            var zone = (ForestFireZoneForSertification)result.Zones.Last();
            Assert.Equal(1, zone.Time);
            Assert.Equal(62, zone.ConiferousFrontSpeed);
            Assert.Equal(30, zone.ConiferousFlankSpeed);
            Assert.Equal(16.5, zone.ConiferousRearSpeed);

            // Ветер с запада гонит огонь на восток. За 1 ч на ровном месте край очага (±20 м) уходит
            // по ветру на 62 м (x = 82), против ветра на 16,5 м (x = -36,5), а боковые края - на
            // ширину "груши" скоростей, радиус её передней окружности равен фланговой скорости 30 м
            // (y = ±50). Допуск 0,5 м: шаг сетки по экстенту чуть больше заданных 10 м.
            var extent = Primitive.FromWkt(zone.FireZoneWkt).Extent;
            Assert.Equal(82, extent.XMax, 0.5);
            Assert.Equal(-36.5, extent.XMin, 0.5);
            Assert.Equal(50, extent.YMax, 0.5);
            Assert.Equal(-50, extent.YMin, 0.5);
            Assert.Equal(extent.XMax, Primitive.FromWkt(result.EmergencyZoneWkt).Extent.XMax);
        }

        [Fact]
        public void WithoutForestMatrixOnlyInitialZoneIsReturned()
        {
            var input = LoadForest("<forestFireTask useForestGrid=\"true\"/>",
                $"<forestProvider type=\"{typeof(NoForestMatrix).AssemblyQualifiedName}\" coordSystemCode=\"3857\"/>");
            var geoService = new InterMapGeoService();
            new ForestFireService();

            // Матрица леса включена в настройках, но на район очага её нет: сетки распространения нет.
            var gridCalculator = new ForestFireGridCalculator { CoordinateSystemCode = 3857,
                CalculationDistance = ForestFireModule.CalculationDistance, IsLimitByReliefExtent = ForestFireModule.IsLimitByReliefExtent };
            var fireGrid = gridCalculator.Calculate(input, new FlatRelief(), geoService);
            Assert.Null(fireGrid);

            // Без сетки остаётся только очаг.
            var result = new ForestFireZoneCalculator { CoordinateSystemCode = 3857 }.Calculate(input, geoService, fireGrid, gridCalculator.ForestGrid);
            var zone = result.Zones.Single();
            Assert.Equal(0, zone.Time);
            Assert.Equal(20, Primitive.FromWkt(zone.FireZoneWkt).Extent.XMax, 3);
        }

        [Fact]
        public void ExtendedZoneParametersTakeWeatherWithoutWind()
        {
            var input = LoadForest();
            // Погода без данных о ветре; сетки распространения нет, в результате только очаг.
            input.Weathers[0].Wind = null;

            var zoneCalculator = new ForestFireZoneCalculator { CoordinateSystemCode = 3857, IsFillExtendedParameters = true };
            var result = zoneCalculator.Calculate(input, new InterMapGeoService(), null, null);

            // Без ветра описывающий прямоугольник строится по осям (ветер 90°): это габарит очага 40x40 м.
            var zone = (ForestFireZoneForSertification)result.Zones.Single();
            Assert.Null(zone.Weather.Wind);
            var box = Primitive.FromWkt(zone.BoundingBoxWkt).Extent;
            Assert.Equal(20, box.XMax, 3);
            Assert.Equal(-20, box.YMin, 3);
        }
    }
}
