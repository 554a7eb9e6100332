/*
 * Maps a rescue unit to the RescueUnit table, with a database-generated key and a navigation link
 * to the dam it is assigned to.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Cylevo.CS3.Model.Waterworks
{
    /// <summary>
    /// Спасательное подразделение, закреплённое за гидроузлом
    /// </summary>
    [Table("RescueUnit")]
    public class RescueUnit
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        public virtual Dam Dam { get; set; }
    }
}
