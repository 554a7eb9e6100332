/*
 * Plain holder for a water-curtain plan; curtain time and machine counts are integers, while flow
 * rate and quantity are doubles.
 */
namespace Cylevo.CS3.Model.AhovRd90
{
    public class WaterCurtainOperation
    {
        public int TimeOfCurtain { get; set; }
        public double NeutralizerFlowRate { get; set; }
        public double NeutralizerQuantity { get; set; }
        public int MachinesQuantityInShift { get; set; }
        public int MachinesTotalQuantity { get; set; }
        public string Name { get; set; }
    }
}
