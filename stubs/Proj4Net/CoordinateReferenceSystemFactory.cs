// Заменитель библиотеки Proj4Net: фабрика систем координат по имени "EPSG:код" / "ESRI:код"
// (из встроенных каталогов) и по строке параметров proj4. Строка proj4 переводится в WKT,
// по которому систему координат строит пакет ProjNET.
using System;
using System.Collections.Generic;

namespace Proj4Net
{
    /// <summary>
    /// Фабрика систем координат
    /// </summary>
    public class CoordinateReferenceSystemFactory
    {
        private readonly Dictionary<string, Dictionary<int, Proj4CatalogueItem>> _Catalogues =
            new Dictionary<string, Dictionary<int, Proj4CatalogueItem>>();

        private readonly ProjNet.CoordinateSystems.CoordinateSystemFactory _Factory =
            new ProjNet.CoordinateSystems.CoordinateSystemFactory();

        /// <summary>
        /// Создаёт систему координат по имени вида "EPSG:4326"
        /// </summary>
        public CoordinateReferenceSystem CreateFromName(string name)
        {
            int separator = name.IndexOf(':');
            int code;
            if (separator <= 0 || !int.TryParse(name.Substring(separator + 1), out code))
            {
                throw new Proj4NetException("Неверное имя системы координат " + name);
            }
            string authority = name.Substring(0, separator).ToLowerInvariant();

            Dictionary<int, Proj4CatalogueItem> catalogue;
            lock (_Catalogues)
            {
                if (!_Catalogues.TryGetValue(authority, out catalogue))
                {
                    catalogue = new Dictionary<int, Proj4CatalogueItem>();
                    foreach (var item in new Proj4CatalogueReader().ReadCatalogueFromResource(authority))
                    {
                        catalogue[item.Code] = item;
                    }
                    _Catalogues[authority] = catalogue;
                }
            }

            Proj4CatalogueItem catalogueItem;
            if (!catalogue.TryGetValue(code, out catalogueItem))
            {
                throw new Proj4NetException("В каталоге не найдена система координат " + name);
            }
            return CreateFromParameters(name, catalogueItem.Parameters);
        }

        /// <summary>
        /// Создаёт систему координат по строке параметров proj4
        /// </summary>
        public CoordinateReferenceSystem CreateFromParameters(string name, string parameters)
        {
            var proj4 = Proj4Parameters.Parse(parameters);
            Projection.Projection projection;
            string wkt = Proj4Parameters.ToWkt(name, proj4, out projection);
            try
            {
                var coordinateSystem = _Factory.CreateFromWkt(wkt);
                return new CoordinateReferenceSystem(name, projection, coordinateSystem);
            }
            catch (Exception e)
            {
                throw new Proj4NetException("Не удалось построить систему координат " + name + ": " + e.Message, e);
            }
        }
    }
}
