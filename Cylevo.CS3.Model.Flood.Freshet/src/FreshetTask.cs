using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Cylevo.CS3.Model.Flood.Freshet
{
    /// <summary>
    /// Задача расчёта прохождения паводковой волны по створам реки. InputData создаётся вместе с
    /// задачей, Result заполняет расчёт.
    /// </summary>
    [DataContract]
    public class FreshetTask
    {
        [DataMember]
        public FreshetInputData InputData { get; set; } = new FreshetInputData();

        [DataMember]
        public FreshetResult Result { get; set; }

        [DataMember]
        public bool IsResult { get; set; }

        /// <summary>
        /// Журнал расчёта (промежуточные значения по формулам)
        /// </summary>
        [DataMember]
        public string Journal { get; set; }
    }

    /// <summary>
    /// Исходные данные расчёта паводка
    /// </summary>
    [DataContract]
    public class FreshetInputData
    {
        [DataMember]
        public int CoordSystemCode { get; set; }

        /// <summary>
        /// Максимальное суточное количество осадков, мм
        /// </summary>
        [DataMember]
        public double MaximumDailyPrecipitation { get; set; }

        /// <summary>
        /// Коэффициент дождевого стока
        /// </summary>
        [DataMember]
        public double RainwaterIrrigatedFactor { get; set; }

        /// <summary>
        /// Коэффициент формы долины
        /// </summary>
        [DataMember]
        public double FormValleysFactor { get; set; }

        /// <summary>
        /// Шероховатость русла (имя из справочника)
        /// </summary>
        [DataMember]
        public string RoughnessFactorName { get; set; }

        /// <summary>
        /// Время добегания хвоста волны в первом створе, ч
        /// </summary>
        [DataMember]
        public double WaveTailLagTimeInFirstWaterGauge { get; set; }

        /// <summary>
        /// Расход воды в первом створе, м3/с
        /// </summary>
        [DataMember]
        public double FlowRateInFirstWaterGauge { get; set; }

        /// <summary>
        /// Максимальный расход воды в первом створе, м3/с
        /// </summary>
        [DataMember]
        public double MaximumFlowRateInFirstWaterGauge { get; set; }

        /// <summary>
        /// Створы; первый — начало отсчёта расстояний
        /// </summary>
        [DataMember]
        public List<WaterGauge> WaterGauges { get; set; } = new List<WaterGauge>();
    }

    /// <summary>
    /// Створ (водомерный пост) на реке
    /// </summary>
    [DataContract]
    public class WaterGauge
    {
        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public double Latitude { get; set; }

        [DataMember]
        public double Longitude { get; set; }

        [DataMember]
        public int CoordSystemCode { get; set; }

        /// <summary>
        /// Площадь водосбора, км2
        /// </summary>
        [DataMember]
        public double CatchmentArea { get; set; }

        /// <summary>
        /// Глубина потока, м
        /// </summary>
        [DataMember]
        public double FlowDepth { get; set; }

        /// <summary>
        /// Скорость течения, м/с
        /// </summary>
        [DataMember]
        public double FlowSpeed { get; set; }

        /// <summary>
        /// Ширина потока, м
        /// </summary>
        [DataMember]
        public double FlowWidth { get; set; }

        /// <summary>
        /// Отметка уровня воды, м
        /// </summary>
        [DataMember]
        public double WaterLevel { get; set; }
    }

    /// <summary>
    /// Результат расчёта паводка
    /// </summary>
    [DataContract]
    public class FreshetResult
    {
        [DataMember]
        public List<WaterGaugeResult> WaterGaugesResult { get; set; } = new List<WaterGaugeResult>();

        [DataMember]
        public List<RiverSectionResult> RiverSectionsResult { get; set; } = new List<RiverSectionResult>();

        /// <summary>
        /// Площадь затопления по участкам реки, км2
        /// </summary>
        [DataMember]
        public double TotalFloodingArea { get; set; }

        [DataMember]
        public string FloodZoneWkt { get; set; }

        [DataMember]
        public string EmergencyZoneWkt { get; set; }

        [DataMember]
        public int CoordSystemCode { get; set; }
    }

    /// <summary>
    /// Параметры паводковой волны в створе
    /// </summary>
    [DataContract]
    public class WaterGaugeResult
    {
        [DataMember]
        public WaterGauge WaterGauge { get; set; }

        /// <summary>
        /// Расстояние от первого створа по реке, км
        /// </summary>
        [DataMember]
        public double Distance { get; set; }

        [DataMember]
        public double RunoffVolume { get; set; }

        [DataMember]
        public double FlowRate { get; set; }

        [DataMember]
        public double MaximumFlowRate { get; set; }

        [DataMember]
        public double WaveFrontLagTime { get; set; }

        [DataMember]
        public double WaveTailLagTime { get; set; }

        [DataMember]
        public double FloodingDuration { get; set; }

        [DataMember]
        public double MaximumFloodingDepth { get; set; }

        [DataMember]
        public double FloodWavesHeight { get; set; }

        [DataMember]
        public double WaterLevelAtMaximumFloodingDepth { get; set; }

        [DataMember]
        public double MaximumFlowVelocity { get; set; }

        [DataMember]
        public double WaveCrestSpeed { get; set; }

        [DataMember]
        public double WaveCrestLagTime { get; set; }

        [DataMember]
        public double MaximumFlowWidth { get; set; }
    }

    /// <summary>
    /// Параметры затопления на участке реки между двумя створами
    /// </summary>
    [DataContract]
    public class RiverSectionResult
    {
        [DataMember]
        public WaterGauge FirstWaterGauge { get; set; }

        [DataMember]
        public WaterGauge LastWaterGauge { get; set; }

        /// <summary>
        /// Длина участка, км
        /// </summary>
        [DataMember]
        public double Length { get; set; }

        [DataMember]
        public double WaveFrontSpeed { get; set; }

        /// <summary>
        /// Площадь затопления на участке, км2
        /// </summary>
        [DataMember]
        public double FloodAreas { get; set; }

        [DataMember]
        public double FlowWidth { get; set; }

        [DataMember]
        public double MaximumFlowWidth { get; set; }
    }

    /// <summary>
    /// Справочник шероховатостей русла
    /// </summary>
    public interface IRoughnessFactorProvider
    {
        string[] GetRoughnessFactorNames();

        double GetRoughnessFactorValue(string name);
    }
}
