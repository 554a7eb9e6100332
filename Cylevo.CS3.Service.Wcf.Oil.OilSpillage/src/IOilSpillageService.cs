using System.ServiceModel;
using Cylevo.CS3.Model.Oil.OilSpillage;

namespace Cylevo.CS3.Service.Wcf.Oil.OilSpillage
{
    /// <summary>
    /// Интерфейс взаимодействия с сервисом расчета последствий аварийного разлива нефти.
    /// </summary>
    [ServiceContract]
    public interface IOilSpillageService
    {
        /// <summary>
        /// Выполняет расчет прогноза последствий разлива нефти по заданным входным параметрам.
        /// </summary>
        /// <param name="task">Задача прогнозирования последствий разлива нефти.</param>
        /// <returns>Задача прогнозирования последствий разлива нефти с результатами расчета.</returns>
        [OperationContract]
        OilSpillageTask ExecuteTask(OilSpillageTask task);

        /// <summary>
        /// Рассчитывает силы и средства, необходимые для ликвидации разлива нефти.
        /// </summary>
        /// <param name="inputData">Исходные данные расчета сил и средств.</param>
        /// <returns>Необходимые силы и средства.</returns>
        [OperationContract]
        RequiredForcesAndEquipment CalculateRequiredForcesAndEquipment(RequiredForcesAndEquipmentTaskInputData inputData);
    }
}
