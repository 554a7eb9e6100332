/*
 * A serializable fire zone, built on Common.Zone, that adds time, area, radius, perimeter and
 * contour geometry. Each setter stores the value and then calls OnPropertyChanged with the
 * property's own name, even when the value has not changed, so listeners are notified on every
 * assignment.
 */
using System;

namespace Cylevo.CS3.Model.ForestFire
{
    [Serializable]
    public class ForestFireZone : Common.Zone
    {
        private double _time;

        public double Time
        {
            get
            {
                return _time;
            }
            set
            {
                _time = value;
                OnPropertyChanged("Time");
            }
        }

        private double _area;

        public double Area
        {
            get
            {
                return _area;
            }
            set
            {
                _area = value;
                OnPropertyChanged("Area");
            }
        }

        private double _radius;

        public double Radius
        {
            get
            {
                return _radius;
            }
            set
            {
                _radius = value;
                OnPropertyChanged("Radius");
            }
        }

        private double _perimeter;

        public double Perimeter
        {
            get
            {
                return _perimeter;
            }
            set
            {
                _perimeter = value;
                OnPropertyChanged("Perimeter");
            }
        }

        /// <summary>
        /// Has no field of its own: it reads and writes the inherited Wkt, so FireZoneWkt and Wkt
        /// always hold the same string. This setter raises its notification under the name
        /// FireZoneWkt.
        /// </summary>
        public string FireZoneWkt
        {
            get
            {
                return Wkt;
            }
            set
            {
                Wkt = value;
                OnPropertyChanged("FireZoneWkt");
            }
        }

        private string _contourWkt;

        public string ContourWkt
        {
            get
            {
                return _contourWkt;
            }
            set
            {
                _contourWkt = value;
                OnPropertyChanged("ContourWkt");
            }
        }

    }
}
