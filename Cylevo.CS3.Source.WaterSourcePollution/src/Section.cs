/*
 * Plain record of five doubles per section; calculator averages them weighted by L.
 */
namespace Cylevo.CS3.Source.WaterSourcePollution
{
    public class Section
    {
        public double L { get; set; }
        public double V { get; set; }
        public double B { get; set; }
        public double H { get; set; }
        public double n { get; set; }
    }
}
