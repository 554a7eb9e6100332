/*
 * BlastTask variant adding a required overheat temperature; BleveExplosiveTask builds on it.
 */
namespace Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks
{
    public class BleveTask : BlastTask
    {
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public double OverheatTemperature
        {
            get;
            set;
        }
    }
}
