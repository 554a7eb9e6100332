/*
 * Imports WFS layers into shape files: DownloadFromConfig reads the configuration section, opens a
 * WFS provider and passes its client, the trimmed layer names and the target directory to
 * Download. Download gets the layer list once, then for each requested layer fetches its features
 * as a DataTable and hands them to WriteShape. WriteShape writes the geometry to the .shp file and
 * the remaining columns to a .dbf file of the same name. A version file is written only after
 * every layer has been saved.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Provider.Wfs;
using Cylevo.InterMap.ShapeDA;

namespace Cylevo.CS3.Engine.ShapeImport
{
    /// <summary>
    /// Импорт слоёв WFS-сервиса в shape-файлы каталога картографических данных.
    /// </summary>
    public static class ShapeDownloader
    {
        /// <summary>
        /// Имя секции настроек импорта в конфигурационном файле приложения
        /// </summary>
        public const string SECTION_NAME = "Cylevo.ShapeDownloader";

        /// <summary>
        /// Загружает слои по настройкам секции Cylevo.ShapeDownloader конфигурационного файла приложения.
        /// Подключается к WFS-сервису поставщик WFS, он же проверяет лицензию на компонент.
        /// </summary>
        public static void DownloadFromConfig()
        {
            var settings = (ShapeDownloaderSection)ConfigurationManager.GetSection(SECTION_NAME);
            // GetSection yields null when the configuration has no section of this name, so the
            // cast result is checked before any connection is made.
            if (settings == null)
            {
                throw new ConfigurationErrorsException("В конфигурационном файле нет секции " + SECTION_NAME + "!");
            }

            using (var provider = new WfsProvider { InitString = settings.InitString })
            {
                // Empty entries are dropped before trimming, so 'a,,b ,' gives the layers 'a' and
                // 'b'. The client is used only inside the using block, before the provider is
                // disposed.
                Download(provider.WfsClient, settings.Layers.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()), settings.Path);
            }
        }

        /// <summary>
        /// Загружает слои с WFS-сервиса и сохраняет каждый в shape-файл с именем слоя (без префикса пространства имён),
        /// затем пишет в каталог файл version с датой загрузки.
        /// </summary>
        internal static void Download(WfsClient client, IEnumerable<string> layerNames, string path)
        {
            Dictionary<string, WfsLayer> layers = client.GetCapabilities();
            Directory.CreateDirectory(path);
            foreach (string name in layerNames)
            {
                // A missing layer stops the whole import: files of layers earlier in the list stay
                // on disk and no version file is written.
                if (!layers.TryGetValue(name, out WfsLayer layer))
                {
                    throw new Exception("Запрашиваемый слой " + name + " отсутствует.");
                }
                client.DescribeFeatureType(layer);
                DataTable table = client.GetFeature(layer);
                string fileName = Path.Combine(path, XmlHelper.ElementNameWithoutNamespace(name) + "." + Shape.EXT_SHP);
                WriteShape(table, layer, fileName);
                Trace.TraceInformation(string.Format("Слой '{0}' ({1} объектов) сохранён в '{2}'", name, table.Rows.Count, fileName));
            }
            // Reached only when all layers were saved; the stamp is local time, formatted as the
            // date, a dot, then hours, minutes and seconds.
            File.WriteAllText(Path.Combine(path, "version"), DateTime.Now.ToString("yyyyMMdd.HHmmss"));
        }

        /// <summary>
        /// Пишет геометрию объектов в .shp/.shx, а атрибуты - в .dbf (кодировка 1251).
        /// Объекты без геометрии пропускаются.
        /// </summary>
        private static void WriteShape(DataTable table, WfsLayer layer, string fileName)
        {
            // В географических системах координат WFS отдаёт сначала широту, в shape-файле X - долгота
            bool swap = !AxisOrder.IsNormalOrder(layer.EpsgCode);
            using (var shape = new Shape())
            {
                shape.Create(fileName);
                // Select() returns a separate array of rows, so deleting rows inside the loop does
                // not disturb the iteration.
                foreach (DataRow row in table.Select())
                {
                    Primitive primitive = row[layer.SpatialField] == DBNull.Value ? null : CylevoHelper.ToPrimitive(row[layer.SpatialField], layer.EpsgCode);
                    if (primitive == null)
                    {
                        // Rows whose geometry is DBNull or converts to null get no .shp record and
                        // are marked deleted before the table reaches Dbf.Write.
                        row.Delete();
                        continue;
                    }

                    var points = new List<PointD>();
                    var parts = new List<uint>();
                    foreach (Part part in primitive)
                    {
                        // parts holds the start index of each part in the flat point list; parts
                        // of 3 and 4 points give parts [0, 3] and 7 points.
                        parts.Add((uint)points.Count);
                        for (int i = 0; i < part.Count; i++)
                        {
                            PointF point = part[i];
                            // With swap set, a source point X=55, Y=37 is stored as X=37, Y=55.
                            points.Add(swap ? new PointD(point.Y, point.X) : new PointD(point.X, point.Y));
                        }
                    }
                    ExtentD box = ExtentD.FromPoints(points);
                    Shape.Point[] shpPoints = points.Select(p => new Shape.Point { X = p.X, Y = p.Y }).ToArray();

                    // ShapeType is set for each record before its put call; a point record takes
                    // only the first point of the primitive.
                    switch (primitive.GeometryType)
                    {
                        case GeometryType.Point:
                            shape.ShapeType = Shape.ShapeFileType.TypePoint;
                            shape.putXYPoint(new Shape.ShpPoint { ShapeType = Shape.ShapeFileType.TypePoint, thePoint = shpPoints[0] });
                            break;
                        case GeometryType.Polyline:
                            shape.ShapeType = Shape.ShapeFileType.TypePolyline;
                            shape.putPolyline(new Shape.ShpPolyline { ShapeType = Shape.ShapeFileType.TypePolyline, NumParts = (uint)parts.Count, NumPoints = (uint)points.Count, Parts = parts.ToArray(), thePoints = shpPoints, Box = box });
                            break;
                        case GeometryType.Polygon:
                            shape.ShapeType = Shape.ShapeFileType.TypePolygon;
                            shape.putPolygon(new Shape.ShpPolygon { ShapeType = Shape.ShapeFileType.TypePolygon, NumParts = (uint)parts.Count, NumPoints = (uint)points.Count, Parts = parts.ToArray(), thePoints = shpPoints, Box = box });
                            break;
                    }
                }
            }

            // Геометрия уже в .shp, в .dbf - остальные поля
            foreach (DataColumn column in table.Columns.Cast<DataColumn>().Where(c => GmlConverter.IsGeometryType(c.DataType)).ToList())
            {
                // The geometry columns are collected into a list first, because removing columns
                // while enumerating table.Columns would throw.
                table.Columns.Remove(column);
            }
            Dbf.Write(table, Path.ChangeExtension(fileName, "dbf"), Encoding.GetEncoding(1251));
        }
    }
}
