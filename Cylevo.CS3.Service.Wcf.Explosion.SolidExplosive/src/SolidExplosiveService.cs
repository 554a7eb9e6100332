/*
 * Exposes the solid-explosive damage-zone calculation as a WCF contract with two operations. The
 * implementation builds a geo service and a chemical-agent provider from configuration in its
 * constructor, and both operations then use them. ExecuteTask fills in a missing Epsilon from the
 * task settings before handing the task to SolidExplosiveModule.Calculate. GetRequiredForces
 * passes its input and the geo service straight to the explosion forces calculator.
 */
using System;
using System.ServiceModel;
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Engine.Explosion;
using Cylevo.CS3.Engine.Explosion.SolidExplosive;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.Common.Helpers;
using Cylevo.CS3.Model.Explosion;
using Cylevo.CS3.Model.Explosion.SolidExplosive;

namespace Cylevo.CS3.Service.Wcf.Explosion.SolidExplosive
{
    /// <summary>
    /// Сервис расчета зон поражения при взрыве конденсированных взрывчатых веществ.
    /// </summary>
    [ServiceContract]
    public interface ISolidExplosiveService
    {
        /// <summary>
        /// Выполнение задачи.
        /// </summary>
        /// <param name="task">Задача.</param>
        [OperationContract]
        SolidExplosiveTask ExecuteTask(SolidExplosiveTask task);

        /// <summary>
        /// Получение требуемых сил и средств.
        /// </summary>
        [OperationContract]
        [ServiceKnownType(typeof (SolidExplosiveInputData))]
        RequiredForce GetRequiredForces(ForcesAndEquipmentInputData forcesInputData);
    }

    public class SolidExplosiveService : ISolidExplosiveService
    {
        private readonly IGeoService _geoService;
        private readonly IObjectProvider<ChemicalAgent> _chemicalAgentProvider;

        /// <summary>
        /// Both providers are read from configuration at construction, so settings must already be
        /// loaded when an instance is created. A configuration error therefore surfaces from the
        /// constructor.
        /// </summary>
        public SolidExplosiveService()
        {
            _geoService = Cylevo.CS3.Engine.Common.Helpers.ProviderHelpers.GeoServiceFromConfig();

            var taskSettings = CommonSettings.Instance.TaskSettings.SolidExplosionTask;
            // The agent provider type and its init string come from the SolidExplosionTask
            // settings and are created by reflection through ProviderHelper.
            _chemicalAgentProvider = (IObjectProvider<ChemicalAgent>)
                ProviderHelper.Create(taskSettings.AgentProviderType, taskSettings.AgentProviderInitString);
        }

        public SolidExplosiveTask ExecuteTask(SolidExplosiveTask task)
        {
            // A null task fails immediately with ArgumentNullException, before any settings are
            // read.
            if (task == null) throw new ArgumentNullException("task");

            // Доля массы ВВ, не участвующая во взрыве, не задана - берется из настроек задачи.
            if (double.IsNaN(task.InputData.Epsilon))
            {
                // Only NaN triggers the default. Any other value, including 0, is kept as the
                // caller sent it.
                task.InputData.Epsilon = CommonSettings.Instance.TaskSettings.SolidExplosionTask.Epsilon;
            }

            SolidExplosiveModule.Calculate(task, _geoService, _chemicalAgentProvider);

            // Returns the same instance that was passed in. Whatever Calculate stored in it is
            // what the caller receives.
            return task;
        }

        public RequiredForce GetRequiredForces(ForcesAndEquipmentInputData forcesInputData)
        {
            // The input may be a SolidExplosiveInputData because of the ServiceKnownType on the
            // contract.
            return ExplosionRequiredForcesCalculator.Calculate(forcesInputData, _geoService);
        }
    }
}
