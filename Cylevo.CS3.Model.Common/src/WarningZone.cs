using System.ComponentModel.DataAnnotations;

namespace Cylevo.CS3.Model.Common
{
    /// <summary>
    /// Объект, описывающий зону оповещения.
    /// </summary>
    public class WarningZone
    {
        /// <summary>
        /// Контур в формате WKT
        /// </summary>
        public string Wkt { get; set; }

        /// <summary>
        /// Тип системы оповещения
        /// </summary>
        public WarningSystemType WarningSystemType { get; set; }

        /// <summary>
        /// Код системы координат
        /// </summary>
        public int CoordSystemCode { get; set; }

        /// <summary>
        /// Полные наименования муниципальных образований 
        /// (включая название типа муниципалитета/типа населённого пункта через пробел)
        /// </summary>
        public string[] MuniсipalityNames { get; set; }
    }
}
