/*
 * Input for a dam failure calculation: the dam id, the gap geometry, the reservoir depth at the
 * time of failure, optional dam characteristics, optional water gauges and a result slot.
 * CheckDamСharacteristics reports whether the supplied characteristics are complete enough to use.
 * When it returns false, the traced message says the characteristics will be taken from the dam
 * layer; this class does no such loading itself.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks.Results;

namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks
{
    [System.Runtime.Serialization.DataContractAttribute]
    [System.Runtime.Serialization.KnownType(typeof(WaterGauge))]
    [System.Runtime.Serialization.KnownType(typeof(DamCharacteristics))]
    public class DamBreakTask : Task
    {
        /// <summary>
        /// Optional; null means none were supplied, which CheckDamСharacteristics reports as false.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public DamCharacteristics DamCharacteristics { get; set; }


        /// <summary>
        /// Required, so deserialization throws when the element is missing.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public string DamId { get; set; }

        /// <summary>
        /// коэффициэнт формы вреза
        /// </summary>
        /// 
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public double GapFormFactor { get; set; }

        /// <summary>
        /// высота порога врезанного русла
        /// </summary>
        /// 
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public double GapThresholdHeight { get; set; }

        /// <summary>
        /// ширина (по низу) глубины врезанного русла
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public double GapThresholdWidth { get; set; }

        /// <summary>
        /// глубина водохранилища в момент разрушения ГТС
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public double ReservoirDepthInDestructionTime { get; set; }


        [System.Runtime.Serialization.DataMemberAttribute]
        public DamBreakResult Result { get; set; }


        /// <summary>
        /// No constructor creates this list, so it is null unless it is supplied.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public List<WaterGauge> WaterGauges { get; set; }

        /// <summary>
        /// The С in this name is a Cyrillic letter, so callers must use the same spelling. It
        /// returns true only when the characteristics exist and none of seven fields is exactly 0.
        /// ReservoirWaterMark is not tested, and negative or NaN values pass. For example, a
        /// DamHeight of 0 returns false, and so does a Latitude of 0 even though that is a real
        /// coordinate.
        /// </summary>
        public bool CheckDamСharacteristics()
        {
            if (DamCharacteristics == null)
            {
                Trace.TraceInformation("Характеристики ГТC не заданы. Характеристики ГТС будут загружены из слоя ГТС.");
                return false;
            }
            else if (this.DamCharacteristics.DamHeight == 0
                     || this.DamCharacteristics.ReservoirAtDamWidth == 0
                     || this.DamCharacteristics.ReservoirDepth == 0
                     || this.DamCharacteristics.ReservoirSurfaceArea == 0
                     || this.DamCharacteristics.ReservoirVolume == 0
                     || this.DamCharacteristics.Latitude == 0
                     || this.DamCharacteristics.Longitude == 0)
            {
                Trace.TraceInformation("Характеристики ГТC заданы не в полном объеме. Характеристики ГТС будут загружены из слоя ГТС.");
                return false;
            }
            return true;
        }

        
    }
}
