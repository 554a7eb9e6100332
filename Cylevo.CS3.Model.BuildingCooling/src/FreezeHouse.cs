using System;
using System.Runtime.Serialization;

namespace Cylevo.CS3.Model.BuildingCooling
{
    /// <summary>
    /// Здание, остывающее после прекращения теплоснабжения. Незаданные характеристики берутся из
    /// слоя зданий или настроек задачи.
    /// </summary>
    [DataContract]
    public class FreezeHouse
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public double? Latitude { get; set; }

        [DataMember]
        public double? Longitude { get; set; }

        /// <summary>
        /// Тип здания (по настройкам задачи)
        /// </summary>
        [DataMember]
        public string BuildingType { get; set; }

        /// <summary>
        /// Материал стен (имя члена <see cref="BuildingCooling.Material"/>)
        /// </summary>
        [DataMember]
        public string Material { get; set; }

        [DataMember]
        public int? Population { get; set; }

        /// <summary>
        /// Коэффициент аккумуляции тепла
        /// </summary>
        [DataMember]
        public int? AccumulationCoefficient { get; set; }

        /// <summary>
        /// Температура, до которой допустимо остывание, °С
        /// </summary>
        [DataMember]
        public double? MinTemperature { get; set; }

        /// <summary>
        /// Время остывания до допустимой температуры
        /// </summary>
        [DataMember]
        public TimeSpan CoolingTime { get; set; }
    }

    /// <summary>
    /// Материал стен здания
    /// </summary>
    public enum Material
    {
        Base,
        Brick,
        Reinforced_concrete,
        OtherNaterial
    }
}
