using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Cylevo.CS3.Model.Common;

namespace Cylevo.CS3.Model.AhovRd90
{
    /// <summary>
    /// Result for one storage. Suffix 1 is the primary cloud, 2 the secondary cloud, All the
    /// overall zone, and AtTime the state at the chosen time. Values are kept as assigned; nothing
    /// here checks that the All values agree with the 1 and 2 values.
    /// </summary>
    [Serializable]
    public class AhovRd90Result : IExtendedEmergencyZoneResult, INotifyPropertyChanged
	{
	    private double _quantity1;
	    /// <summary>
	    /// Nullable: null means no secondary-cloud quantity was set, which consumers must tell
	    /// apart from 0.
	    /// </summary>
	    private double? _quantity2;
	    private double _depthContaminationZone1;
	    private double _depthContaminationZone2;
	    private double _depthContaminationZoneAll;
	    private double _depthContaminationZoneAtTime;
	    private double _speedTransferCloud;
	    private double _durationExposureSource;
	    private double _hi;
	    private double _sPossible1;
	    private double _sPossible2;
	    private double _sPossibleAll;
	    private double _sActualAll;
	    private string _zone1Wkt;
	    private string _zone2Wkt;
	    private string _zoneAllWkt;
	    private string _zoneAtTimeWkt;
	    private string _emergencyZoneWkt;
	    private int _coordSystemCode;
	    private double _sPossibleAtTime;
	    private double _sActual1;
	    private double _sActual2;
	    private double _sActualAtTime;

        #region Реализация INotifyPropertyChanged
        /// <summary>
        /// Handlers are not serialized. After deserialization the event is null until something
        /// subscribes again.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null check prevents a throw when nothing is subscribed. CallerMemberName supplies
        /// the property name.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        /// <summary>
	    /// Эквивалентное количество AXOB в первичном облаке, т;
	    /// </summary>
	    public double Quantity1
	    {
	        get { return _quantity1; }
	        set { _quantity1 = value; OnPropertyChanged(); }
	    }

	    /// <summary>
	    /// Эквивалентное количество AXOB во вторичном облаке, т;
	    /// </summary>
	    public double? Quantity2
	    {
	        get { return _quantity2; }
	        set { _quantity2 = value; OnPropertyChanged(); }
	    }

	    /// <summary>
	    /// Глубина зоны заражения АХОВ первичным облаком, км
	    /// </summary>
	    public double DepthContaminationZone1
	    {
	        get { return _depthContaminationZone1; }
	        set { _depthContaminationZone1 = value; OnPropertyChanged(); }
	    }

	    /// <summary>
	    /// Глубина зоны заражения АХОВ вторичным облаком, км
	    /// </summary>
	    public double DepthContaminationZone2
	    {
	        get { return _depthContaminationZone2; }
	        set { _depthContaminationZone2 = value; OnPropertyChanged(); }
	    }

	    /// <summary>
	    /// Полная глубина зоны заражения АХОВ 
	    /// (с учетом глубин зон заражения первичным и вторичным облаками)
	    /// </summary>
	    public double DepthContaminationZoneAll
	    {
	        get { return _depthContaminationZoneAll; }
	        set { _depthContaminationZoneAll = value; OnPropertyChanged(); }
	    }

	    /// <summary>
	    /// Глубина переноса воздушных масс за 1 час 
	    /// </summary>
	    public double DepthContaminationZoneAtTime
	    {
	        get { return _depthContaminationZoneAtTime; }
	        set { _depthContaminationZoneAtTime = value; OnPropertyChanged(); }
	    }

	    /// <summary>
	    /// Скорость переноса переднего фронта облака ГХ, м/с
	    /// </summary>
	    public double SpeedTransferCloud
	    {
	        get { return _speedTransferCloud; }
	        set { _speedTransferCloud = value; OnPropertyChanged(); }
	    }

        /// <summary>
        /// Продолжительность поражающего действия источника, ч
        /// </summary>
        public double DurationExposureSource
        {
            get { return _durationExposureSource; }
            set { _durationExposureSource = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Поражающая концентрация АХОВ  при ингаляционном воздействии, мг/м3.
        /// </summary>
        public double Hi
        {
            get { return _hi; }
            set { _hi = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Площадь зоны возможного заражения первичным облаком, км2
        /// </summary>
        public double SPossible1
        {
            get { return _sPossible1; }
            set { _sPossible1 = value; OnPropertyChanged(); }
        }


        /// <summary>
        /// Площадь зоны возможного заражения вторичным облаком, км2
        /// </summary>
        public double SPossible2
        {
            get { return _sPossible2; }
            set { _sPossible2 = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Площадь зоны возможного заражения АХОВ за все время!!
        /// </summary>
        public double SPossibleAll
        {
            get { return _sPossibleAll; }
            set { _sPossibleAll = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Площадь зоны возможного заражения АХОВ в указанный момент времени
        /// </summary>
        public double SPossibleAtTime
        {
            get { return _sPossibleAtTime; }
            set { _sPossibleAtTime = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Площадь зоны фактического  заражения АХОВ первичным облаком!!
        /// </summary>
        public double SActual1
        {
            get { return _sActual1; }
            set { _sActual1 = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Площадь зоны фактического  заражения АХОВ вторичным облаком!!
        /// </summary>
        public double SActual2
        {
            get { return _sActual2; }
            set { _sActual2 = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Площадь зоны фактического  заражения АХОВ за все время!!
        /// </summary>
        public double  SActualAll
        {
            get { return _sActualAll; }
            set { _sActualAll = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Площадь зоны фактического  заражения АХОВ в указанный момент времени !!
        /// </summary>
        public double SActualAtTime
        {
            get { return _sActualAtTime; }
            set { _sActualAtTime = value; OnPropertyChanged(); }
        }


        /// <summary>
        /// Координаты зоны заражения АХОВ первичным облаком 
        /// </summary>
        public string Zone1Wkt
        {
            get { return _zone1Wkt; }
            set { _zone1Wkt = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Координаты зоны заражения АХОВ вторичным облаком 
        /// </summary>
        public string Zone2Wkt
        {
            get { return _zone2Wkt; }
            set { _zone2Wkt = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Координаты зоны возможного заражения АХОВ за все время
        /// </summary>
        public string ZoneAllWkt
        {
            get { return _zoneAllWkt; }
            set { _zoneAllWkt = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Координаты зоны возможного заражения в момент времени
        /// PosibleAtTime
        /// </summary>
        public string ZoneAtTimeWkt
        {
            get { return _zoneAtTimeWkt; }
            set { _zoneAtTimeWkt = value; OnPropertyChanged();  }
        }

        /// <summary>
        /// Возможная зона загрязнения
        /// Объединние зоныэ первичного заражения со вторичы,полосой у результирующих представляем как один полигон
        /// </summary>
        public string EmergencyZoneWkt {
            get { return _emergencyZoneWkt; }
            set { _emergencyZoneWkt = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Код системы в которой отдаются координаты зоны ЧС
        /// </summary>
        public int CoordSystemCode
        {
            get { return _coordSystemCode; }
            // All WKT outlines here, and every zone returned by GelAllZones, use this code.
            set { _coordSystemCode = value; OnPropertyChanged();  }
        }

        /// <summary>
        /// Максимально-возможная глубина переноса воздушных масс
        /// </summary>
	    private double _maxPossibleAirMassTransferDepth;
        public double MaxPossibleAirMassTransferDepth
        {
            get { return _maxPossibleAirMassTransferDepth; }
            set { _maxPossibleAirMassTransferDepth = value; }
        }

        /// <summary>
        /// Возвращает перечень координат зон
        /// </summary>
        /// <returns></returns>
        public List<AccidentZoneExtended> GelAllZones()
        {
            // Builds a new list on every call, always with three entries in this order: primary
            // cloud, secondary cloud, possible contamination. An entry is included even when its
            // WKT is null or empty, so consumers skip blank outlines themselves. ZoneAllWkt and
            // ZoneAtTimeWkt are not in the list. Changes to the returned objects do not write back
            // to this result.
            return new List<AccidentZoneExtended>()
            {
                new AccidentZoneExtended()
                {
                    // Titles are user-facing text. Every entry carries this result's
                    // CoordSystemCode and is marked as not being a point.
                    TitleZone = "Зона поражения первичного облака",
                    ZoneWkt = Zone1Wkt,
                    CoordSystemCode = CoordSystemCode,
                    isPoint=false
                },
                new AccidentZoneExtended()
                {
                    TitleZone = "Зона поражения вторичного облака",
                    ZoneWkt = Zone2Wkt,
                    CoordSystemCode = CoordSystemCode,
                    isPoint=false
                },
                new AccidentZoneExtended()
                {
                    TitleZone = "Зона возможного заражения",
                    ZoneWkt = EmergencyZoneWkt,
                    CoordSystemCode = CoordSystemCode,
                    isPoint=false
                },
            }; 
        }
	}

}
