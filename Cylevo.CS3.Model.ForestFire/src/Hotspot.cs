/*
 * Maps one satellite fire detection to the Hotspot table through data annotations: a
 * database-generated Id, required coordinates, time and codes, plus optional measurements.
 * Satellite and TimeOfDay are not mapped; they are enum views over the SatelliteCode and
 * TimeOfDayCode integer columns, which hold the values that are stored and read back.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System;

namespace Cylevo.CS3.Model.ForestFire
{
    [Table("Hotspot")]
    public class Hotspot
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        [Required]
        public double Latitude { get; set; }

        [Required]
        public double Longitude { get; set; }

        public double? Brightness { get; set; }

        public double? Scan { get; set; }

        public double? Track { get; set; }

        [Required]
        public DateTime DateTime { get; set; }

        private HotspotSatellites _satellite;

        [NotMapped]
        public HotspotSatellites Satellite
        {
            get
            {
                return (HotspotSatellites)SatelliteCode;
            }
            set
            {
                _satellite = value;
                SatelliteCode = (byte)_satellite;
            }
        }

        public double? Confidence { get; set; }

        /// <summary>
        /// MaxLength(16) limits Version both in validation and in the mapped column size.
        /// </summary>
        [MaxLength(16)]
        public string Version { get; set; }
        
        public double? BrightnessT31 { get; set; }

        public double? FireRadiativePower { get; set; }

        private HotspotTimesOfDay _timeOfDay;

        [NotMapped]
        public HotspotTimesOfDay TimeOfDay
        {
            get
            {
               return (HotspotTimesOfDay)TimeOfDayCode;
            }
            set
            {
                _timeOfDay = value;
                TimeOfDayCode = (byte)_timeOfDay;
            }
        }
    
        //Field needed for db
        [Required]
        public int SatelliteCode { get; set; }

        [Required]
        public int TimeOfDayCode { get; set; }

        public int CoordinateSystemCode { get; set; }

        /// <summary>
        /// Brightness is nullable, so a missing reading prints as an empty field.
        /// </summary>
        public override string ToString()
        {
            return String.Format("Lat: {0}; Lon: {1}; Bright: {2}; Time: {3}", Latitude, Longitude, Brightness, DateTime);
        }
    }
}
