using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Cylevo.CS3.Model.Common
{
    /// <summary>
    /// Объект, описывающий зону оповещения.
    /// </summary>
    [DataContract]
    public class WarningZoneEx : WarningZone
    {
        /// <summary>
        /// Пустой конструктор
        /// </summary>
        public WarningZoneEx() : base() { }

        /// <summary>
        /// Объекты в зоне оповещения
        /// </summary>
        [DataMember]
        public List<AffectedAddressObject> ObjectsInWarningZone { get; set; } = new List<AffectedAddressObject>();

        /// <summary>
        /// Сирены
        /// </summary>
        [DataMember]
        public List<Siren> Sirens { get; set; } = new List<Siren>();
    }
}
