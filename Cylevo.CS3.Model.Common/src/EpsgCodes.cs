namespace Cylevo.CS3.Model.Common
{
    /// <summary>
    /// Коды систем координат по EPSG
    /// </summary>
    public enum EpsgCodes
    {
        /// <summary>
        /// WGS 84 (географические координаты, градусы)
        /// </summary>
        Wgs84 = 4326
    }
}
