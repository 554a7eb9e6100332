/*
 * Declares the WCF contract for pool fire calculations: a client gets a prefilled task from
 * CreateTask, edits its input data and sends it back to ExecuteTask, and can separately query fuel
 * names, one fuel's data and the forces required for given losses, area and radius.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Cylevo.CS3.Model.Fire.PoolFire;
using Cylevo.CS3.Model.Operations;

namespace Cylevo.CS3.Service.Wcf.Fire.PoolFire
{
    [ServiceContract]
    public interface IPoolFireService
    {
        /// <summary>
        /// Создать задачу инстанцированием.
        /// </summary>
        [OperationContract]
        PoolFireTask CreateTask();

        /// <summary>
        /// Выполнить задачу.
        /// </summary>
        /// <param name="task">Исходные данные.</param>
        /// <returns>Результат выполнения.</returns>
        [OperationContract]
        PoolFireTask ExecuteTask(PoolFireTask task);

        /// <summary>
        /// Returns the same names CreateTask puts into the task's fuel list.
        /// </summary>
        [OperationContract]
        string[] GetFuelNames();

        [OperationContract]
        Fuel GetFuel(string name);

        [OperationContract]
        IList<Operation> GetRequiredForces(int medicalLoss, double straitArea, double safeRadius);
    }
}
