/*
 * Result numbers of a chemical spill calculation: contamination zone depths, the exposure duration
 * of the source, two quantities, and values named SActual and SPossible. Most groups are numbered
 * 1, 2 or All. Every member is optional, so anything absent deserializes as 0, or as null for
 * Quantity2.
 */
namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks.Results
{
    [System.Runtime.Serialization.DataContractAttribute]
    public class AhovRdResults : Results
    {
        [System.Runtime.Serialization.DataMemberAttribute]
        public double DepthContaminationZone1 { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public double DepthContaminationZone2 { get; set; }

        /// <summary>
        /// This class does not derive the All value from zones 1 and 2; it holds whatever the
        /// calculation writes.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public double DepthContaminationZoneAll { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public double DurationExposureSource { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public double Quantity1 { get; set; }

        /// <summary>
        /// Only this quantity is nullable, so it can stay unset while Quantity1 defaults to 0.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public double? Quantity2 { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public double SActual1 { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public double SActual2 { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public double SActualAll { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public double SPossible1 { get; set; }

        /// <summary>
        /// There is no SPossibleAll, unlike the SActual group.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public double SPossible2 { get; set; }
    }
}
