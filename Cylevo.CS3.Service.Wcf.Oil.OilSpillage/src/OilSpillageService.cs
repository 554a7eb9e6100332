using System;
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Engine.Common.Helpers;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Engine.Oil.OilSpillage;
using Cylevo.CS3.Model.Oil.OilSpillage;

namespace Cylevo.CS3.Service.Wcf.Oil.OilSpillage
{
    /// <summary>
    /// Сервис, представляющий функциональные возможности библиотеки для расчета последствий аварийного разлива нефти.
    /// </summary>
    public class OilSpillageService : IOilSpillageService
    {
        private readonly IGeoService _geoService;
        private readonly IReliefService _reliefService;

        /// <summary>
        /// Инициализирует новый экземпляр класса OilSpillageService.
        /// </summary>
        public OilSpillageService()
        {
            _geoService = ProviderHelpers.GeoServiceFromConfig();
            _reliefService = ProviderHelpers.ReliefServiceFromConfig();
        }

        /// <summary>
        /// Выполняет расчет прогноза последствий разлива нефти по заданным входным параметрам.
        /// </summary>
        /// <param name="task">Задача прогнозирования последствий разлива нефти.</param>
        /// <returns>Задача прогнозирования последствий разлива нефти с результатами расчета.</returns>
        public OilSpillageTask ExecuteTask(OilSpillageTask task)
        {
            if (task == null)
            {
                throw new ArgumentNullException("task");
            }

            OilSpillageModule.CalculateAsync(task, _geoService, _reliefService).Wait();

            return task;
        }

        /// <summary>
        /// Рассчитывает силы и средства, необходимые для ликвидации разлива нефти.
        /// </summary>
        /// <param name="inputData">Исходные данные расчета сил и средств.</param>
        /// <returns>Необходимые силы и средства.</returns>
        public RequiredForcesAndEquipment CalculateRequiredForcesAndEquipment(RequiredForcesAndEquipmentTaskInputData inputData)
        {
            // Площадь зоны разлива измеряется в системе координат расчетов.
            return RequiredForcesAndEquipmentCalculator.Calculate(inputData, _geoService, CommonSettings.Instance.DefaultCS);
        }
    }
}
