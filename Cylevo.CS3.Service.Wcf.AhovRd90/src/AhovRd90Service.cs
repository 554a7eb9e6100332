using System;
using System.Collections.Generic;
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Engine.AhovRd90;
using Cylevo.CS3.Engine.AhovRd90.Calculators;
using Cylevo.CS3.Engine.Common.Helpers;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Model.AhovRd90;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.Common.Helpers;
using Cylevo.CS3.Model.Operations;

namespace Cylevo.CS3.Service.Wcf.AhovRd90
{
    /// <summary>
    /// Сервис, представляющий функциональные возможности библиотеки для расчета последствий аварии при выбросе АХОВ.
    /// </summary>
    public class AhovRd90Service : IAhovRd90Service
    {
        readonly IGeoService _geoService;
        readonly IObjectProvider<ChemicalAgent> _chemicalAgentProvider;
        readonly IPopulationProvider _populationProvider;

        /// <summary>
        /// Инициализирует новый экземпляр класса AhovRd90Service.
        /// </summary>
        public AhovRd90Service()
        {
            // The providers are built once per service instance from configuration. A missing or
            // wrong provider type in the settings makes construction fail, so no operation can
            // run.
            _geoService = ProviderHelpers.GeoServiceFromConfig();
            _chemicalAgentProvider =
                (IObjectProvider<ChemicalAgent>)
                    ProviderHelper.Create(CommonSettings.Instance.TaskSettings.AhovRd90Task.AgentProviderType,
                        CommonSettings.Instance.TaskSettings.AhovRd90Task.AgentProviderInitString);

            // The population provider is created with a null init string and is used only by the
            // operation-list and casualty calculations.
            _populationProvider =
                (IPopulationProvider)
                    ProviderHelper.Create(CommonSettings.Instance.TaskSettings.AhovRd90Task.PopulationProvider, null);
        }

        #region Simple task (single AOV)

        /// <summary>
        /// Создает и возвращает задачу прогнозирования последствий выброса АХОВ по умолчанию.
        /// </summary>
        /// <returns>Задача прогнозирования последствий выброса АХОВ.</returns>
        public AhovRd90Task CreateTask()
        {
            try
            {
                // The defaults give no StorageUnit, so Mass is taken as tonnes by ExecuteTask.
                var task = new AhovRd90Task()
                {
                    // Входные параметры задачи
                    InputData = new AhovRd90InputData()
                    {
                        Storage = new Storage()
                        {
                            ChemicalAgentName = "Хлор",                          // Название хранимого вещества
                            Mass = 10.0,                                         // Масса хранимого вещества: 10 т.
                            Bund                   = new NotBund()               // Значения полей описаны в классе ручного зала
                        },
                        AtmosphereType             = AtmosphereType.Inversion,   // Состояние приземного слоя атмосферы: инверсия
                        Temperature                = 0,                          // Температура воздуха, градусы Цельсия
                        WindSpeed                  = 5,                          // Скорость ветра, м/с.:
                        TimeAfterAccident          = 1,                          // Время после аварии, часов: 1 ч.
                        Longitude                  = 39.849,                     // Долгота центра района предполагаемого выброса
                        Latitude                   = 57.636,                     // Широта центра района предполагаемого выброса
                        InputCoordSystemCode       = 4326,                       // Долгота и широта заданы в системе WGS84
                        WindDirection              = 35,                         // Направление ветра, градусы
                    }
                };
                return task;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Выполняет расчет прогноза последствий разлива (разрушения) РОВ по заданным входным параметрам.
        /// </summary>
        /// <param name="task">Задача прогнозирования последствий выброса АХОВ.</param>
        /// <returns>Задача прогнозирования последствий выброса АХОВ с результатами расчета.</returns>
        public AhovRd90Task ExecuteTask(AhovRd90Task task)
        {
            if (task == null)
            {
                throw new ArgumentNullException("task");
            }

            if (task.InputData == null)
            {
                throw new ArgumentNullException("InputData", "Не заданы входные параметры задачи.");
            }

            // Storage is dereferenced without a null check, so a task whose InputData has no
            // Storage fails here with NullReferenceException rather than an argument exception. An
            // unknown agent name is rejected before any conversion or calculation runs.
            if (_chemicalAgentProvider.GetObject(task.InputData.Storage.ChemicalAgentName) == null)
            {
                throw new ArgumentOutOfRangeException("ChemicalAgentName", "Неизвестное название вещества.");
            }
            
            // Mass is overwritten with the value converted to tonnes, and StorageUnit is then
            // forced to "т". The task passed in is therefore changed in place, and a second
            // ExecuteTask on the returned object skips the conversion because the unit is already
            // tonnes.
            task.InputData.Storage.Mass = GetSubstanceValue(task);
            task.InputData.Storage.StorageUnit = "т";

            // The module fills the results into the same task object that is returned. Callers
            // such as PrepareOperationList and EstimateCasualties later require task.IsResult to
            // be set.
            AhovRd90Module.Calculate(task, _geoService, _chemicalAgentProvider);

            return task;
        }

        /// <summary>
        /// Converts the stored amount to tonnes. With kilograms, 2500 gives 2.5. With a volume in
        /// "м3" or "куб. м", 2 gives 2 times the agent's gas or liquid density, chosen by
        /// StorageFormGas. Tonnes, and an empty or null unit, pass through unchanged.
        /// </summary>
        private double GetSubstanceValue(AhovRd90Task task)
        {
            var value = task.InputData.Storage.Mass;
            var unit = task.InputData.Storage.StorageUnit;
            if (string.IsNullOrEmpty(unit))
            {
                return value;
            }

            // The comparison ignores case only through ToLower, so the unit text must otherwise
            // match one of the listed spellings exactly. Any other unit, including one with extra
            // spaces, throws ArgumentOutOfRangeException.
            switch (unit.ToLower())
            {
                case "килограмм":
                case "кг":
                    value = value / 1000.0;
                    break;
                case "т":
                case "тонн":
                    break;
                case "м3":
                case "куб. м":
                    // This lookup can rely on the agent existing because ExecuteTask has already
                    // checked the name against the provider before calling this method.
                    var agent = _chemicalAgentProvider.GetObject(task.InputData.Storage.ChemicalAgentName);
                    if (task.InputData.StorageFormGas)
                    {
                        value = value * agent.DensityGas;
                    }
                    else
                    {
                        value = value * agent.DensityFluid;
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Unit", string.Format("Неизвестное наименование единиц измерения {0}.", unit));
            }
            return value;
        }

        #endregion

        #region Multi task (many AOVs)

        /// <summary>
        /// Создает и возвращает задачу прогнозирования последствий выброса нескольких емкостей, содержащих АХОВ, по умолчанию.
        /// </summary>
        /// <returns>Задача прогнозирования за все емкости заданного склада.</returns>
        public AhovRd90MultiTask CreateMultiTask()
        {
            // This is a sample of three storages at one site. The storages share the weather and
            // location set here; only agent, mass and unit differ per storage.
            var task = new AhovRd90MultiTask();
            task.InputData = new AhovRd90MultiInputData();
            // Входные параметры задачи

            task.InputData.AtmosphereType             = AtmosphereType.Neutral;   // Состояние приземного слоя атмосферы: нейтральная
            task.InputData.Temperature                = 0;                        // Температура воздуха, градусы Цельсия
            task.InputData.WindSpeed                  = 1;                        // Скорость ветра, м/с.: 1 м/с
            task.InputData.TimeAfterAccident          = 3;                        // Время после аварии, часов: 3 ч.
            task.InputData.Longitude                  = 39.849;                   // Долгота центра района предполагаемого выброса
            task.InputData.Latitude                   = 57.636;                   // Широта центра района предполагаемого выброса
            // Code 4326 marks Longitude and Latitude as WGS84 degrees. Another code would change
            // how these two values are read.
            task.InputData.InputCoordSystemCode       = 4326;                     // Долгота и широта заданы в системе WGS84
            task.InputData.WindDirection              = 35;

            task.InputData.Storages.Add(
                new Storage
                {
                    ChemicalAgentName = "Хлор",             // Название хранимого вещества
                    Mass              = 30.0,               // Масса хранимого вещества, 30 тонн
                    StorageUnit       = "т",
                    Bund              = new NotBund()       // Значения полей описаны в классе ручного зала
                }
            );

            task.InputData.Storages.Add(
                new Storage
                {
                    ChemicalAgentName = "Аммиак (изотермическое хранение)",  // Название хранимого вещества
                    Mass              = 150.0,              // Масса хранимого вещества, 150 тонн
                    StorageUnit       = "т",
                    Bund              = new NotBund()       // Значения полей описаны в классе ручного зала
                }
            );

            task.InputData.Storages.Add(
                new Storage
                {
                    ChemicalAgentName = "Нитрил акриловой кислоты",  // Название хранимого вещества
                    Mass              = 200.0,               // Масса хранимого вещества, 200 тонн
                    StorageUnit       = "т",
                    Bund              = new NotBund()        // Значения полей описаны в классе ручного зала
                }
            );
            return task;
        }

        /// <summary>
        /// Выполняет расчет прогноза последствий разлива (разрушения) РОВ по заданным входным параметрам.
        /// </summary>
        /// <param name="task">Задача прогнозирования последствий выброса нескольких емкостей, содержащих АХОВ.</param>
        /// <returns>Задача прогнозирования последствий выброса АХОВ с результатами расчета.</returns>
        public AhovRd90MultiTask ExecuteMultiTask(AhovRd90MultiTask task)
        {
            if (task == null)
            {
                throw new ArgumentNullException("task");
            }

            // As in ExecuteTask, each storage's Mass is converted to tonnes in place and its
            // StorageUnit set to "т"; the module takes every storage as liquid, so a volume is
            // converted with the liquid density. Unlike ExecuteTask, no agent-name check is done.
            foreach (var storage in task.InputData.Storages)
            {
                storage.Mass = GetSubstanceValue(new AhovRd90Task { InputData = new AhovRd90InputData { Storage = storage } });
                storage.StorageUnit = "т";
            }
            AhovRd90Module.Calculate(task, _geoService, _chemicalAgentProvider);

            return task;
        }
        #endregion

        /// <summary>
        /// Возвращает название хранимого вещества.
        /// </summary>
        /// <returns>Название хранимого вещества.</returns>
        public string[] GetChemicalAgentNames()
        {
            // This returns exactly the names that ExecuteTask accepts, since both calls go to the
            // same provider.
            return _chemicalAgentProvider.GetNames();
        }

        /// <summary>
        /// Возвращает характеристки хранимого вещества.
        /// </summary>
        /// <param name="name">Название хранимого вещества.</param>
        /// <returns>Характеристики хранимого вещества.</returns>
        public ChemicalAgent GetChemicalCharacteristics(string name)
        {
            // The result comes straight from the provider. For an unknown name ExecuteTask treats
            // it as null, and this method returns that null to the caller.
            return _chemicalAgentProvider.GetObject(name);
        }

        #region RequiredForcesAndEquipment

        #region Water curtain operation
        /// <summary>
        /// Рассчитывает технические характеристики расчетов необходимых сил и средств по созданию водяной завесы.
        /// </summary>
        /// <param name="inputData">Входные параметры для прогнозирования последствий разлива (разрушения).</param>
        /// <returns>Технические характеристики расчетов необходимых сил и средств по созданию водяной завесы.</returns>
        public WaterCurtainOperation CalculateWaterCurtainOperation(AhovRd90InputData inputData)
        {
            // The null argument is passed in place of a geo service; the water-curtain calculation
            // is given only the input data and the agent provider.
            return RequiredForcesAndEquipmentCalculator.CalculateWaterCurtainOperation(inputData, null,
                _chemicalAgentProvider);
        }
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
        public List<NeutralizationOperation> CalculateNeutralizationOperation(AhovRd90InputData inputData, int timeSinceAccident, int timeToEliminate, VehicleCharacteristics vehicleCharacteristics=null)
        {
            // Times here are whole minutes as ints, whereas PrepareOperationList takes TimeSpan
            // values.
            return RequiredForcesAndEquipmentCalculator.CalculateNeutralizationOperation(inputData, null,
                _chemicalAgentProvider, timeSinceAccident, timeToEliminate, vehicleCharacteristics);
        }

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
        public Operation[] PrepareOperationList(AhovRd90Task task, TimeSpan timeSinceAccident, TimeSpan? timeToEliminate, VehicleCharacteristics vehicleCharacteristics=null)
        {
            // Operations are derived from calculated zones, so a task that has not been executed
            // is rejected. A null task causes NullReferenceException here.
            if (!task.IsResult)
            {
                throw new Exception("Задача прогнозирования последствий выброса АХОВ не содержит результатов расчета.");
            }

            return RequiredForcesAndEquipmentCalculator.PrepareOperationList(task, _chemicalAgentProvider, timeSinceAccident, timeToEliminate, _populationProvider, _geoService, vehicleCharacteristics);
        }
        #endregion
        /// <summary>
        /// Рассчитывает пораженных по категориям НАСЕЛЕНИЯ.
        /// </summary>
        /// <param name="task">Задача прогнозирования последствий выброса АХОВ.</param>
        /// <param name="populationProtectionInfo">Информация об обеспеченности населения средствами защиты.</param>
        public DetailedCasualties EstimateCasualties(AhovRd90Task task, PopulationProtectionInfo populationProtectionInfo = null)
        {
            // Casualties depend on the computed zones, so the task must already hold results, for
            // example from ExecuteTask.
            if (!task.IsResult)
            {
                throw new System.Exception("Задача прогнозирования последствий выброса АХОВ не содержит результатов расчета.");
            }

            return PopulationLossCalculator.Calculate(_populationProvider, _geoService, task, populationProtectionInfo);
        }

        /// <summary> 
        /// Расчитывает время подхода облака ЗВ.
        /// </summary>
        public TimeSpan? GetCloudArrivalTime(GeoPoint point, AhovRd90Task task)
        {
            // This is the only operation that computes missing results on demand; the casualty and
            // operation methods throw instead. The calculation mutates the task passed in, and
            // Mass is first converted to tonnes as in ExecuteTask.
            if (!task.IsResult)
            {
                task.InputData.Storage.Mass = GetSubstanceValue(task);
                task.InputData.Storage.StorageUnit = "т";
                AhovRd90Module.Calculate(task, _geoService, _chemicalAgentProvider);
            }

            return CloudArrivalTimeCalculator.Calculate(point, task);
        }
        /// <summary> 
        /// Рассчитывает количество пораженных по категориям населения.
        /// </summary>
        public AccidentZonePopulation[] EstimateAccidentZonePopulation(AhovRd90Task task, bool isPopulationInformed, PopulationProtectionInfo populationProtectionInfo = null)
        {
            // Same precondition as EstimateCasualties: the task must already carry calculation
            // results.
            if (!task.IsResult)
            {
                throw new System.Exception("Задача прогнозирования последствий выброса АХОВ не содержит результатов расчета.");
            }

            return PopulationLossCalculator.CalculateAffectedPeople(_geoService, task, isPopulationInformed, populationProtectionInfo).ToArray();
        }
    }
}
