/*
 * Empty abstract base of the SeparateBund and GroupBund types that ChemicalStorage.Bund accepts.
 */
namespace Cylevo.CS3.Service.Wcf.Jallavel.Model
{
     [System.Runtime.Serialization.DataContractAttribute]
    public abstract class PalletBunds
    {
    }
}
