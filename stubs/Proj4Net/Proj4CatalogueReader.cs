// Заменитель библиотеки Proj4Net: чтение каталога систем координат ("epsg", "esri"), встроенного в сборку.
// Каталог - текст в виде init-файлов proj4: строка "# имя", затем "<код> +proj=... <>".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace Proj4Net
{
    /// <summary>
    /// Запись каталога: имя, код и параметры proj4 системы координат
    /// </summary>
    public class Proj4CatalogueItem
    {
        public string Name { get; internal set; }

        public int Code { get; internal set; }

        /// <summary>
        /// Значение параметра +proj, например "longlat" или "tmerc"
        /// </summary>
        public string Projection { get; internal set; }

        /// <summary>
        /// Строка параметров proj4
        /// </summary>
        internal string Parameters { get; set; }
    }

    /// <summary>
    /// Читает каталог систем координат из ресурса сборки
    /// </summary>
    public class Proj4CatalogueReader
    {
        /// <summary>
        /// Читает каталог с заданным именем ("epsg", "esri")
        /// </summary>
        public List<Proj4CatalogueItem> ReadCatalogueFromResource(string name)
        {
            var assembly = Assembly.GetExecutingAssembly();
            using (var stream = assembly.GetManifestResourceStream("Proj4Net.Resources." + name))
            {
                if (stream == null)
                {
                    throw new Proj4NetException("Нет каталога систем координат " + name);
                }
                using (var reader = new StreamReader(stream))
                {
                    return ReadCatalogue(reader);
                }
            }
        }

        private static List<Proj4CatalogueItem> ReadCatalogue(TextReader reader)
        {
            var items = new List<Proj4CatalogueItem>();
            string name = string.Empty;
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.StartsWith("#"))
                {
                    name = line.Substring(1).Trim();
                    continue;
                }
                if (!line.StartsWith("<"))
                {
                    continue;
                }
                // <код> параметры <>
                int codeEnd = line.IndexOf('>');
                int code = int.Parse(line.Substring(1, codeEnd - 1), CultureInfo.InvariantCulture);
                string parameters = line.Substring(codeEnd + 1);
                int tail = parameters.LastIndexOf("<>", StringComparison.Ordinal);
                if (tail >= 0)
                {
                    parameters = parameters.Substring(0, tail);
                }
                parameters = parameters.Trim();

                string projection;
                Proj4Parameters.Parse(parameters).TryGetValue("proj", out projection);
                items.Add(new Proj4CatalogueItem
                {
                    Name = name,
                    Code = code,
                    Projection = projection,
                    Parameters = parameters
                });
                name = string.Empty;
            }
            return items;
        }
    }
}
