/*
 * Bund variant carrying an area; ChemicalStorage registers it as a known type for Bund.
 */
namespace Cylevo.CS3.Service.Wcf.Jallavel.Model
{
    [System.Runtime.Serialization.DataContractAttribute]
    public class GroupBund : PalletBunds
    {
        [System.Runtime.Serialization.DataMemberAttribute]
        public double Area { get; set; }
    }
}
