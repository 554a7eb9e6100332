/*
 * Holds a gauging station's description and water-level thresholds, together with its monitoring
 * log entries and phones. GaugingStationMonitoringLogEntry and GaugingStationPhone each refer back
 * to the station. The log entries carry the same four danger and adverse level fields, in nullable
 * form.
 */
using System;
using System.Collections.ObjectModel;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Cylevo.CS3.Model.Common;

namespace Cylevo.CS3.Model.Waterworks
{
    [Table("GaugingStation")]
    public class GaugingStation
    {       
                [Key]
                [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public int Id { get; set; }
		
                [Required]
                [MaxLength(250)]
		public string Name { get; set; }
		
                [MaxLength(10)]
		public string Index { get; set; }
		
                [Required]
                [MaxLength(250)]
		public string WaterObject { get; set; }
		
                [Required]
		public int AreaId { get; set; }
		
		public double? Latitude { get; set; }

		public double? Longitude { get; set; }

		public string LocationDescription { get; set; }
		
                public int? CoordinateSystemId { get; set; }
		
		public double? AverageLevel { get; set; }
		
		public double? MeanWaterLevel { get; set; }
		
		/// <summary>
		/// The threshold levels are nullable, so a station can lack any of them.
		/// </summary>
		public double? UpperDangerLevel { get; set; }
		
		public double? LowerDangerLevel { get; set; }
		
		public double? UpperAdverseLevel { get; set; }
		
		public double? LowerAdverseLevel { get; set; }
		
                
                /// <summary>
                /// Being a non-nullable double, it can never be null, so an unset value reads as 0
                /// rather than failing the Required check.
                /// </summary>
                [Required]
		public double ZeroLevel { get; set; }
		
		public bool IsStationary { get; set; }
		
		public bool IsActive { get; set; }
		
                [MaxLength(250)]
		public string ResponsiblePerson { get; set; }
		
                public DateTime ChangeDate {get; set;}

                public string ChangedBy { get; set; }

                /// <summary>
                /// Unlike Dam's collections, these are not virtual, so a proxy cannot override
                /// them.
                /// </summary>
                public Collection<GaugingStationMonitoringLogEntry> MonitoringLogEntries { get; set; }
                public Collection<GaugingStationPhone> Phones { get; set; }
    }
}
