using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cylevo.CS3.Engine.FloodZone;
using Cylevo.CS3.Provider.Relief.File;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids;
using Xunit;
using static Cylevo.Tests.Providers.MapData;

namespace Cylevo.Tests.Engines
{
    [Collection(Providers.CommonSettingsCollection.Name)]
    public class FloodZoneTests
    {
        /// <summary>
        /// Сетка 32x32 ячейки с шагом step (EPSG:3857, экстент 0..32·step) в файле Surfer 6 (DSBB):
        /// значение ячейки - value(строка, столбец).
        /// </summary>
        internal static string WriteGrid(string path, double step, Func<int, int, double> value)
        {
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(new[] { (byte)'D', (byte)'S', (byte)'B', (byte)'B' });
                writer.Write((short)32);
                writer.Write((short)32);
                foreach (double bound in new[] { step / 2, 31.5 * step, step / 2, 31.5 * step, 0, 200 })
                    writer.Write(bound);
                for (int row = 0; row < 32; row++)
                    for (int col = 0; col < 32; col++)
                        writer.Write((float)value(row, col));
            }
            return path;
        }

        /// <summary>
        /// Рельеф - долина вдоль оси Y: z = 100 + |столбец - 15,5|, так что столбцы 15 и 16 лежат на 100,5 м,
        /// 14 и 17 - на 101,5 м, 13 и 18 - на 102,5 м и т. д.; файл во временной папке.
        /// </summary>
        internal static string WriteValleyRelief(double step)
        {
            return WriteGrid(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".grd"), step,
                (row, col) => 100 + Math.Abs(col - 15.5));
        }

        [Fact]
        public void FloodGridFillsValleyUpToWaterLevel()
        {
            LoadSettings(new Dictionary<string, MapObject[]>(), "<freshetTask calculationDistance=\"30\"/>");
            string path = WriteValleyRelief(10);
            try
            {
                var relief = new FileReliefService(path, 3857);

                // Уровень 102 м (Балтийская система) в точке (155, 155): вода стоит в столбцах 14..17
                // (рельеф 101,5 и 100,5 м), глубина 102 - 100,5 = 1,5 м и 102 - 101,5 = 0,5 м; столбцы 13 и 18
                // (102,5 м) - берег. Вода доходит до ячеек ближе радиуса 30 м: по долине строки 13..17 (до 20 м),
                // строка 12 (30 м) суха, а ячейка (строка 13, столбец 17) - через две диагонали, 28,3 м - залита.
                // Сетка результата - от строки и столбца перед залитыми (строка 12, столбец 13: x 130, y 120)
                // до последних залитых (строка 17, столбец 17).
                Grid grid = new FloodGridCalculator().CalcFloodGrid(relief, new[] { new FloodPoint(155, 155, 102) });

                Assert.Equal(1.5, GridOp.Max(grid), 4);
                Assert.Equal(1.5, grid.GetNearest(new PointD(165, 155)), 4);
                Assert.Equal(0.5, grid.GetNearest(new PointD(145, 155)), 4);
                Assert.Equal(0.5, grid.GetNearest(new PointD(175, 135)), 4);
                Assert.Equal(double.NegativeInfinity, grid.GetNearest(new PointD(155, 125)));
                Assert.Equal(double.NegativeInfinity, grid.GetNearest(new PointD(135, 155)));
                Assert.Equal(new PointD(130, 120), grid.StartPoint);
                Assert.Equal(6, grid.Height);
                Assert.Equal(5, grid.Width);

                // Относительный уровень 1,5 м над рельефом в точке (100,5 м) - тот же уровень 102 м.
                Grid relative = new FloodGridCalculator().CalcFloodGrid(relief,
                    new[] { new FloodPoint(155, 155, 1.5, HeightSystem.Relative) });
                Assert.Equal(grid.Data, relative.Data);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void RiverNetInterpolatorCarriesRelativeLevelsAlongRiver()
        {
            LoadSettings(new Dictionary<string, MapObject[]>(), "<freshetTask/>");
            // Река из 6 вершин через 100 м вдоль оси X с отметками уреза 100, 99, ..., 95 м; вершина 5 - устье.
            RiverVertex[] vertices = Enumerable.Range(0, 6).Select(i => new RiverVertex
            {
                Point = new PointD(i * 100, 0),
                Level = 100 - i,
                Next = i < 5 ? i + 1 : -1,
                Branch = -1,
                DistanceToNext = i < 5 ? 100 : 0
            }).ToArray();
            var interpolator = new RiverNetFloodInterpolator { HeightStep = 0.1, SearchTolerance = 10, Radius = 500 };

            // Уровни 1,5 м над урезом (относительная система) в вершинах 0 и 4, в устье уровень не измерен.
            interpolator.Begin(vertices);
            interpolator.AddFloodPoint(new FloodPoint(0, 0, 1.5, HeightSystem.Relative));
            interpolator.AddFloodPoint(new FloodPoint(400, 0, 1.5, HeightSystem.Relative));
            interpolator.AddFloodPoint(new FloodPoint(500, 0, double.NaN, HeightSystem.Relative));
            FloodPoint[] points = interpolator.End();

            // Между вершинами 0 и 4 вода везде на 1,5 м выше уреза: 101,5 м в точке x = 0, 97,5 м в точке x = 400.
            Assert.Contains(points, point => point.Point.X == 100);
            Assert.Contains(points, point => point.Point.X == 200);
            foreach (FloodPoint point in points)
                Assert.Equal(101.5 - point.Point.X / 100, point.FloodLevel, 4);
        }
    }
}
