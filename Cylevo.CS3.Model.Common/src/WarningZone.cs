using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace Cylevo.CS3.Model.Common
{
    /// <summary>
    /// Объект, описывающий зону оповещения.
    /// </summary>
    [DataContract]
    public class WarningZone
    {
        /// <summary>
        /// Контур в формате WKT
        /// </summary>
        [DataMember]
        public string Wkt { get; set; }

        /// <summary>
        /// Тип системы оповещения
        /// </summary>
        [DataMember]
        public WarningSystemType WarningSystemType { get; set; }

        /// <summary>
        /// Код системы координат
        /// </summary>
        [DataMember]
        public int CoordSystemCode { get; set; }

        /// <summary>
        /// Полные наименования муниципальных образований 
        /// (включая название типа муниципалитета/типа населённого пункта через пробел)
        /// </summary>
        [DataMember]
        public string[] MuniсipalityNames { get; set; }
    }
}
