using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Cylevo.CS3.Model.Common;

namespace Cylevo.CS3.Model.AhovRd90
{
    /// <summary>
    /// Combined result for several storages. It holds only overall depths, areas and outlines, with
    /// no separate primary or secondary cloud values.
    /// </summary>
    [Serializable]
    public class AhovRd90MultiResult : IEmergencyZoneResult, INotifyPropertyChanged
    {
        private double _depthContaminationZoneAll;
        private double _depthContaminationZoneAtTime;
        private double _speedTransferCloud;
        private double _hi;
        private double _sPossibleAll;
        private double _sActualAll;
        private string _zoneAllWkt;
        private string _zoneAtTimeWkt;
        private string _emergencyZoneWkt;
        private int _coordSystemCode;

        #region Реализация INotifyPropertyChanged
        /// <summary>
        /// Handlers are not serialized. After deserialization the event is null until a view
        /// subscribes again.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raising with no subscribers would throw, hence the null check. The property name comes
        /// from CallerMemberName.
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
        /// Глубина зоны заражения АХОВ за 1 час (0>)
        /// </summary>
        public double DepthContaminationZoneAll
        {
            get { return _depthContaminationZoneAll; }
            set { _depthContaminationZoneAll = value; OnPropertyChanged(); }
        }


        /// <summary>
        /// Глубина зоны реального заражения (возможная всей переносимой АХОВ в жидком состоянии), км (0>)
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
        /// Поражающая концентрация АХОВ  при ингаляционном воздействии, мг/м3.
        /// </summary>
        public double Hi
        {
            get { return _hi; }
            set { _hi = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Площадь зоны возможного заражения, км2
        /// </summary>
        public double SPossibleAll
        {
            get { return _sPossibleAll; }
            set { _sPossibleAll = value; OnPropertyChanged(); }
        }

        public double SActualAll
        {
            get { return _sActualAll; }
            set { _sActualAll = value; OnPropertyChanged(); }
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
        /// Объединение зоны первичного заражения с полосой вторичного у результирующих представляем как один полигон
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
            // All three WKT strings in this result are expressed in this system. Consumers must
            // read them in it, not in the input system.
            get { return _coordSystemCode; }
            set { _coordSystemCode = value; OnPropertyChanged();  }
        }
    }
}
