/*
 * Holds one point on a water surface: latitude, longitude, a coordinate system code and a volume.
 * Every setter raises PropertyChanged. DataContract serialization writes only the members marked
 * DataMember.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Cylevo.CS3.Model.Oil.OilSpillage {
    /// <summary>
    /// Точка на водной поверхности c заданной толщиной слоя нефтепродукта с координатами
    /// </summary>
    [DataContract]
    public class OilWaterContactPoint:INotifyPropertyChanged {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling setter's property name, so each setter raises the
        /// event without passing a string.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            if (PropertyChanged != null) { PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName)); }
        }

        private double _latitude;
        [DataMember]
        public double Latitude 
        {
            get { return _latitude; }
            set
            {
                _latitude = value;
                OnPropertyChanged();
            }
        }
        private double _longitude;
        [DataMember]
        public double Longitude 
        {
            get { return _longitude; }
            set
            {
                _longitude = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This property has no DataMember attribute, so DataContract serialization does not write
        /// it. After deserialization it keeps the default value 0.
        /// </summary>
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

        private double _volume;
        [DataMember]
        public double Volume 
        {
            get { return _volume; }
            set
            {
                _volume = value;
                OnPropertyChanged();
            }
        }
    }
}
