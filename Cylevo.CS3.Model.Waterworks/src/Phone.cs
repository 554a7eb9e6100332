/*
 * Describes a phone entry stored as a row with a database-generated identity key; annotations cap
 * the area code, number and extension at ten characters and make Number mandatory.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Cylevo.CS3.Model.Waterworks
{
    /// <summary>
    /// Телефон (общая часть телефонов гидропостов)
    /// </summary>
    public class Phone
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        [MaxLength(10)]
        public string AreaCode { get; set; }

        [Required]
        [MaxLength(10)]
        public string Number { get; set; }

        [MaxLength(10)]
        public string Additional { get; set; }

        public string Description { get; set; }

        public bool IsFax { get; set; }
    }
}
