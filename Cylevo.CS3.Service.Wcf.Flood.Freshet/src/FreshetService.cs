/*
 * Exposes flood forecasting as a WCF service: it builds sample task models, runs the flood
 * calculations, lists channel roughness names, reports flooding depth at a point and estimates the
 * forces needed. The constructor gets the geo, relief and population services from configuration
 * and creates a roughness provider from a configured type name. These instances are kept for the
 * object's lifetime and passed into FreshetModule or FreshetRequiredForces on each call. The
 * calculation coordinate system comes from the relief service when there is one, otherwise from
 * the common default, and only GetRequiredForces uses it.
 */
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Configurations.Tasks;
using Cylevo.CS3.Engine.Common.Helpers;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Engine.Flood.Freshet;
using Cylevo.CS3.Model.Common.Helpers;
using Cylevo.CS3.Model.Flood.Freshet;
using Cylevo.CS3.Model.Operations;
using System;

namespace Cylevo.CS3.Service.Wcf.Flood.Freshet
{
    public class FreshetService : IFreshetService
    {
        private const string TaskName = "Подтопление";
        private const string CommonSettingsSectionName = "Cylevo.Configuration";

        /// <summary>
        /// Passed to every FreshetModule and FreshetRequiredForces call, so the geometry for all
        /// operations goes through this one instance.
        /// </summary>
        private readonly IGeoService _geoService;
        private readonly IRoughnessFactorProvider _roughnessFactorProvider;
        /// <summary>
        /// May be null after construction, as the constructor checks. It is still passed as is to
        /// both CalculateAsync overloads.
        /// </summary>
        private readonly IReliefService _reliefService;
        private readonly IPopulationProvider _populationProvider;
        /// <summary>
        /// The coordinate system in which the calculation is done, as opposed to the system of the
        /// input geometry. It stays null only if neither the relief service nor the common default
        /// supplies a value, and GetRequiredForces then refuses to run.
        /// </summary>
        private int? _coordSystemId;
        private FreshetTaskElement _taskSettings;

        /// <summary>
        /// All dependencies are resolved here once, so a configuration error shows up when the
        /// service object is created, not on the first call.
        /// </summary>
        public FreshetService()
        {
            this._geoService = ProviderHelpers.GeoServiceFromConfig();
            
            this._reliefService = ProviderHelpers.ReliefServiceFromConfig();
            // The relief service's own coordinate system wins, so distances are computed in the
            // same system as the relief data it serves.
            if (this._reliefService != null)
            {
                this._coordSystemId = this._reliefService.CoordSystemCode;
            }
            else
            {
                // Fallback when no relief service is configured, taken from the shared
                // configuration singleton.
                this._coordSystemId = CommonSettings.Instance.DefaultCS;
            }
            
            this._populationProvider = ProviderHelpers.PopulationProviderFromConfig();
            // The provider type comes from the FreshetTask configuration section and is created
            // with a null second argument. If the created object does not implement
            // IRoughnessFactorProvider, this cast throws InvalidCastException and the service
            // cannot be built.
            this._roughnessFactorProvider = (IRoughnessFactorProvider) ProviderHelper.Create(CommonSettings.Instance.TaskSettings.FreshetTask.RoughnessProviderType, null);
        }

        /// <summary>
        /// Создает модель задачи.
        /// </summary>
        /// <returns>Задача на прогнозирование зоны затопления.</returns>
        public FreshetTask CreateTask()
        {
            // Returns a fresh, filled-in sample task in WGS 84 (code 4326) with four gauges.
            // Callers can edit it and send it back to ExecuteTask instead of building the input
            // from scratch.
            return new FreshetTask()
            {
                InputData = new FreshetInputData
                {
                    CoordSystemCode = 4326,
                    FlowRateInFirstWaterGauge = 25,
                    FormValleysFactor = 1,
                    MaximumDailyPrecipitation = 50,
                    MaximumFlowRateInFirstWaterGauge = 30,
                    RainwaterIrrigatedFactor = 0.5,
                    RoughnessFactorName = "Прямолинейные русла канализированных рек в плотных грунтах с тонким слоем илистых отложений",
                    WaveTailLagTimeInFirstWaterGauge = 0,

                    WaterGauges =
                    {
                        new WaterGauge()
                        {
                            // Every gauge repeats the coordinate system code of the input data, so
                            // each point carries its own system.
                            CoordSystemCode = 4326,
                            FlowDepth = 5,
                            FlowSpeed = 0.1,
                            FlowWidth = 70,
                            Latitude = 57.9575,
                            Longitude = 39.3093,
                            CatchmentArea = 20,
                            Code = "0",
                            WaterLevel = 80
                        },
                        new WaterGauge()
                        {
                            CoordSystemCode = 4326,
                            FlowDepth = 6,
                            FlowSpeed = 0.1,
                            FlowWidth = 80,
                            Latitude = 57.9281,
                            Longitude = 39.4092,
                            CatchmentArea = 20,
                            Code = "1",
                            WaterLevel = 80
                        },
                        new WaterGauge()
                        {
                            CoordSystemCode = 4326,
                            FlowDepth = 7,
                            FlowSpeed = 0.1,
                            FlowWidth = 60,
                            Latitude = 57.8491,
                            Longitude = 39.5739,
                            CatchmentArea = 20,
                            Code = "2",
                            WaterLevel = 80
                        },
                        new WaterGauge()
                        {
                            CoordSystemCode = 4326,
                            FlowDepth = 5,
                            FlowSpeed = 0.1,
                            FlowWidth = 100,
                            Latitude = 57.7439,
                            Longitude = 39.7781,
                            CatchmentArea = 20,
                            Code = "1",
                            WaterLevel = 80
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Выполняет прогноз зоны затопления.
        /// </summary>
        /// <param name="task">Данные и результаты задачи.</param>
        public FreshetTask ExecuteTask(FreshetTask task)
        {
            // Rejects a null task before any work is done.
            if (task == null) { throw new ArgumentNullException("task"); }
            // Wait blocks the request thread until the asynchronous calculation ends. The results
            // are therefore in the task object when it is returned, and a failure surfaces as an
            // AggregateException.
            FreshetModule.CalculateAsync(task, this._roughnessFactorProvider, this._geoService, this._reliefService).Wait();
            return task;
        }

        /// <summary>
        /// Создает модель задачи.
        /// </summary>
        /// <returns>Задача на прогнозирование зоны затопления.</returns>
        public FreshetZoneTask CreateFreshetZoneTask()
        {
            // Sample zone task with four named measuring points in code 4326, all at water level
            // 87. Their coordinates match the gauges in CreateTask.
            return new FreshetZoneTask()
            {
                InputData = new FreshetZoneInputData
                {
                    CoordSystemCode = 4326,

                    MeasuringPoints =
                    {
                        new FreshetMeasuringPoint()
                        {
                            // The names are numbered one to four, so the sample points stay
                            // distinct.
                            Name="Точка 1",
                            CoordSystemCode = 4326,
                            Latitude = 57.9575,
                            Longitude = 39.3093,
                            WaterLevel = 87
                        },
                        new FreshetMeasuringPoint()
                        {
                            Name="Точка 2",
                            CoordSystemCode = 4326,
                            Latitude = 57.9281,
                            Longitude = 39.4092,
                            WaterLevel = 87
                        },
                        new FreshetMeasuringPoint()
                        {
                            Name="Точка 3",
                            CoordSystemCode = 4326,
                            Latitude = 57.8491,
                            Longitude = 39.5739,
                            WaterLevel = 87
                        },
                        new FreshetMeasuringPoint()
                        {
                            Name="Точка 4",
                            CoordSystemCode = 4326,
                            Latitude = 57.7439,
                            Longitude = 39.7781,
                            WaterLevel = 87
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Выполняет прогноз зоны затопления.
        /// </summary>
        /// <param name="task">Данные и результаты задачи.</param>
        public FreshetZoneTask ExecuteFreshetZoneTask(FreshetZoneTask task, string key)
        {
            // Same null guard as ExecuteTask.
            if (task == null) { throw new ArgumentNullException("task"); }
            // Read from configuration on every call, so a change to the height system setting
            // applies without building a new service object.
            bool isBalticSystem = CommonSettings.Instance.TaskSettings.FreshetTask.IsBalticSystem;
            // This overload takes the caller's key and the height system flag instead of the
            // roughness provider.
            FreshetModule.CalculateAsync(task, this._geoService, this._reliefService, key, isBalticSystem);
            // Returns the same object that was passed in, not a copy.
            return task;
        }

        /// <summary>
        /// Возвращает список имен типов русел.
        /// </summary>
        public string[] GetRoughnessFactorNames()
        {
            // Delegates to the provider created in the constructor. The names it returns are what
            // the RoughnessFactorName input field is expected to match.
            return this._roughnessFactorProvider.GetRoughnessFactorNames();
        }

        /// <summary>
        /// Возвращает глубину затопления в переданной точке.
        /// </summary>
        /// <param name="taskHash">Идентификатор задачи.</param>
        /// <param name="pointInWkt">Точка в формате WKT.</param>
        /// <param name="coordSystemCode">Код системы координат.</param>
        /// <returns>Глубина затопления.</returns>
        public double GetDepthOfFlooding(string taskHash, string pointInWkt, int coordSystemCode)
        {
            // The taskHash identifies an earlier calculation. The point is given in the caller's
            // coordinateSystemCode, and the shared geo service handles the geometry.
            return FreshetModule.GetDepthOfFlooding(taskHash, pointInWkt, this._geoService, coordSystemCode);
        }

        /// <summary>
        /// Возвращает необходимые силы и средства.
        /// </summary>
        /// <param name="floodZoneWkt">Строка в формате WKT с описанием границы зоны затопления.</param>
        /// <param name="coordSystemId">Код системы координат.</param>
        /// <param name="floatingCrafts">Массив идентификаторов плавучих средств.</param>
        /// <param name="landTransports">Массив идентификаторов сухопутных средств.</param>
        /// <param name="researchTime">Время, необходимое на рекогносцировку ЧС(человек - час).</param>
        /// <param name="researchForRiverTime">Время FreshetWorker на рекогносцировку (инженерную разведку) реки и пути эвакуации ― числа строк объектов в таблице «Гидрограф» (человек - час).</param>
        /// <param name="evacuationTime">Время, необходимое для проведения эвакуации (человек - час).</param>
        /// <param name="aerialReconnaissanceTime">Время, необходимое для воздушной разведки (человек - час).</param>
        /// <returns>Необходимые силы и средства.</returns>
        public RequiredForce GetRequiredForces(string floodZoneWkt, int coordSystemId, TransportType[] floatingCrafts, TransportType[] landTransports, int researchTime = 0, int researchForRiverTime = 0, int evacuationTime = 0, int aerialReconnaissanceTime = 0)
        {
            // Checked here and not in the constructor, so the other operations still work when no
            // calculation coordinate system is known.
            if (!this._coordSystemId.HasValue)
            {
                // This exception type is thrown on purpose, with a message, rather than by
                // dereferencing null.
                throw new NullReferenceException("Не задан код системы координат, в которой производится расчет.");
            }
            // Both systems are passed: coordSystemId describes the zone WKT and the stored value
            // is the calculation system. The four time arguments default to zero when a caller
            // omits them.
            return FreshetRequiredForces.GetRequiredForces(floodZoneWkt, coordSystemId, this._geoService, this._populationProvider, this._coordSystemId.Value, floatingCrafts, landTransports, researchTime, researchForRiverTime, evacuationTime, aerialReconnaissanceTime);
        }
    }
}
