/*
 * Records one dated observation at a gauging station: water level, ice state and ice width, with
 * optional threshold levels, audit fields and notes.
 */
using System;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Cylevo.CS3.Model.Waterworks
{
    [Table("GaugingStationMonitoringLogEntry")]
    public class GaugingStationMonitoringLogEntry
    {
                [Key]
                [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public int Id { get; set; }
		
                [Required]
		public DateTime DateTime { get; set; }
		
                [Required]
		public double WaterLevel { get; set; }
		
                /// <summary>
                /// Stored as a plain int; casting it to the IceConditions enum names the values 0
                /// to 4, and any other int has no named member.
                /// </summary>
                [Required]
		public int IceConditions { get; set; }
		
                [Required]
		public double IceWidth { get; set; }
		
                public virtual GaugingStation GaugingStation { get; set; }
                
                public double? UpperDangerLevel { get; set; }

                public double? LowerDangerLevel { get; set; }
		
                public double? UpperAdverseLevel { get; set; }
		
                public double? LowerAdverseLevel { get; set; }
		
                /// <summary>
                /// The audit dates are nullable here, unlike the station's ChangeDate, and the
                /// audit names are limited to 250 characters.
                /// </summary>
                public DateTime? ChangeDate { get; set;}
                [MaxLength(250)]
                public string ChangedBy { get; set; }

                [MaxLength(250)]
                public string CreatedBy { get; set; }
                public DateTime? CreateDate { get; set; }
		
                [MaxLength(250)]
                public string InformationSource { get; set; }
		
                public string Notes { get; set; }
    }
}
