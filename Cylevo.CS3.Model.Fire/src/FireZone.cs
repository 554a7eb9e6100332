/*
 * A Zone with a radius and a thermal radiation intensity, each raising a change notification when
 * set, plus a one-line text summary.
 */
using System;
using Cylevo.CS3.Model.Common;

namespace Cylevo.CS3.Model.Fire
{
    [Serializable]
    public class FireZone : Zone
    {
        private double _radius;
        private double _thermalRadiationIntensity;

        /// <summary>
        /// Радиус зоны
        /// </summary>
        public double Radius
        {
            get { return _radius; }
            set
            {
                _radius = value;
                OnPropertyChanged("Radius");
            }
        }

        /// <summary>
        /// Интенсивность теплового излучения
        /// </summary>
        public double ThermalRadiationIntensity
        {
            get { return _thermalRadiationIntensity; }
            set
            {
                _thermalRadiationIntensity = value;
                OnPropertyChanged("ThermalRadiationIntensity");
            }
        }

        /// <summary>
        /// Uses the inherited IsEmpty flag to choose the form. An empty zone gives "Title: EMPTY";
        /// otherwise both numbers are rounded to one decimal, so title A, radius 12.34 and
        /// intensity 4.06 give "A: Radius=12.3; Intensity: 4.1kWt/m2". The decimal separator
        /// follows the current culture.
        /// </summary>
        public override string ToString()
        {
            if (IsEmpty)
            {
                return string.Format("{0}: EMPTY", Title);
            }
            else
            {
                return string.Format("{0}: Radius={1:0.0}; Intensity: {2:0.0}kWt/m2", Title, _radius, ThermalRadiationIntensity);
            }
        }
    }
}
