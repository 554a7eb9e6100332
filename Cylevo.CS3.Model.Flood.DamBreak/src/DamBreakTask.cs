using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.Waterworks;

namespace Cylevo.CS3.Model.Flood.DamBreak
{
    /// <summary>
    /// Задача прогноза затопления при прорыве плотины
    /// </summary>
    [DataContract]
    public class DamBreakTask
    {
        [DataMember]
        public DamBreakInputData InputData { get; set; }

        [DataMember]
        public DamBreakResult Result { get; set; }

        [DataMember]
        public bool IsResult { get; set; }

        /// <summary>
        /// Проверка корректности исходных данных
        /// </summary>
        public void CheckInputData()
        {
            if (InputData == null)
                throw new ArgumentNullException(nameof(InputData), "Не заданы исходные данные задачи.");
            if (InputData.DamCharacteristics == null)
                throw new ArgumentNullException(nameof(InputData.DamCharacteristics), "Не заданы характеристики гидротехнического сооружения.");
        }
    }

    /// <summary>
    /// Исходные данные прогноза затопления при прорыве плотины
    /// </summary>
    [DataContract]
    public class DamBreakInputData
    {
        [DataMember]
        public DateTime AccidentDateTime { get; set; }

        [DataMember]
        public DamCharacteristics DamCharacteristics { get; set; }

        /// <summary>
        /// Створы ниже плотины (если не заданы — ищутся на карте)
        /// </summary>
        [DataMember]
        public ObservableCollection<HydrologicalStation> WaterGauges { get; set; }

        /// <summary>
        /// Уровень воды в створах до прорыва, м
        /// </summary>
        [DataMember]
        public double FloodLevel { get; set; }
    }

    /// <summary>
    /// Характеристики гидротехнического сооружения и водохранилища
    /// </summary>
    [DataContract]
    public class DamCharacteristics
    {
        [DataMember]
        public double Latitude { get; set; }

        [DataMember]
        public double Longitude { get; set; }

        [DataMember]
        public int CoordSystemCode { get; set; }

        /// <summary>
        /// Высота плотины, м
        /// </summary>
        [DataMember]
        public double DamHeight { get; set; }

        /// <summary>
        /// Ширина порога прорана, м
        /// </summary>
        [DataMember]
        public double GapThresholdWidth { get; set; }

        /// <summary>
        /// Высота порога прорана, м
        /// </summary>
        [DataMember]
        public double GapThresholdHeight { get; set; }

        /// <summary>
        /// Коэффициент формы прорана
        /// </summary>
        [DataMember]
        public double GapFormFactor { get; set; }

        /// <summary>
        /// Ширина водохранилища у плотины, м
        /// </summary>
        [DataMember]
        public double ReservoirAtDamWidth { get; set; }

        /// <summary>
        /// Глубина водохранилища у плотины, м
        /// </summary>
        [DataMember]
        public double ReservoirDepth { get; set; }

        /// <summary>
        /// Глубина водохранилища в момент прорыва, м
        /// </summary>
        [DataMember]
        public double ReservoirDepthInDestructionTime { get; set; }

        /// <summary>
        /// Площадь зеркала водохранилища
        /// </summary>
        [DataMember]
        public double ReservoirSurfaceArea { get; set; }

        /// <summary>
        /// Объём водохранилища
        /// </summary>
        [DataMember]
        public double ReservoirVolume { get; set; }

        /// <summary>
        /// Отметка уровня воды в водохранилище, м
        /// </summary>
        [DataMember]
        public double ReservoirWaterMark { get; set; }
    }

    /// <summary>
    /// Результат прогноза затопления при прорыве плотины
    /// </summary>
    [DataContract]
    [KnownType(typeof(FloodingZoneBuilding))]
    public class DamBreakResult
    {
        [DataMember]
        public string FloodZoneWkt { get; set; }

        [DataMember]
        public string EmergencyZoneWkt { get; set; }

        [DataMember]
        public int CoordSystemCode { get; set; }

        [DataMember]
        public List<HydrologicalStationResultItem> WaterGaugeResults { get; set; } = new List<HydrologicalStationResultItem>();

        [DataMember]
        public AffectedObject[] AffectedObjects { get; set; }

        [DataMember]
        public List<BuildingDestruction> Buildings { get; set; } = new List<BuildingDestruction>();
    }

    /// <summary>
    /// Параметры волны прорыва в створе
    /// </summary>
    [DataContract]
    public class HydrologicalStationResultItem
    {
        [DataMember]
        public HydrologicalStation HydrologicalStation { get; set; }

        /// <summary>
        /// Расстояние от плотины
        /// </summary>
        [DataMember]
        public double Distance { get; set; }

        [DataMember]
        public double Bi { get; set; }

        [DataMember]
        public double Cfi { get; set; }

        [DataMember]
        public double Cri { get; set; }

        [DataMember]
        public double Hi { get; set; }

        [DataMember]
        public double Hri { get; set; }

        [DataMember]
        public double Qri { get; set; }

        [DataMember]
        public double Tfi { get; set; }

        [DataMember]
        public double Tgi { get; set; }

        [DataMember]
        public double Ti { get; set; }

        [DataMember]
        public double Txi { get; set; }

        [DataMember]
        public double Vi { get; set; }

        [DataMember]
        public double Vri { get; set; }

        [DataMember]
        public double Zri { get; set; }
    }
}
