/*
 * One row of per-gauge dam break results, held in DamBreakResult.WaterGaugeResults. It has a
 * Distance plus thirteen values with short names. All fourteen members are optional doubles and
 * default to 0 when absent.
 */
namespace Cylevo.CS3.Service.Wcf.Jallavel.Model
{
    [System.Runtime.Serialization.DataContractAttribute]
    public class WaterGaugeResultItem
    {
        /// <summary>
        /// No Order is set, so DataContractSerializer writes these members in alphabetical order;
        /// renaming one can move its element in the XML.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public double Bi { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public double Cfi { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public double Cri { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public double Distance { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public double Hi { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public double Hri { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public double Qri { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public double Tfi { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public double Tgi { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public double Ti { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public double Txi { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public double Vi { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public double Vri { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public double Zri { get; set; }
    }
}
