/*
 * Describes one chemical storage point: the chemical's name, its coordinates, the quantity with an
 * optional unit, and a bund. The bund is declared as the abstract PalletBunds, so the serializer
 * has to be told about the concrete SeparateBund and GroupBund types. The coordinates and quantity
 * carry data annotation checks, which run only when something validates the object.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Cylevo.CS3.Model.Common.DataAnnotation;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model
{
    /// <summary>
    /// Without these KnownType entries, serializing a Bund that holds a SeparateBund or GroupBund
    /// fails, because the serializer only accepts derived types it has been given.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute]
    [System.Runtime.Serialization.KnownType(typeof(SeparateBund))]
    [System.Runtime.Serialization.KnownType(typeof(GroupBund))]
    public class ChemicalStorage
    {
        /// <summary>
        /// Optional member, so Bund is null when the element is absent.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public PalletBunds Bund { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public string ChemicalAgentName { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        [LatLon(LatLon.CoordType.LATITUDE)]
        public double Latitude { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        [LatLon(LatLon.CoordType.LONGITUDE)]
        public double Longitude { get; set; }


        /// <summary>
        /// Inclusive bounds from 0 to 2147483647 (int.MaxValue); a quantity of exactly 0 passes
        /// this check.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        [Range(0, 2147483647, ErrorMessage = "Кол-во вещества должно быть больше 0")]
        public double Quantity { get; set; }

        /// <summary>
        /// Not required and has no default, so it is null when omitted.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public String QuantityUnit { get; set; }
    }
}
