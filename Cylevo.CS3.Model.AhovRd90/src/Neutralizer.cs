/*
 * One neutralizer entry attached to a ChemicalAgent, with its ratio and storage flag.
 */
namespace Cylevo.CS3.Model.AhovRd90
{
    public class Neutralizer
    {
        public double AspectRatio { get; set; }
        public string Name { get; set; }
        public bool IsStorageFormGas { get; set; }
    }
}
