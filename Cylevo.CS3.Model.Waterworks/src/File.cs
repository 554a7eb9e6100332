/*
 * Names and locates a stored file that a dam lists in Dam.Files; it keeps no reference back to the
 * dam.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Cylevo.CS3.Model.Waterworks
{
    [Table("File")]
    public class File
    {
                [Key]
                [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		
                public int Id { get; set; }
		
		[MaxLength(250)]
		public string Name { get; set; }
		
		public string Path { get; set; }
    }
}
