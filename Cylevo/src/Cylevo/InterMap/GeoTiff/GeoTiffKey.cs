namespace Cylevo.InterMap.GeoTiff
{
    /// <summary>
    /// Идентификаторы ключей каталога GeoKeyDirectoryTag (по спецификации GeoTIFF)
    /// </summary>
    internal enum GeoTiffKey
    {
        /// <summary>
        /// Тип модели: проекция, географическая или геоцентрическая система
        /// </summary>
        GTModelTypeGeoKey = 1024,

        /// <summary>
        /// Код географической системы координат (EPSG)
        /// </summary>
        GeographicTypeGeoKey = 2048,

        /// <summary>
        /// Код проекции (EPSG)
        /// </summary>
        ProjectedCSTypeGeoKey = 3072,

        /// <summary>
        /// Единицы измерения высот
        /// </summary>
        VerticalUnitsGeoKey = 4099,
    }
}
