/*
 * Adds a link to the owning gauging station on top of what it inherits from Phone, and is stored
 * in its own table.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Cylevo.CS3.Model.Common;

namespace Cylevo.CS3.Model.Waterworks
{
    [Table("GaugingStationPhone")]
    public class GaugingStationPhone : Phone
    {
                public virtual GaugingStation GaugingStation { get; set; }
    }
}
