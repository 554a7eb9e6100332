using System.Diagnostics;
using System.Runtime.Serialization;

namespace Cylevo.CS3.Model.Common
{
    /// <summary>
    /// Объект, описывающий створ реки.
    /// </summary>
    [DataContract]
    public class WaterGauge : NotifyPropertyChangedBase
    {
        #region Private Readonly Fields

        /// <summary>
        /// EPSG code of WGS 84, the default coordinate system when none is given.
        /// </summary>
        private const int WGS_84 = 4326;

        #endregion

        #region Private Fields

        private double _latitude, _longitude;
        /// <summary>
        /// The nullable fields distinguish "not measured" (null) from a measured zero.
        /// </summary>
        private double? _waterLevel, _depth, _width, _velocity, _leftBankFirstHorisontalMark, _leftBankFirstHorisontalAxisRiverDistance;
        private double? _lowestWaterLevel, _lowWaterDepth, _lowWaterWidth, _lowWaterVelocity, _rightBankFirstHorisontalMark;
        private double? _rightBankFirstHorisontalAxisRiverDistance, _waterFlow, _catchmentArea;
        private RoughnessFactor _roughnessFactor;
        private int _coordinateSystemCode;

        #endregion

        #region Public Constructors

        /// <summary>
        /// Конструктор объекта
        /// </summary>
        public WaterGauge()
        {
            // A new instance always has 0 here, so this branch always runs and sets the code to
            // 4326. It also raises PropertyChanged from the constructor, before anyone can
            // subscribe.
            if (CoordinateSystemCode == default)
            {
                CoordinateSystemCode = WGS_84;
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Идентификатор створа.
        /// </summary>
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// Наименование створа.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Название реки.
        /// </summary>
        [DataMember]
        public string River { get; set; }

        /// <summary>
        /// Широта
        /// </summary>
        [DataMember(IsRequired = true)]
        public double Latitude { get => _latitude; set { _latitude = value; OnPropertyChanged(nameof(Latitude)); } }

        /// <summary>
        /// Долгота
        /// </summary>
        [DataMember(IsRequired = true)]
        public double Longitude { get => _longitude; set { _longitude = value; OnPropertyChanged(nameof(Longitude)); } }

        /// <summary>
        /// Код системы координат
        /// </summary>
        [DataMember]
        public int CoordinateSystemCode { get => _coordinateSystemCode; set { _coordinateSystemCode = value; OnPropertyChanged(nameof(CoordinateSystemCode)); } }

        /// <summary>
        /// Уровень воды в створе, м
        /// </summary>
        [DataMember]
        public double? WaterLevel { get => _waterLevel; set { _waterLevel = value; OnPropertyChanged(nameof(WaterLevel)); } }

        /// <summary>
        /// Наименьший среднемесячный уровень воды в створе, м
        /// </summary>
        [DataMember]
        public double? LowestWaterLevel { get => _lowestWaterLevel; set { _lowestWaterLevel = value; OnPropertyChanged(nameof(LowestWaterLevel)); } }

        /// <summary>
        /// Глубина реки в створе, м
        /// </summary>
        [DataMember]
        public double? Depth { get => _depth; set { _depth = value; OnPropertyChanged(nameof(Depth)); } }

        /// <summary>
        /// Наименьшая глубина реки в створе, м
        /// </summary>
        [DataMember]
        public double? LowWaterDepth { get => _lowWaterDepth; set { _lowWaterDepth = value; OnPropertyChanged(nameof(LowWaterDepth)); } }

        /// <summary>
        /// Ширина реки в створе, м
        /// </summary>
        [DataMember]
        public double? Width { get => _width; set { _width = value; OnPropertyChanged(nameof(Width)); } }

        /// <summary>
        /// Наименьшая ширина реки в створе, м
        /// </summary>
        [DataMember]
        public double? LowWaterWidth { get => _lowWaterWidth; set { _lowWaterWidth = value; OnPropertyChanged(nameof(LowWaterWidth)); } }

        /// <summary>
        /// Скорость течения реки в створе, м/с
        /// </summary>
        [DataMember]
        public double? Velocity { get => _velocity; set { _velocity = value; OnPropertyChanged(nameof(Velocity)); } }

        /// <summary>
        /// Наименьшая скорость течения реки в створе
        /// </summary>
        [DataMember]
        public double? LowWaterVelocity { get => _lowWaterVelocity; set { _lowWaterVelocity = value; OnPropertyChanged(nameof(LowWaterVelocity)); } }

        /// <summary>
        /// Расход воды, м^3/с
        /// </summary>
        [DataMember]
        public double? WaterFlow { get => _waterFlow; set { _waterFlow = value; OnPropertyChanged(nameof(WaterFlow)); } }

        /// <summary>
        /// Метод расчета скорости движения воды на реке.
        /// </summary>
        [DataMember]
        public RoughnessFactor RoughnessFactor { get => _roughnessFactor; set { _roughnessFactor = value; OnPropertyChanged(nameof(RoughnessFactor)); } }

        /// <summary>
        /// Абсолютная отметка первой горизонтали левого берега
        /// </summary>
        [DataMember]
        public double? LeftBankFirstHorisontalMark { get => _leftBankFirstHorisontalMark; set { _leftBankFirstHorisontalMark = value; OnPropertyChanged(nameof(LeftBankFirstHorisontalMark)); } }

        /// <summary>
        /// Расстояние первой горизонтали левого берега от оси реки
        /// </summary>
        [DataMember]
        public double? LeftBankFirstHorisontalAxisRiverDistance { get => _leftBankFirstHorisontalAxisRiverDistance; set { _leftBankFirstHorisontalAxisRiverDistance = value; OnPropertyChanged(nameof(LeftBankFirstHorisontalAxisRiverDistance)); } }

        /// <summary>
        /// Абсолютная отметка первой горизонтали правого берега
        /// </summary>
        [DataMember]
        public double? RightBankFirstHorisontalMark { get => _rightBankFirstHorisontalMark; set { _rightBankFirstHorisontalMark = value; OnPropertyChanged(nameof(RightBankFirstHorisontalMark)); } }

        /// <summary>
        /// Расстояние первой горизонтали правого берега от оси реки
        /// </summary>
        [DataMember]
        public double? RightBankFirstHorisontalAxisRiverDistance { get => _rightBankFirstHorisontalAxisRiverDistance; set { _rightBankFirstHorisontalAxisRiverDistance = value; OnPropertyChanged(nameof(RightBankFirstHorisontalAxisRiverDistance)); } }

        /// <summary>
        /// Площадь водосбора
        /// </summary>
        [DataMember]
        public double? CatchmentArea { get => _catchmentArea; set { _catchmentArea = value; OnPropertyChanged(nameof(CatchmentArea)); } }

        #endregion

        #region Public Methods

        /// <summary>
        /// Сообщение об отсутствии параметра
        /// </summary>
        /// <param name="parametrName">Наименование параметра.</param>
        public void UnavailabilityParametrMessage(string parametrName)
        {
            // Only writes a trace line. The caller decides whether to skip the gauge; the message
            // states the gauge is excluded from the calculation.
            Trace.WriteLine($"В связи с отсутствием в характеристиках створа значения для параметра '{parametrName}', " +
               $"створ с координатами широта: {Latitude}, долгота: {Longitude} исключен из расчета.");
        }

        #endregion
    }
}
