/*
 * Implements the pool fire contract by building four providers from configuration once in the
 * constructor and handing them to the engine module on each execution. ExecuteTask first converts
 * the spilled amount to kilograms through GetSubstanceValue, which may need the fuel density, then
 * marks the unit as kg and passes the task to PoolFireModule.Calculate. The same task instance is
 * returned, so results must be carried on it. The lookup methods delegate directly to the fuel
 * provider or the required forces calculator.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Engine.Common.Helpers;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Engine.Fire;
using Cylevo.CS3.Engine.Fire.PoolFire;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.Common.Helpers;
using Cylevo.CS3.Model.Fire;
using Cylevo.CS3.Model.Fire.PoolFire;
using Cylevo.CS3.Model.Operations;

namespace Cylevo.CS3.Service.Wcf.Fire.PoolFire
{
    public class PoolFireService : IPoolFireService
    {
        #region Private fields

        /// <summary>
        /// Сервис для получения картографической информации.
        /// </summary>
        private readonly IGeoService _geoService;

        /// <summary>
        /// Провайдер данных по горючим.
        /// </summary>
        private readonly IObjectProvider<Fuel> _fuelProvider;

        /// <summary>
        /// Провайдер данных по материалам.
        /// </summary>
        private readonly IObjectProvider<MaterialCharacteristics> _materialProvider;

        /// <summary>
        /// Поставщик поражающих факторов на человека.
        /// </summary>
        private readonly IPeopleDamageProvider _peopleDamageProvider;

        #endregion

        /// <summary>
        /// Конструктор класса по умолчанию.
        /// </summary>
        public PoolFireService()
        {
            // Объявляем провайдер данных геоинформационной базы
            _geoService = ProviderHelpers.GeoServiceFromConfig();

            // Объявляем провайдеры данных
            var taskSettings = CommonSettings.Instance.TaskSettings.PoolFireTask;
            // Provider types and init strings come from the pool fire task settings; an object
            // that doesn't implement the expected interface makes the cast throw
            // InvalidCastException.
            _fuelProvider = (IObjectProvider<Fuel>)ProviderHelper.Create(taskSettings.FuelProviderType, taskSettings.FuelProviderInitString);
            // Unlike the fuel provider, the material and damage providers get a null init string.
            _materialProvider = (IObjectProvider<MaterialCharacteristics>)ProviderHelper.Create(taskSettings.MaterialProviderType, null);

            // Объявляем поставщика поражающих факторов
            _peopleDamageProvider = (IPeopleDamageProvider)ProviderHelper.Create(taskSettings.PeopleDamageProviderType, null);
        }

        #region IPoolFireService Members

        /// <summary>
        /// Создать задачу инстанцированием по умолчанию.
        /// </summary>
        public PoolFireTask CreateTask()
        {
            // Defaults give a 25 strait area at longitude 39.849, latitude 57.636 in coordinate
            // system code 4326 (WGS 84); UnitName isn't set here, so if the client leaves it
            // empty, Mass is taken as kilograms.
            var task = new PoolFireTask
                {
                    InputData = new PoolFireInputData
                        {
                            FuelName = "Бензин",
                            StraitArea = 25,
                            AmbientAirDensity = 1.2,
                            Longitude = 39.849,
                            Latitude = 57.636,
                            InputCoordSystemCode = 4326,
                            MaxCalculationRadius = 5000,
                            CalculationRadiusStep = 0.1,
                            Fuels = new ObservableCollection<string>(_fuelProvider.GetNames())
                        }
                };

            // Sets the wind speed on the weather object the input data already holds.
            task.InputData.Weather.Wind.Speed = 1.0;

            return task;
        }

        /// <summary>
        /// Выполнить задачу.
        /// </summary>
        public PoolFireTask ExecuteTask(PoolFireTask task)
        {
            if (task == null)
                throw new ArgumentNullException("task");
            
            // Вычисляем массу
            task.InputData.Mass = GetSubstanceValue(task.InputData);
            // The unit is overwritten only after conversion, so running the returned task again
            // reuses the kilogram Mass: 2 t becomes 2000 kg and stays 2000 on a second call.
            task.InputData.UnitName = "кг";

            PoolFireModule.Calculate(task, 
                _geoService, 
                _fuelProvider, 
                _materialProvider, 
                _peopleDamageProvider);

            return task;
        }

        public string[] GetFuelNames()
        {
            return _fuelProvider.GetNames();
        }

        public Fuel GetFuel(string name)
        {
            return _fuelProvider.GetObject(name);
        }

        public IList<Operation> GetRequiredForces(int medicalLoss, double straitArea, double safeRadius)
        {
            return RequiredForcesCalculator.Calculate(medicalLoss, straitArea, safeRadius);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Получить массу разлитого вещества (в кг) по заданным едениц измерения.
        /// </summary>
        /// <param name="inputData">Входные данные.</param>
        private double GetSubstanceValue(PoolFireInputData inputData)
        {
            // Mass holds a count in UnitName's unit, not necessarily kilograms.
            var result = inputData.Mass;

            // A null or empty unit means kilograms and skips the fuel lookup.
            if (String.IsNullOrEmpty(inputData.UnitName))
                return result;

            // The fuel is looked up for every non-empty unit, though only cistern and cubic metre
            // cases use its density.
            var fuel = _fuelProvider.GetObject(inputData.FuelName);
            // ToLower makes matching case-insensitive, so "Тонн" matches "тонн".
            switch (inputData.UnitName.ToLower())
            {
                // Цистерна
                case "цистерна":
                case "цистерн":
                    var cisternVolume = CommonSettings.Instance.TaskSettings.PoolFireTask.CisternVolume;
                    // With CisternVolume 50 and density 750, 2 cisterns give 2 * 50 * 750 = 75000.
                    result = result * cisternVolume * fuel.Density;
                    // C# forbids falling through, so goto jumps to the kilogram case, which only
                    // breaks.
                    goto case "килограмм";  // кг

                // Тонна (метрическая)
                case "тонн":
                case "т":
                    // For example, 3 t becomes 3000 kg.
                    result *= 1000;
                    goto case "килограмм";  // кг

                    // Кубометр
                case "м3":
                case "куб. м":
                    // For example, 10 m3 at density 800 gives 8000 kg.
                    result *= fuel.Density;
                    goto case "килограмм";  // кг

                // Any other unit throws with "Unit" as the parameter name; the caller hasn't yet
                // assigned Mass or UnitName, so the task keeps its input values.
                default:
                    throw new ArgumentOutOfRangeException("Unit",
                        string.Format("Неизвестное наименование едениц измерения {0}.", inputData.UnitName));

                // Килограмм
                case "килограмм":   
                case "кг":
                    // Kilograms pass through unchanged, which is also where every other case ends.
                    break;
            }

            return result;
        }

        #endregion
    }
}
