using System.Runtime.Serialization;

namespace Cylevo.CS3.Model.WaterSourcePollution
{
    /// <summary>
    /// Створ на реке с характеристиками потока
    /// </summary>
    [DataContract]
    public class WaterGauge
    {
        [DataMember]
        public double Latitude { get; set; }

        [DataMember]
        public double Longitude { get; set; }

        [DataMember]
        public int CoordSystemCode { get; set; }

        /// <summary>
        /// Ширина реки, м
        /// </summary>
        [DataMember]
        public double Width { get; set; }

        /// <summary>
        /// Скорость течения, м/с
        /// </summary>
        [DataMember]
        public double Velocity { get; set; }

        /// <summary>
        /// Глубина, м
        /// </summary>
        [DataMember]
        public double Depth { get; set; }

        /// <summary>
        /// Коэффициент шероховатости русла (null — не задан)
        /// </summary>
        [DataMember]
        public double? RoughnessFactor { get; set; }
    }
}
