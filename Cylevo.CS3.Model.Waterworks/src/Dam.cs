/*
 * Describes a dam as a persisted record: data annotations map it to the Dam table with a
 * database-generated key, and its collections tie it to hydrological stations, phones, files and
 * rescue units. HydrologicalStation and DamPhone each hold a Dam reference back, so those two
 * links can be followed from either side.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Cylevo.CS3.Model.Common;


namespace Cylevo.CS3.Model.Waterworks
{
    [Table("Dam")]
    public class Dam
    {
                [Key]
                [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public int Id { get; set; }
		
		/// <summary>
		/// Required and capped at 250 characters; the other strings here (Wkt, Notes, ChangedBy)
		/// have no length limit.
		/// </summary>
		[Required]
                [MaxLength(250)]
		public string Name { get; set; }
		
		public int AreaId { get; set; }
		
                public int AddresserObjectId { get; set; }
                
		public int? OrganizationId { get; set; }
		
		public string Wkt { get; set; }

		public int? CoordinateSystemId { get; set; }
                
                /// <summary>
                /// The measurements are nullable, so a missing value stays null instead of reading
                /// as 0.
                /// </summary>
                public double? Length { get; set; }

                public double? Height { get; set; }

                public double? Crest { get; set; }

                public double? LowerPondWaterLevel { get; set; }

                public double? LowerPondWidth { get; set; }

                public double? UpperPondWaterLevel { get;set; }

                public double? UpperPondBottomLevel { get; set; }

                public double? UpperPondDepth { get; set; }

                public double? UpperPondWidth { get; set; }

                public double? UpperPondArea { get; set; }

                public double? UpperPondVolume { get; set; }

		public string Notes { get; set; }

		public bool IsUsed { get; set; }

                /// <summary>
                /// Not nullable, so an unset value is DateTime.MinValue rather than null.
                /// </summary>
                public DateTime ChangeDate { get; set; }
                public string ChangedBy { get; set; }

                public virtual Collection<HydrologicalStation> HydrologicalStations { get; set; }
                public virtual Collection<DamPhone> DamPhones { get; set; }
                public virtual Collection<File> Files { get; set; }
                public virtual Collection<RescueUnit> RescueUnits { get; set; }
    }
}
