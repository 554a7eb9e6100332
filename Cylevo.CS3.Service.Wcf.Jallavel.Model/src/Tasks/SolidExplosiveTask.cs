/*
 * BlastTask variant adding one optional value, Epslilon, which is 0 when absent.
 */
namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks
{
    [System.Runtime.Serialization.DataContractAttribute]
    public class SolidExplosiveTask : BlastTask
    {
        [System.Runtime.Serialization.DataMemberAttribute]
        public double Epslilon
        {
            get;
            set;
        }
    }
}
