using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Cylevo.CS3.Model.Oil.OilSpillage {
    /// <summary>
    /// Результат расчета объема, вылившегося на поверхность земли нефтепродукта 
    /// </summary>
    [Serializable]
    public class OilSpillageResult : Common.IEmergencyZoneResult, INotifyPropertyChanged {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            if (PropertyChanged != null) { PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName)); }
        }

        /// <summary>
        /// Расчитанный объем разлива нефтепродукта
        /// </summary>
        private double _volume;
        /// <summary>
        /// Every setter here raises PropertyChanged even when the new value equals the old one.
        /// </summary>
        public double Volume {
            get { return _volume; }
            set {
                _volume = value;
                OnPropertyChanged();
            }
        }
        
        private string _spillageZoneWkt;
        public string SpillageZoneWkt
        {
            get { return _spillageZoneWkt; }
            set
            {
                _spillageZoneWkt = value;
                OnPropertyChanged();
            }
        }
        private string _emergencyZoneWkt;
        public string EmergencyZoneWkt
        {
            get { return _emergencyZoneWkt; }
            set
            {
                _emergencyZoneWkt = value;
                OnPropertyChanged();
            }
        }

        private string _oilTraceWkt;
        /// <summary>
        /// След нефти на водотоках (WKT)
        /// </summary>
        public string OilTraceWkt
        {
            get { return _oilTraceWkt; }
            set
            {
                _oilTraceWkt = value;
                OnPropertyChanged();
            }
        }

        private int _coordSystemCode;
        public int CoordSystemCode
        {
            get { return _coordSystemCode; }
            set
            {
                _coordSystemCode = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// BinaryFormatter does not run this constructor. On deserialization the collection comes
        /// from the stream, so a saved null stays null.
        /// </summary>
        public OilSpillageResult() {
            OilWaterContactPoints = new System.Collections.ObjectModel.ObservableCollection<OilWaterContactPoint>();
        }


        /// <summary>
        /// Набор точек вычисляющих контур разлива нефтепродукта на водной поверхности с учетом растекания (пересечения с контуром разлива нефтепродукта на поверхности земли) нефтепродукта
        /// а также с учетом его растастворения в объекте (с учетом параметров измерения уровня)
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<OilWaterContactPoint> _oilWaterContactPoints;
        /// <summary>
        /// Adding or removing points raises only the collection's own CollectionChanged.
        /// PropertyChanged fires only when the whole collection is replaced, so bound views must
        /// watch both.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<OilWaterContactPoint> OilWaterContactPoints {
            get { return _oilWaterContactPoints; }
            set {
                _oilWaterContactPoints = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Точки пересечения с рекой
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<RiverOilPollutionPoint> _riverPollutionPoint;
        /// <summary>
        /// Unlike OilWaterContactPoints, the constructor does not create this collection, so it is
        /// null until something assigns it. Readers must check for null before enumerating.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<RiverOilPollutionPoint> RiverPollutionPoints {
            get { return _riverPollutionPoint; }
            set {
                _riverPollutionPoint = value;
                OnPropertyChanged();
            }
        }
    }

}
