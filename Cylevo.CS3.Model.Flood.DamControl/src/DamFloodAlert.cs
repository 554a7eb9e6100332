/*
 * Alert variant for a single dam that carries optional outflow and level readings.
 */
namespace Cylevo.CS3.Model.Flood.DamControl
{

    public class DamFloodAlert : Alert
    {
        public double? Outflow{ get; set; }
        public double? Level { get; set; }
        public string DamId { get; set; }
    }
}
