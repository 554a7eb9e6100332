/*
 * Alert variant for a single dam that adds optional inflow, maximum outflow and level readings.
 */
namespace Cylevo.CS3.Model.Flood.DamControl
{

    public class DamBreakAlert: Alert
    {
        public double? Inflow { get; set; }
        public double? MaxOutflow { get; set; }
        public double? Level { get; set; }
        public string DamId { get; set; }
    }
}
