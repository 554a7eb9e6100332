using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.MifMid;
using Xunit;

namespace Cylevo.Tests.InterMap
{
    public class MifMidTests
    {
        private static string WriteFiles(string name, string mif, string mid)
        {
            string dir = Path.Combine(Path.GetTempPath(), "intermap-mif-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            // Mif строит имена MIF/MID/MIX с расширениями в верхнем регистре; строки файлов MapInfo
            // кончаются CR LF, MID читается в кодировке по умолчанию (под Mono - UTF-8 без BOM).
            File.WriteAllText(Path.Combine(dir, name + ".MIF"), mif.Replace("\n", "\r\n"), Encoding.ASCII);
            File.WriteAllText(Path.Combine(dir, name + ".MID"), mid.Replace("\n", "\r\n"), new UTF8Encoding(false));
            return Path.Combine(dir, name + ".MIF");
        }

        [Fact]
        public void RegionsWithDataAreReadBack()
        {
            string path = WriteFiles("ZONES",
                "Version 300\nCharset \"Neutral\"\nDelimiter \",\"\nCoordSys Earth Projection 1, 104\n" +
                "Columns 2\n  NAME Char(20)\n  AREA Float\nData\n\n" +
                "Region 1\n  4\n30 50\n30 51\n31 51\n31 50\n" +
                "Region 1\n  3\n32 50\n33 50\n32.5 51\n",
                "\"Первая\",1.5\n\"Вторая\",2.25\n");

            using (var mif = new Mif())
            {
                mif.Open(path);

                Assert.Equal(2, mif.Count);
                Assert.Equal(Mif.MifGeometryType.Region, mif.MifType);
                // Датум MapInfo 104 соответствует датуму WGS 84 (6326), то есть системе EPSG:4326.
                Assert.Equal(4326, mif.CoordSys.Code);
                // Охват по всем вершинам обоих регионов.
                Assert.Equal(new ExtentD(30, 50, 33, 51), mif.Extent);
                Assert.Equal(1, mif.GetPrimitive(2).Count);
                // Записи MIF нумеруются с 1, строки MID - с 0.
                Assert.Equal(new object[] { "Первая", 1.5 }, mif.Mid.ReadDataRow(0).ItemArray);
                Assert.Equal(new object[] { "Вторая", 2.25 }, mif.Mid.ReadDataRow(1).ItemArray);
            }
        }

        [Fact]
        public void LastMifLineWithoutTerminatorIsRead()
        {
            string path = WriteFiles("MIFNOEOL",
                "Version 300\nCharset \"Neutral\"\nDelimiter \",\"\nCoordSys Earth Projection 1, 104\n" +
                "Columns 1\n  ID Integer\nData\n\nPline 2\n30 50\n31 51\nPline 2\n32 50\n33 52", "7\n8\n");
            using (var mif = new Mif())
            {
                mif.Open(path);
                // Последняя строка MIF без перевода строки входит и в охват, и во вторую полилинию.
                Assert.Equal(new ExtentD(30, 50, 33, 52), mif.Extent);
                Assert.Equal(1, mif.GetPrimitive(2).Count);
            }
        }

        [Fact]
        public void HeaderWithoutDelimiterIsRead()
        {
            // Предложение Delimiter необязательно: за кодировкой сразу идёт система координат.
            string path = WriteFiles("NODELIM",
                "Version 300\nCharset \"Neutral\"\nCoordSys Earth Projection 1, 104\n" +
                "Columns 1\n  ID Integer\nData\n\nPline 2\n30 50\n31 51\n", "7\n");
            using (var mif = new Mif())
            {
                mif.Open(path);
                Assert.Equal(4326, mif.CoordSys.Code);
                Assert.Equal(1, mif.Count);
            }
        }

        [Fact]
        public void FractionalTransformIsRead()
        {
            string path = WriteFiles("TRANSF",
                "Version 300\nCharset \"Neutral\"\nCoordSys Earth Projection 1, 104\nTransform 0.5, 0.5, 10.25, -2.5\n" +
                "Columns 1\n  ID Integer\nData\n\nPline 2\n30 50\n31 51\n", "7\n");
            using (var mif = new Mif())
            {
                mif.Open(path);
                // Заголовок MIF внутренний: множители и смещения берутся через отражение.
                object header = typeof(Mif).GetField("_mifHeader", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mif);
                object transform = header.GetType().GetField("Transformation").GetValue(header);
                Assert.Equal(new[] { 0.5, 0.5, 10.25, -2.5 }, new[] { "XMultiplier", "YMultiplier", "XDisplacement", "YDisplacement" }
                    .Select(name => Convert.ToDouble(transform.GetType().GetField(name).GetValue(transform))));
            }
        }

        [Fact]
        public void MissingFileErrorIsNotMaskedByDispose()
        {
            // Файл ищется и в подкаталогах, поэтому каталог - пустой.
            string path = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "intermap-mif-" + Path.GetRandomFileName())).FullName, "NONE.MIF");
            // Dispose в конце using не должен подменять ошибку открытия.
            Exception error = Record.Exception(() =>
            {
                using (var mif = new Mif())
                    mif.Open(path);
            });
            Assert.IsType<FileNotFoundException>(error);
        }

        [Fact]
        public void LastMidLineWithoutTerminatorIsRead()
        {
            string path = WriteFiles("NOEOL",
                "Version 300\nCharset \"Neutral\"\nDelimiter \",\"\nCoordSys Earth Projection 1, 104\n" +
                "Columns 1\n  ID Integer\nData\n\nPline 2\n30 50\n31 51\nPline 2\n32 50\n33 51\n", "7\n8");
            using (var mif = new Mif())
            {
                mif.Open(path);
                Assert.Equal(new object[] { 8 }, mif.Mid.ReadDataRow(1).ItemArray);
            }
        }

        [Fact]
        public void GaussKrugerCoordSysIsMatchedByParameters()
        {
            // Проекция 8 (Гаусс-Крюгер) на датуме 1001 (Пулково 1942): осевой меридиан 39°,
            // масштаб 1, ложный восток 500000 - это EPSG:28467; с ложным востоком 7500000 такой
            // системы в справочнике нет, и берётся система по умолчанию WGS 84.
            string header = "Version 300\nCharset \"Neutral\"\nDelimiter \",\"\nCoordSys Earth Projection 8, 1001, \"m\", 39, 0, 1, {0}, 0\n" +
                "Columns 1\n  ID Integer\nData\n\nPline 2\n7400000 6000000\n7410000 6010000\n";
            using (var mif = new Mif())
            {
                mif.Open(WriteFiles("GK", string.Format(header, 500000), "7\n"));
                Assert.Equal(28467, mif.CoordSys.Code);
                Assert.Equal(1, mif.GetPrimitive(1).Count);
            }
            using (var mif = new Mif())
            {
                mif.Open(WriteFiles("GK", string.Format(header, 7500000), "7\n"));
                Assert.Equal(4326, mif.CoordSys.Code);
            }
        }
    }
}
