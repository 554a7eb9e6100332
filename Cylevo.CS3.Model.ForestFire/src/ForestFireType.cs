/*
 * Lists two fire types with Description labels. Aerial, Ground and GroundFire are aliases that
 * share the values of Upper and Lower.
 */
using System.ComponentModel;

namespace Cylevo.CS3.Model.ForestFire
{
    public enum ForestFireType
    {
        [Description("Верховой")]
        Upper = 1,
        [Description("Низовой")]
        Lower = 2,
        [Description("Верховой")] Aerial = Upper,
        [Description("Низовой")] Ground = Lower,
        [Description("Низовой")] GroundFire = Lower
    }
}
