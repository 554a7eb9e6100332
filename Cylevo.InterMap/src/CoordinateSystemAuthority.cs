namespace Cylevo.InterMap
{
    /// <summary>
    /// Справочник (пространство кодов), которому принадлежит код системы координат
    /// </summary>
    /// <remarks>
    /// Имена EPSG и ESRI в нижнем регистре - имена каталогов Proj4Net ("epsg", "esri").
    /// </remarks>
    public enum CoordinateSystemAuthority
    {
        /// <summary>
        /// Пользовательский объект справочника проекционного движка (диалоги СК)
        /// </summary>
        Default = -1,

        /// <summary>
        /// Справочник EPSG
        /// </summary>
        EPSG = 0,

        /// <summary>
        /// Справочник ESRI
        /// </summary>
        ESRI = 1,

        /// <summary>
        /// Пользовательский код (объект без кода справочника)
        /// </summary>
        Custom = 2
    }
}
