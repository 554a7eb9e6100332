/*
 * Plain data contract for a dam's height and position and the figures of its reservoir.
 * DamBreakTask.CheckDamСharacteristics treats a zero in most of these fields as a missing value.
 * No member is required, so any element left out deserializes as 0 and then reads as not given.
 */
namespace Cylevo.CS3.Service.Wcf.Jallavel.Model
{
    [System.Runtime.Serialization.DataContractAttribute]
    public class DamCharacteristics
    {
        [System.Runtime.Serialization.DataMemberAttribute]
        public double DamHeight { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public double Latitude { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute]
        public double Longitude { get; set; }


        /// <summary>
        /// ширина водохранилища у плотины
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public double ReservoirAtDamWidth { get; set; }

        /// <summary>
        /// средняя глубина водохранилища
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public double ReservoirDepth { get; set; }

        /// <summary>
        /// площадь зеркала водохранилища
        /// </summary>
        /// 
        [System.Runtime.Serialization.DataMemberAttribute]
        public double ReservoirSurfaceArea { get; set; }

        /// <summary>
        /// объем водохранилища
        /// </summary>
        /// 
        [System.Runtime.Serialization.DataMemberAttribute]
        public double ReservoirVolume { get; set; }

        /// <summary>
        /// CheckDamСharacteristics does not test this field, so a zero here does not make the
        /// characteristics count as incomplete.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public double ReservoirWaterMark { get; set; }
    }
}
