/*
 * Picks the one configuration file that applies to a given solution area and loads it into the
 * shared settings. Candidate files are gathered from the application base directory and every
 * parent directory. A file is accepted when its root declares an area that contains the solution
 * area. Otherwise it is accepted when its relief provider covers the area and the relief height at
 * the area's center is below an optional limit. Exactly one accepted file is loaded; none or
 * several raise an exception.
 */
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Cylevo.CS3.Engine.Common.Helpers
{
    /// <summary>
    /// Класс, загружающий конфигурацию сервиса из xml-файла.
    /// </summary>
    public static class CS3ConfigurationHelper
    {
        /// <summary>
        /// Search pattern for DirectoryInfo.GetFiles: names starting with Cylevo.CS3 and ending in
        /// .config.
        /// </summary>
        const string CONFIG_FILE_NAME = "Cylevo.CS3*.config";

        /// <summary>
        /// Загружает настройки кэшей и сервисов
        /// </summary>
        /// <param name="primitive">Площадь решения с указанной СК</param>
        /// <exception cref="FileNotFoundException">Ведет поиск конфигурационных файлов Cylevo.CS3*.config в текущем и родительских директориях. 
        /// Если подходящий файл не найден, то выбрасывает исключение</exception>
        /// <exception cref="Exception">Если найдено несколько подходящих конфигурационных файлов, то выбрасывает исключение</exception>
        public static void SetCSConfiguration(Primitive primitive)
        {
            // A zero code is treated as unset and replaced with 4326 on the caller's own
            // primitive, so the caller sees the change after the call.
            if (primitive.CoordinateSystemCode == 0)
            {
                primitive.CoordinateSystemCode = 4326;
            }

            var configFiles = GetConfigFiles();
            var validated = new List<string>();

            foreach (var filePath in configFiles)
            {

                using (var reader = System.Xml.XmlReader.Create(filePath))
                {
                    // Only files whose root element is Cylevo.Configuration are examined further;
                    // any other file is skipped without a log entry.
                    if (reader.MoveToContent() == System.Xml.XmlNodeType.Element)
                    {
                        if (reader.Name == "Cylevo.Configuration")
                        {
                            var areaWKT = reader.GetAttribute("areaWKT");
                            // A file with an areaWKT attribute is decided by that area alone. The
                            // continue below skips the relief check whether or not the file was
                            // accepted.
                            if (!string.IsNullOrEmpty(areaWKT))
                            {
                                var configPrimitive = Primitive.FromWkt(areaWKT, 0);
                                if (primitive.IsInside(configPrimitive))
                                {
                                    validated.Add(filePath);
                                }

                                continue;
                            }

                            // The relief check runs only when a reliefProvider element exists
                            // under the root. The reader is left on that element, so the
                            // attributes below are read from it.
                            if (reader.ReadToDescendant("reliefProvider"))
                            {
                                // Any failure here is logged and leaves the file unaccepted.
                                // Examples are an unknown type name (GetType returns null and the
                                // next call throws), a missing or non-numeric coordSystemCode, or
                                // a failing provider.
                                try
                                {
                                    Type srv = Type.GetType(reader.GetAttribute("type"), false);
                                    string initString = reader.GetAttribute("initString");
                                    int coordSystemCode = int.Parse(reader.GetAttribute("coordSystemCode"));
                                    // maxTruthfulHeight is optional: when absent it becomes NaN,
                                    // meaning no height limit. It is parsed with the invariant
                                    // culture, so a decimal point is expected.
                                    double maxTruthfulHeight = string.IsNullOrEmpty(reader.GetAttribute("maxTruthfulHeight")) ? double.NaN : double.Parse(reader.GetAttribute("maxTruthfulHeight"), System.Globalization.CultureInfo.InvariantCulture);
                                    IReliefService reliefSrvc;
                                    // The provider is built with (initString, coordSystemCode)
                                    // when it has such a constructor. Otherwise its parameterless
                                    // constructor is used and initString goes unused.
                                    if (srv.GetConstructor(new Type[] { typeof(string), typeof(int) }) != null)
                                    {
                                        reliefSrvc = (IReliefService)Activator.CreateInstance(srv, initString, coordSystemCode);
                                    }
                                    else
                                    {
                                        reliefSrvc = (IReliefService)Activator.CreateInstance(srv);
                                    }

                                    var extent = reliefSrvc.GetExtent();
                                    var primitive4Config = primitive;
                                    // The area is moved into the provider's coordinate system
                                    // before it is compared with the provider's extent.
                                    if (primitive.CoordinateSystemCode != coordSystemCode)
                                    {
                                        var transform = GeoTransform.FromCodes(primitive.CoordinateSystemCode, coordSystemCode);
                                        primitive4Config = primitive.Transform(transform);
                                    }

                                    if (primitive4Config.IntersectsWith(extent))
                                    {
                                        //решение затрагивает границы рельефной подложки                                        
                                        var center = PrimitiveOp.GetCenter(primitive4Config);
                                        // The asynchronous relief call is waited on with Result,
                                        // so this method blocks until the height at the center
                                        // arrives. A failure surfaces as an exception that the
                                        // catch below logs.
                                        var rlf = reliefSrvc.ReliefPointAsync((PointD)center).Result;

                                        // A NaN height fails the comparison, so when a limit is
                                        // set, such a file is not accepted.
                                        if (double.IsNaN(maxTruthfulHeight) || rlf < maxTruthfulHeight)
                                        {
                                            //нет ограничений или рельеф по центру решения не превышает ограничений
                                            validated.Add(filePath);
                                        }
                                    }

                                    continue;
                                }
                                catch (Exception ex)
                                {
                                    Trace.TraceError(ex.Message);
                                }
                            }
                        }
                    }
                }
            }

            // Acceptance must be unique. No file raises FileNotFoundException; two or more are all
            // logged and then a general exception is thrown, so overlapping files stop the load.
            if (validated.Count == 0)
            {
                throw new FileNotFoundException($"Файл с настройками не найден.");
            }
            else if (validated.Count == 1)
            {
                Trace.TraceInformation($"Загрузка настроек из конфигурационного файла {validated.First()}.");
                Configurations.CommonSettings.FromXml(validated.First());
            }
            else
            {
                var sub = string.Join(", ", validated);
                Trace.TraceError($"Найдено несколько конфигурационных файлов с настройками: {sub}.");
                throw new Exception($"Найдено несколько конфигурационных файлов с настройками.");
            }
        }

        /// <summary>
        /// Получить данные насторек из текущего каталога или родительских
        /// </summary>
        /// <param name="currentDir">Текущий каталог</param>
        public static List<string> GetConfigFiles(string currentDir = null)
        {
            // Searches dir and then each ancestor up to the root by recursion, so files from the
            // nearest directory come first in the list. The starting directory is logged only when
            // no directory is passed in.
            var configFiles = new List<string>();
            var dir = currentDir ?? AppDomain.CurrentDomain.BaseDirectory;
            if (currentDir == null) Trace.TraceInformation($"Поиск конфигурационных файлов в каталоге {dir}.");

            var directory = new DirectoryInfo(dir);
            configFiles = directory.GetFiles(CONFIG_FILE_NAME).Select(info => info.FullName).ToList();

            if (directory.Parent != null)
            {
                configFiles.AddRange(GetConfigFiles(directory.Parent.FullName));
            }

            return configFiles;
        }
    }
}
