/*
 * Exposes BLEVE damage-zone calculation as a WCF service. The constructor builds two dependencies
 * that every call shares: a geo service read from configuration, and a chemical-agent provider
 * created from the type name and init string in Settings. ExecuteTask may fill in the safety-valve
 * pressure from engine configuration and then hands the task to BleveModule. The agent lookups
 * pass straight through to the provider, and required forces go to
 * ExplosionRequiredForcesCalculator.
 */
using System;
using System.ServiceModel;
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Engine.Explosion;
using Cylevo.CS3.Engine.Explosion.Bleve;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.Common.Helpers;
using Cylevo.CS3.Model.Explosion;
using Cylevo.CS3.Model.Explosion.Bleve;
using Cylevo.CS3.Service.Wcf.Explosion.Bleve.Properties;

namespace Cylevo.CS3.Service.Wcf.Explosion.Bleve
{
    /// <summary>
    /// Сервис расчета зон поражения на основе модели BLEVE.
    /// </summary>
    [ServiceContract]
    public interface IBleveService
    {
        /// <summary>
        /// Создание задачи по умолчанию.
        /// </summary>
        [OperationContract]
        BleveTask CreateTask();

        /// <summary>
        /// Выполнение задачи.
        /// </summary>
        /// <param name="task">Задача.</param>
        [OperationContract]
        BleveTask ExecuteTask(BleveTask task);

        /// <summary>
        /// Получение списка наименований хим. соединений для которых числятся характеристики в базе данных.
        /// </summary>
        [OperationContract]
        string[] GetChemicalAgentNames();

        /// <summary>
        /// Получение характеристик ХВ.
        /// </summary>
        [OperationContract]
        ChemicalAgent GetChemicalCharacteristics(string name);

        /// <summary>
        /// Получение требуемых сил и средств.
        /// </summary>
        [OperationContract]
        [ServiceKnownType(typeof (BleveInputData))]
        RequiredForce GetRequiredForces(ForcesAndEquipmentInputData forcesInputData);
    }

    public class BleveService : IBleveService
    {
        private readonly IGeoService _geoService;
        private readonly IObjectProvider<ChemicalAgent> _chemicalAgentProvider;

        public BleveService()
        {
            _geoService = Cylevo.CS3.Engine.Common.Helpers.ProviderHelpers.GeoServiceFromConfig();
            // ProviderHelper.Create works from the configured type name and init string. The
            // explicit cast throws InvalidCastException if the created object is not an
            // IObjectProvider<ChemicalAgent>.
            _chemicalAgentProvider = (IObjectProvider<ChemicalAgent>)
                ProviderHelper.Create(
                    Settings.Default.ChemicalAgentProviderType,
                    Settings.Default.ChemicalAgentProviderInitString);
        }

        public BleveTask CreateTask()
        {
            var task = new BleveTask();

            // SafetyValvePresure is given a number here, so a task built by CreateTask skips the
            // configuration lookup in ExecuteTask. That lookup only runs if the caller resets the
            // pressure to NaN.
            task.InputData = new BleveInputData
            {
                ChemicalAgentName = "Пропан",
                AtmosphericPressure = 101000,
                IsSafetyValve = false,
                Mass = 1000,
                SafetyValvePresure = 150000,
                Temperature = 350,
                Longitude = 39.849,
                Latitude = 57.636,
                InputCoordSystemCode = 4326,
                MaxCalculationRadius = 5000,
                CalculationRadiusStep = 0.01
            };

            return task;
        }

        public BleveTask ExecuteTask(BleveTask task)
        {
            if (task == null) throw new ArgumentNullException("task");

            // NaN marks the pressure as unset by the caller. In that case the value comes from the
            // engine settings section "Взрыв".
            if (double.IsNaN(task.InputData.SafetyValvePresure))
            {
                var te = EngineTaskElement.FromConfiguration("Взрыв");

                // Without that settings section the calculation stops with an exception instead of
                // running without a valve.
                if (te == null)
                    throw new NullReferenceException(
                        "Отсутствуют настройки для модуля определения зон взрыва.");

                double svp = double.NaN;

                // Any failure while reading or parsing the setting is logged only as a trace
                // warning and leaves svp at NaN. An empty or missing value also leaves svp at NaN,
                // but without a warning.
                try
                {
                    string v = te.GetSettingValue("SafetyValvePresure");
                    if (!string.IsNullOrEmpty(v)) svp = double.Parse(v);
                }
                catch
                {
                    System.Diagnostics.Trace.TraceWarning("В настройках задачи не указано значение давления " +
                                              "предохранительного клапана.");
                }

                // Suppose the setting parses to 150000: IsSafetyValve becomes true and the
                // pressure becomes 150000. If it is empty, IsSafetyValve becomes false and the
                // pressure stays NaN.
                if (!double.IsNaN(svp))
                {
                    task.InputData.IsSafetyValve = true;
                    task.InputData.SafetyValvePresure = svp;
                }
                else
                    task.InputData.IsSafetyValve = false;
            }

            // The same instance given to BleveModule.Calculate is returned, so the caller receives
            // whatever Calculate leaves on it.
            BleveModule.Calculate(task, _geoService, _chemicalAgentProvider);

            return task;
        }

        public string[] GetChemicalAgentNames()
        {
            return _chemicalAgentProvider.GetNames();
        }

        public ChemicalAgent GetChemicalCharacteristics(string name)
        {
            return _chemicalAgentProvider.GetObject(name);
        }

        public RequiredForce GetRequiredForces(ForcesAndEquipmentInputData forcesInputData)
        {
            return ExplosionRequiredForcesCalculator.Calculate(forcesInputData, _geoService);
        }
    }
}
