/*
 * Runs forecast tasks received over REST or SOAP. For every task, settings are loaded first: from
 * a file mapped to a request header or the client IP, otherwise from the region containing the
 * task's location. The geo service is then created and the work is dispatched by the task's
 * runtime type. Freshet and forest-fire tasks go through their own services and also compute
 * required forces, while other tasks call their ExecuteTask extensions. The task object itself
 * carries the results back. Every public operation adds CORS headers, and GetOptions answers
 * preflight requests.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Engine.Common.Helpers;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.Common.Helpers;
using Cylevo.CS3.Model.Operations;
using Cylevo.CS3.Service.Wcf.AhovRd90;
using Cylevo.CS3.Service.Wcf.Explosion.Bleve;
using Cylevo.CS3.Service.Wcf.Fire.PoolFire;
using Cylevo.CS3.Service.Wcf.Flood.Freshet;
using Cylevo.CS3.Service.Wcf.ForestFire;
using Cylevo.CS3.Service.Wcf.Jallavel.Model;
using Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks;
using Cylevo.CS3.Service.Wcf.WaterSourcePollution;
using Cylevo.CS3.Service.Web.HeliosHost.Extensions;
using Cylevo.InterMap.Geometry;
using Task = Cylevo.CS3.Service.Wcf.Jallavel.Model.Tasks.Task;

namespace Cylevo.CS3.Service.Web.HeliosHost
{
    using Common = Cylevo.CS3.Service.Web.HeliosHost.Extensions.Common;

    /// <summary>
    /// Служба выполнения прогнозных задач (REST и SOAP).
    /// </summary>
    public class Service : ITaskOperationsContract
    {
        /// <summary>
        /// Заголовок запроса, по значению которого выбирается файл настроек (секция CS3ConfigurationMappings)
        /// </summary>
        public const string CONFIGURATION_HEADER = "X-CS3-Configuration";

        /// <summary>
        /// Переменная окружения, отключающая автоматический выбор файла настроек по району задачи
        /// </summary>
        public const string DISABLE_AUTOCONFIG = "DISABLE_AUTOCONFIG";

        /// <summary>
        /// Синхронное выполнение задачи
        /// </summary>
        public Task Execute(Task task)
        {
            // CORS headers are added before any check, so error responses carry them too.
            AddCorsHeaders();
            if (task == null)
            {
                throw new ArgumentNullException(nameof(task), "Задача не задана.");
            }

            Trace.WriteLine($"Получена задача {task.GetType().Name} (Id={task.Id}, '{task.Title}').");
            try
            {
                // Settings must be loaded before the geo service is created, so the service is
                // built with the settings chosen for this task.
                LoadSettings(task);
                var geoService = ProviderHelpers.GeoServiceFromConfig();
                // Dispatches on the runtime type. Most tasks take the geo service; freshet tasks
                // go through their own service without it.
                switch (task)
                {
                    case AhovRdTask ahovRdTask:
                        ahovRdTask.ExecuteTask(geoService);
                        break;
                    case OilSpillageTask oilSpillageTask:
                        oilSpillageTask.ExecuteTask(geoService);
                        break;
                    case BleveTask bleveTask:
                        bleveTask.ExecuteTask(geoService);
                        break;
                    case BlastTask blastTask:
                        blastTask.ExecuteTask(geoService);
                        break;
                    case PoolFireTask poolFireTask:
                        poolFireTask.ExecuteTask(geoService);
                        break;
                    case DamBreakTask damBreakTask:
                        damBreakTask.ExecuteTask(geoService);
                        break;
                    case WaterPollutionTask waterPollutionTask:
                        waterPollutionTask.ExecuteTask(geoService);
                        break;
                    case FreshetTask freshetTask:
                        ExecuteFreshetTask(freshetTask);
                        break;
                    case ForestFireTask forestFireTask:
                        ExecuteForestFireTask(forestFireTask, geoService);
                        break;
                    default:
                        // An unknown task type reaches the catch below like any other failure, so
                        // it is logged and rethrown.
                        throw new NotSupportedException($"Задачи типа '{task.GetType().Name}' не поддерживаются.");
                }
            }
            catch (Exception e)
            {
                Trace.TraceError($"Ошибка выполнения задачи {task.GetType().Name} (Id={task.Id}): {e.Message}");
                // A bare throw rethrows the original exception with its stack. Settings errors
                // from LoadSettings reach the caller this way as well.
                throw;
            }

            return task;
        }

        /// <summary>
        /// Для реализации CORS
        /// </summary>
        public void GetOptions()
        {
            AddCorsHeaders();
            var response = WebOperationContext.Current?.OutgoingResponse;
            if (response != null)
            {
                response.Headers.Add("Access-Control-Allow-Methods", "POST, GET, OPTIONS");
                // Listing the configuration header lets browsers send X-CS3-Configuration on
                // cross-origin requests.
                response.Headers.Add("Access-Control-Allow-Headers", "Content-Type, " + CONFIGURATION_HEADER);
            }
        }

        /// <summary>
        /// Получение списка веществ для указанной задачи (Например, AhovRdTask)
        /// </summary>
        public string[] GetSubstances(string taskType)
        {
            AddCorsHeaders();
            // Only a mapped file is loaded here. With no mapping, the current settings are used
            // unchanged, since there is no task location for auto-selection.
            var fileName = GetMappedConfigurationFileName();
            if (fileName != null && !CommonSettings.FromXml(fileName))
            {
                throw new Exception($"Не удалось загрузить настройки из файла '{fileName}'.");
            }

            // The match against type names is exact and case-sensitive. For example, "BlastTask"
            // and "SolidExplosiveTask" both read the agent provider named in the
            // SolidExplosionTask settings.
            switch (taskType)
            {
                case nameof(AhovRdTask):
                    return Common.CreateService<IAhovRd90Service>(typeof(AhovRd90Service)).GetChemicalAgentNames();
                case nameof(BleveTask):
                case nameof(BleveExplosiveTask):
                    return Common.CreateService<IBleveService>(typeof(BleveService)).GetChemicalAgentNames();
                case nameof(BlastTask):
                case nameof(SolidExplosiveTask):
                    var solidExplosionTask = CommonSettings.Instance.TaskSettings.SolidExplosionTask;
                    return ((IObjectProvider<object>)ProviderHelper.Create(solidExplosionTask.AgentProviderType, solidExplosionTask.AgentProviderInitString)).GetNames();
                case nameof(PoolFireTask):
                case nameof(PoolFireTaskDecree404):
                    return Common.CreateService<IPoolFireService>(typeof(PoolFireService)).GetFuelNames();
                case nameof(WaterPollutionTask):
                    return Common.CreateService<IWaterSourcePollutionService>(typeof(WaterSourcePollutionService)).GetChemicalAgentNames();
                default:
                    throw new ArgumentException($"Для задачи '{taskType}' нет справочника веществ.", nameof(taskType));
            }
        }

        /// <summary>
        /// Выполнение задачи "Прогноз подъемов уровня воды".
        /// </summary>
        private static void ExecuteFreshetTask(FreshetTask heliosTask)
        {
            Trace.WriteLine("-------------- Запуск расчета зоны затопления при подъеме уровня воды -----------------.");
            var internalTask = heliosTask.ToInternalTask();
            var service = Common.CreateService<IFreshetService>(typeof(FreshetService));
            // The task Id is passed as a string alongside the converted internal task.
            internalTask = service.ExecuteFreshetZoneTask(internalTask, heliosTask.Id.ToString());

            Model.Flood.Freshet.RequiredForce forces = null;
            if (internalTask.IsResult)
            {
                Trace.TraceInformation("Расчет СИС для эвакуации населения из зоны затопления.");
                // Forces are computed only when the calculation produced a result, and empty
                // arrays are passed for both transport lists.
                forces = service.GetRequiredForces(internalTask.Result.FloodZoneWkt, internalTask.Result.CoordSystemCode, new TransportType[] { }, new TransportType[] { });
            }

            // When there is no result, UpdateResult receives null forces.
            heliosTask.UpdateResult(internalTask, forces);
            Trace.WriteLine("-------------- Окончание расчета зоны затопления при подъеме уровня воды -----------------.");
        }

        /// <summary>
        /// Выполнение задачи "Лесной пожар".
        /// </summary>
        private static void ExecuteForestFireTask(ForestFireTask heliosTask, IGeoService geoService)
        {
            Trace.WriteLine("-------------- Запуск расчета лесного пожара -----------------.");
            var internalTask = heliosTask.ToInternalTask();
            var service = Common.CreateService<IForestFireService>(typeof(ForestFireService));
            internalTask = service.ExecuteTask(internalTask);

            // The last zone is taken as the fire zone. An empty zone list would make Last throw
            // InvalidOperationException.
            var fireZone = internalTask.Result.Zones.Last();
            // Only the first weather entry's fire hazard is consulted, and forces are computed
            // only when it has a value.
            var fireHazard = internalTask.InputData.Weathers.First().FireHazard;
            Model.ForestFire.ForestFireRequiredForces forces = null;
            if (fireHazard.HasValue)
            {
                Trace.TraceInformation("Расчет СИС для тушения лесного пожара.");
                forces = service.CalculateRequiredForcesAndEquipment(fireHazard.Value, internalTask.InputData.FireType, heliosTask.Weather.WindSpeed, fireZone.Area);
            }

            heliosTask.UpdateResult(internalTask, forces);
            // Population in the zone is estimated at the task's prediction time from the fire
            // zone's WKT and coordinate system.
            heliosTask.Results.PopulationLoss = service.EstimateAccidentZonePopulation(fireZone.Wkt, fireZone.CoordSystemCode, heliosTask.PredictionDateTime);
            Trace.WriteLine("-------------- Окончание расчета лесного пожара -----------------.");
        }

        /// <summary>
        /// Загрузка настроек для задачи: по сопоставлению заголовка или IP-адреса клиента, иначе (если
        /// не задано DISABLE_AUTOCONFIG=true) по району, в который попадает задача.
        /// </summary>
        private static void LoadSettings(Task task)
        {
            // A mapped file takes precedence over region auto-selection. If it fails to load, the
            // task stops with an exception.
            var fileName = GetMappedConfigurationFileName();
            if (fileName != null)
            {
                Trace.TraceInformation($"Загрузка настроек из сопоставленного файла '{fileName}'.");
                if (!CommonSettings.FromXml(fileName))
                {
                    throw new Exception($"Не удалось загрузить настройки из файла '{fileName}'.");
                }
            }
            else if (!string.Equals(Environment.GetEnvironmentVariable(DISABLE_AUTOCONFIG), "true", StringComparison.OrdinalIgnoreCase))
            {
                // Auto-selection runs unless DISABLE_AUTOCONFIG equals "true" ignoring case. For
                // example, "TRUE" disables it, while "1" does not.
                CS3ConfigurationHelper.SetCSConfiguration(GetTaskPrimitive(task));
            }

            // Whatever path was taken, a task never runs without settings loaded.
            if (CommonSettings.Instance == null)
            {
                throw new Exception("Настройки расчетов (Cylevo.Configuration) не загружены.");
            }
        }

        /// <summary>
        /// Файл настроек, сопоставленный заголовку запроса или IP-адресу клиента (null, если нет).
        /// </summary>
        private static string GetMappedConfigurationFileName()
        {
            var mappings = CS3ConfigurationMappings.Instance;
            // Without a mappings section, or outside a WCF operation, there is nothing to map, so
            // the method returns null.
            if (mappings == null || OperationContext.Current == null)
            {
                return null;
            }

            string fileName = null;
            // WebOperationContext is null for SOAP calls, which leaves the header null and skips
            // the header lookup.
            var header = WebOperationContext.Current?.IncomingRequest.Headers[CONFIGURATION_HEADER];
            if (!string.IsNullOrEmpty(header))
            {
                fileName = mappings.GetConfigurationFileNameByHeader(header);
            }

            // The client IP is tried when there is no header or the header had no mapping.
            if (fileName == null && OperationContext.Current.IncomingMessageProperties.TryGetValue(RemoteEndpointMessageProperty.Name, out var property))
            {
                fileName = mappings.GetConfigurationFileNameByIP(((RemoteEndpointMessageProperty)property).Address);
            }

            return fileName;
        }

        /// <summary>
        /// Место задачи (WGS 84) для выбора района расчета.
        /// </summary>
        private static Primitive GetTaskPrimitive(Task task)
        {
            switch (task)
            {
                case AhovRdTask t:
                    // Points are built as (longitude, latitude), that is x then y, with the
                    // coordinates narrowed to float.
                    return PrimitiveFactory.Point((float)t.ChemicalStorage.Longitude, (float)t.ChemicalStorage.Latitude);
                case OilSpillageTask t:
                    return PrimitiveFactory.Point((float)t.Longitude, (float)t.Latitude);
                case BlastTask t:
                    return PrimitiveFactory.Point((float)t.Longitude, (float)t.Latitude);
                case PoolFireTask t:
                    return PrimitiveFactory.Point((float)t.Longitude, (float)t.Latitude);
                case WaterPollutionTask t:
                    return PrimitiveFactory.Point((float)t.Longitude, (float)t.Latitude);
                // A dam-break task without dam characteristics falls through to the default
                // branch.
                case DamBreakTask t when t.DamCharacteristics != null:
                    return PrimitiveFactory.Point((float)t.DamCharacteristics.Longitude, (float)t.DamCharacteristics.Latitude);
                // The first gauging station stands for the whole freshet task. A missing or empty
                // collection falls through to the default branch.
                case FreshetTask t when t.GaugingStationCollection != null && t.GaugingStationCollection.Any():
                    var station = t.GaugingStationCollection.First();
                    return PrimitiveFactory.Point((float)station.Longitude, (float)station.Latitude);
                case ForestFireTask t:
                    return Primitive.FromWkt(t.FireGeometryWKT, 4326);
                default:
                    // This exception propagates through LoadSettings into Execute's catch, so the
                    // task fails when its region cannot be determined.
                    throw new ArgumentException($"Не удалось определить район расчета задачи {task.GetType().Name}.");
            }
        }

        /// <summary>
        /// Разрешение запросов с других источников (CORS)
        /// </summary>
        private static void AddCorsHeaders()
        {
            // Adds a wildcard origin. Outside a web context, the null-conditional makes this a
            // no-op.
            WebOperationContext.Current?.OutgoingResponse.Headers.Add("Access-Control-Allow-Origin", "*");
        }
    }
}
