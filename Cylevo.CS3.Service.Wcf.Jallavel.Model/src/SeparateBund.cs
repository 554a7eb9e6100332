/*
 * Bund variant carrying a height; ChemicalStorage registers it as a known type for Bund.
 */
namespace Cylevo.CS3.Service.Wcf.Jallavel.Model
{
    [System.Runtime.Serialization.DataContractAttribute]
    public class SeparateBund : PalletBunds
    {
        [System.Runtime.Serialization.DataMemberAttribute]
        public double Height { get; set; }
    }
}
