/*
 * Stores one phone or fax number for a dam; IsFax tells the two apart, and Dam is the back side of
 * Dam.DamPhones.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Cylevo.CS3.Model.Waterworks
{
    [Table("DamPhone")]
    public class DamPhone
    {
                [Key]
                [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		
                public int Id { get; set; }
		
		[MaxLength(10)]
		public string AreaCode { get; set; }
		
                /// <summary>
                /// Only the number is required; AreaCode, Number and Additional are each limited to
                /// 10 characters.
                /// </summary>
                [Required]
                [MaxLength(10)]
		public string Number { get; set; }
		
                [MaxLength(10)]
		public string Additional { get; set; }
		
		public string Description { get; set; }
		
		public bool IsFax { get; set; }
		
                public virtual Dam Dam {get; set;}
	}
}
