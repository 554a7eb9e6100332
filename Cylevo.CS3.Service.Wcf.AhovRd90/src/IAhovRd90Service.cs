using System;
using System.Collections.Generic;
using System.ServiceModel;
using Cylevo.CS3.Model.AhovRd90;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.Operations;

namespace Cylevo.CS3.Service.Wcf.AhovRd90
{
    /// <summary>
    /// Интерфейс взаимодействия с сервисом расчета последствий выброса АХОВ.
    /// </summary>
    [ServiceContract]
    public interface IAhovRd90Service
    {
        #region Simple task

        /// <summary>
        /// Создает и возвращает задачу прогнозирования последствий выброса АХОВ по умолчанию.
        /// </summary>
        [OperationContract]
        AhovRd90Task CreateTask();

        /// <summary>
        /// Выполняет расчет прогноза последствий разлива (разрушения) РОВ по заданным входным параметрам.
        /// </summary>
        /// <param name="task">Задача прогнозирования последствий выброса АХОВ.</param>
        /// <returns>Задача прогнозирования последствий выброса АХОВ с результатами расчета.</returns>
        [OperationContract]
        AhovRd90Task ExecuteTask(AhovRd90Task task);

        #endregion

        #region Multi task

        /// <summary>
        /// Создает и возвращает задачу прогнозирования последствий выброса нескольких емкостей, содержащих АХОВ, по умолчанию.
        /// </summary>
        /// <returns>Задача прогнозирования за все емкости заданного склада.</returns>
        [OperationContract]
        AhovRd90MultiTask CreateMultiTask();

        /// <summary>
        /// Выполняет расчет прогноза последствий разлива (разрушения) РОВ по заданным входным параметрам.
        /// </summary>
        /// <param name="task">Задача прогнозирования последствий выброса нескольких емкостей, содержащих АХОВ.</param>
        /// <returns>Задача прогнозирования последствий выброса АХОВ с результатами расчета.</returns>
        [OperationContract]
        AhovRd90MultiTask ExecuteMultiTask(AhovRd90MultiTask task);
        #endregion

        /// <summary>
        /// Возвращает название хранимого вещества.
        /// </summary>
        /// <returns>Название хранимого вещества.</returns>
        [OperationContract]
        String[] GetChemicalAgentNames();

        /// <summary>
        /// Возвращает характеристки хранимого вещества.
        /// </summary>
        /// <param name="name">Название хранимого вещества.</param>
        /// <returns>Характеристики хранимого вещества.</returns>
        [OperationContract]
        ChemicalAgent GetChemicalCharacteristics(String name);

        #region RequiredForcesAndEquipment
        #region Water curtain operation
        /// <summary>
        /// Рассчитывает технические характеристики расчетов необходимых сил и средств по созданию водяной завесы.
        /// </summary>
        /// <param name="inputData">Входные параметры для прогнозирования последствий разлива (разрушения).</param>
        /// <returns>Технические характеристики расчетов необходимых сил и средств по созданию водяной завесы.</returns>
        [OperationContract]
        WaterCurtainOperation CalculateWaterCurtainOperation(AhovRd90InputData inputData);
        #endregion

        #region Neutralization operation
        /// <summary>
        /// Рассчитывает технические характеристики расчетов необходимых сил и средств по нейтрализации АХОВ.
        /// </summary>
        /// <param name="inputData">Входные параметры для прогнозирования последствий разлива (разрушения).</param>
        /// <param name="timeSinceAccident">Время после аварии, в минутах, заданное пользователем для расчетов.</param>
        /// <param name="timeToEliminate">Время ликвидации аварии, в минутах,заданное пользователем для расчетов.</param>
        /// <param name="vehicleCharacteristics">
        /// Технические характеристики автомобилей и тяжелого оборудования для выполнения мероприятий ГО.
        /// </param>
        /// <returns>Технические характеристики расчетов необходимых сил и средств по нейтрализации АХОВ.</returns>
        [OperationContract]
        List<NeutralizationOperation> CalculateNeutralizationOperation(AhovRd90InputData inputData, int timeSinceAccident,
            int timeToEliminate, VehicleCharacteristics vehicleCharacteristics = null);
        #endregion

        /// <summary>
        /// Подготавливает список операций для последующего заполнения таблиц необходимых сил и средств для 
        /// выполнения мероприятий ГО.
        /// </summary>
        /// <param name="task">Задача прогнозирования последствий выброса АХОВ.</param>
        /// <param name="timeSinceAccident">Время после аварии.</param>
        /// <param name="timeToEliminate">Время ликвидации загрязнения.</param>
        /// <param name="vehicleCharacteristics">
        /// Технические характеристики автомобилей и тяжелого оборудования для выполнения мероприятий ГО.
        /// </param>
        /// <returns>Список операций для последующего заполнения таблиц необходимых сил и средств для выполнения мероприятий ГО.</returns>
        [OperationContract]
        Operation[] PrepareOperationList(AhovRd90Task task,TimeSpan timeSinceAccident, TimeSpan? timeToEliminate, VehicleCharacteristics vehicleCharacteristics = null);
        #endregion

        /// <summary>
        /// Рассчитывает пораженных по категориям населения.
        /// </summary>
        /// <param name="task">Задача прогнозирования последствий выброса АХОВ.</param>
        /// <param name="populationProtectionInfo">Информация об обеспеченности населения средствами защиты.</param>
        [OperationContract]
        DetailedCasualties EstimateCasualties(AhovRd90Task task, PopulationProtectionInfo populationProtectionInfo = null);

        /// <summary> 
        /// Расчитывает время подхода облака ЗВ.
        /// </summary>
        [OperationContract]
        TimeSpan? GetCloudArrivalTime(GeoPoint point, AhovRd90Task task);

        /// <summary> 
        /// Рассчитывает количество пораженных по категориям населения.
        /// </summary>
        [OperationContract]
        AccidentZonePopulation[] EstimateAccidentZonePopulation(AhovRd90Task task, bool isPopulationInformed, PopulationProtectionInfo populationProtectionInfo = null);
    }
}
