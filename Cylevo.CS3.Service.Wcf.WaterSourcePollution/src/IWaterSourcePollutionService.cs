/*
 * Declares the WCF contract for water source pollution: a client gets a sample task, sends it back
 * to be calculated, and can list chemical agent and roughness factor names.
 */
using System.ServiceModel;
using Cylevo.CS3.Model.WaterSourcePollution;

namespace Cylevo.CS3.Service.Wcf.WaterSourcePollution
{
    [ServiceContract]
    public interface IWaterSourcePollutionService
    {
        [OperationContract]
        WaterSourcePollutionTask CreateTask();

        [OperationContract]
        WaterSourcePollutionTask ExecuteTask(WaterSourcePollutionTask task);

        [OperationContract]
        string[] GetChemicalAgentNames();

        [OperationContract]
        string[] GetChannelRoughnessFactorNames();

        [OperationContract]
        string[] GetIceRoughnessFactorNames();
    }
}
