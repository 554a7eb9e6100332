/*
 * Extends ForestFireZone with bounding-box geometry, a Weather value and six spread speeds: front,
 * flank and rear for both coniferous and deciduous forest. Every property setter follows the
 * base-class pattern of storing the value and then raising OnPropertyChanged with the property's
 * name.
 */
using System;
using Cylevo.CS3.Model.Common;
using static Cylevo.CS3.Model.Common.Weather;

namespace Cylevo.CS3.Model.ForestFire
{
    [Serializable]
    public class ForestFireZoneForSertification : ForestFireZone
    {
        private string _boundingBoxWkt;

        public string BoundingBoxWkt
        {
            get
            {
                return _boundingBoxWkt;
            }
            set
            {
                _boundingBoxWkt = value;
                OnPropertyChanged("BoundingBoxWkt");
            }
        }

        /// <summary>
        /// This field is public, so assigning it directly changes what Weather returns without
        /// raising the Weather notification; only the property setter notifies.
        /// </summary>
        public Weather _weather;

        public Weather Weather
        {
            get
            {
                return _weather;
            }
            set
            {
                _weather = value;
                OnPropertyChanged("Weather");
            }
        }

        private double _coniferousFrontSpeed;
        /// <summary>
        /// The flank and rear backing fields begin, after the underscore, with a different
        /// character than _coniferousFrontSpeed, so a text search using the front field's spelling
        /// does not find them.
        /// </summary>
        private double _сoniferousFlankSpeed;
        private double _сoniferousRearSpeed;
        private double _deciduousFrontSpeed;
        private double _deciduousFlankSpeed;
        private double _deciduousRearSpeed;

        public double ConiferousFrontSpeed
        {
            get
            {
                return _coniferousFrontSpeed;
            }
            set
            {
                _coniferousFrontSpeed = value;
                OnPropertyChanged("ConiferousFrontSpeed");
            }
        }

        public double ConiferousFlankSpeed
        {
            get
            {
                return _сoniferousFlankSpeed;
            }
            set
            {
                _сoniferousFlankSpeed = value;
                OnPropertyChanged("ConiferousFlankSpeed");
            }
        }

        public double ConiferousRearSpeed
        {
            get
            {
                return _сoniferousRearSpeed;
            }
            set
            {
                _сoniferousRearSpeed = value;
                OnPropertyChanged("ConiferousRearSpeed");
            }
        }


        public double DeciduousFrontSpeed
        {
            get
            {
                return _deciduousFrontSpeed;
            }
            set
            {
                _deciduousFrontSpeed = value;
                OnPropertyChanged("DeciduousFrontSpeed");
            }
        }

        public double DeciduousFlankSpeed
        {
            get
            {
                return _deciduousFlankSpeed;
            }
            set
            {
                _deciduousFlankSpeed = value;
                OnPropertyChanged("DeciduousFlankSpeed");
            }
        }

        public double DeciduousRearSpeed
        {
            get
            {
                return _deciduousRearSpeed;
            }
            set
            {
                _deciduousRearSpeed = value;
                OnPropertyChanged("DeciduousRearSpeed");
            }
        }
    }
}
