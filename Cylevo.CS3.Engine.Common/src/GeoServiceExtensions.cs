/*
 * Extension methods that wrap an IGeoService or IReliefService in ready BlockGrid or BlockGridF
 * objects, and adapt older GetObjects call shapes. The grid factories configure a block provider
 * with the layer, coordinate system and step. They pass the same step to the grid, so cell indices
 * and the extents the provider requests agree. The obsolete GetObjects overloads reduce two
 * coordinate system codes to the one code the service call takes, or throw when the codes
 * conflict.
 */
using System;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids;

namespace Cylevo.CS3.Engine.Common
{
    public static class GeoServiceExtensions
    {

        public static BlockGrid GetCoveringBlockGrid(this IGeoService geoService, GeoLayerType geoLayerType, int coordinateSystemCode, double gridStep = GeoServiceBlockGridProvider.DefaultGridStep,
            int blockSize = GeoServiceBlockGridProvider.DefaultBlockSize, int cacheSize = GeoServiceBlockGridProvider.DefaultCacheSize)
        {
            // gridStep is given both to the provider, which multiplies cell indices by it to build
            // service extents, and to the grid itself, so both use one cell size.
            return new BlockGrid(new GeoServiceBlockGridProvider(geoService, blockSize, cacheSize)
                {GeoLayerType = geoLayerType, CoordinateSystemCode = coordinateSystemCode, GridStep = gridStep }, gridStep);
        }

        public static BlockGridF GetCoveringBlockGridF(this IGeoService geoService, GeoLayerType geoLayerType, int coordinateSystemCode, double gridStep = GeoServiceBlockGridProvider.DefaultGridStep,
            int blockSize = GeoServiceBlockGridProvider.DefaultBlockSize, int cacheSize = GeoServiceBlockGridProvider.DefaultCacheSize)
        {
            return new BlockGridF( new GeoServiceBlockGridProvider(geoService, blockSize, cacheSize)
            { GeoLayerType = geoLayerType, CoordinateSystemCode = coordinateSystemCode, GridStep = gridStep }, gridStep);
        }

        public static BlockGridF GetReliefBlockGrid(this IReliefService reliefService,
            int blockSize = ReliefServiceBlockGridProvider.DefaultBlockSize, float noDataValue = float.NaN,
            int cacheSize = ReliefServiceBlockGridProvider.DefaultCacheSize)
        {
            // The relief grid takes its step from the service rather than from a parameter;
            // noDataValue becomes the provider's NoDataValue, which replaces NaN and missing cells
            // in float blocks.
            return new BlockGridF(new ReliefServiceBlockGridProvider(reliefService, blockSize, cacheSize)
            {
                NoDataValue = noDataValue
            }, reliefService.GridStep);
        }


        /// <summary>
        /// Метод возвращает объекты с геометрией, полностью входящей в область видимости
        /// </summary>
        /// <param name="geoService">ссылка на сервис</param>
        /// <param name="layerName">Имя информационного слоя</param>
        /// <param name="extent">Область видимости</param>
        /// <returns>массив наденных объеков либо пустой массив, если объектов не найдено</returns>
        public static MapObject[] GetObjects(this IGeoService geoService, string layerName, ExtentD extent, int? coordSystemCode = null, string filter = null)
        {
            // The double extent is converted with ExtentF's explicit conversion before the service
            // is called; coordSystemCode may be null and is passed on unchanged.
            return geoService.GetObjects(layerName, (ExtentF) extent, coordSystemCode, filter);
        }

        [Obsolete("Заменить на метод GetLayerNames")]
        public static string[] GetLayerName(this IGeoService geoService)
        {
            return geoService.GetLayerNames();
        }

        [Obsolete("Исключить дублирование параметра, задающего код системы координат")]
        public static MapObject[] GetObjects(this IGeoService geoService, string layerName, Primitive geometryFilter,
            int coordSystemCode, int? outputCoordSystemCode = null,
            string filter = null)
        {
            // Example: coordSystemCode 10 and output 20 with a filter whose own code is 10 pass
            // the second test, and the service is asked with 20. Equal codes go through as 10, and
            // a filter in any other code throws ArgumentException. Without an output code the
            // input code is used.
            if (outputCoordSystemCode != null)
            {
                if (coordSystemCode == outputCoordSystemCode.Value)
                    return geoService.GetObjects(layerName, geometryFilter, coordSystemCode, filter);
                if (geometryFilter.CoordinateSystemCode == coordSystemCode)
                    return geoService.GetObjects(layerName, geometryFilter, outputCoordSystemCode, filter);
                throw new ArgumentException("Несоответствие систем координат", nameof(coordSystemCode));
            }
            else
                return geoService.GetObjects(layerName, geometryFilter,
                    coordSystemCode, filter);
        }

       

        [Obsolete("Исключить дублирование параметра, задающего код системы координат")]
        public static MapObject[] GetObjects(this IGeoService geoService, string layerName, ExtentF extent,
          int coordSystemCode, int? outputCoordSystemCode = null,
          string filter = null)
        {
            // Same rules as the Primitive overload, but the extent's own code is checked, and the
            // extent is converted to ExtentD and handed to the non-obsolete ExtentD overload
            // above.
            if (outputCoordSystemCode != null)
            {
                if (coordSystemCode == outputCoordSystemCode.Value)
                    return GetObjects(geoService, layerName, (ExtentD) extent, coordSystemCode, filter);
                if (extent.CoordinateSystemCode == coordSystemCode)
                    return GetObjects(geoService, layerName, (ExtentD) extent, outputCoordSystemCode, filter);
                throw new ArgumentException("Несоответствие систем координат", nameof(coordSystemCode));
            }
            else
                return GetObjects(geoService, layerName, (ExtentD) extent,
                    coordSystemCode, filter);
      }
    }
}
