/*
 * Builds, runs and sizes the response to a dam-break emergency. CreateTask returns a prefilled
 * task, ExecuteTask runs the dam-break calculation on a task, and GetRequiredForces estimates the
 * required forces and means for a flood zone. The constructor resolves four providers once: relief
 * and population through ProviderHelpers config calls, and geo and building-type by reflection
 * from assembly-qualified type names in Settings. ExecuteTask passes the geo, relief and
 * building-type providers to DamBreakModule. GetRequiredForces passes the geo and population
 * providers to FreshetRequiredForces.
 */
using System;
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Engine.Common.Helpers;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Engine.Flood.DamBreak;
using Cylevo.CS3.Engine.Flood.Freshet;
using Cylevo.CS3.Model.Flood.DamBreak;
using Cylevo.CS3.Model.Flood.Freshet;
using Cylevo.CS3.Model.Operations;
using Cylevo.CS3.Service.Wcf.Flood.DamBreak.Properties;

namespace Cylevo.CS3.Service.Wcf.Flood.DamBreak
{
    public class DamBreakService : IDamBreakService
    {
        #region Fields
        private readonly IReliefService _reliefService;
        private readonly IGeoProvider _geoProvider;
        /// <summary>
        /// Used only by GetRequiredForces; the relief and building-type providers are used only by
        /// ExecuteTask.
        /// </summary>
        private readonly IPopulationProvider _populationProvider;
        private readonly IBuildingTypeProvider _buildingTypeProvider;
        #endregion

        #region .ctor
        public DamBreakService()
        {
            _reliefService = ProviderHelpers.ReliefServiceFromConfig();
            _populationProvider = ProviderHelpers.PopulationProviderFromConfig();
            // Type.GetType returns null for a name it cannot resolve, so the check turns a bad
            // setting into a TypeLoadException carrying that name and construction fails.
            // Activator.CreateInstance needs a public parameterless constructor, and the cast
            // throws if the type does not implement IGeoProvider.
            var geoProviderType = Type.GetType(Settings.Default.GeoProviderType);
            if (geoProviderType == null) throw new TypeLoadException(Settings.Default.GeoProviderType);
            _geoProvider = (IGeoProvider)Activator.CreateInstance(geoProviderType);
            // Resolved the same way as the geo provider, from the BuildingProviderType setting.
            var buildingTypeProvider = Type.GetType(Settings.Default.BuildingProviderType);
            if (buildingTypeProvider == null) throw new TypeLoadException(Settings.Default.BuildingProviderType);
            _buildingTypeProvider = (IBuildingTypeProvider)Activator.CreateInstance(buildingTypeProvider);
        }
        #endregion
        #region IDamBreakService Members

        /// <summary>
        /// Создает задачу для типовой ЧС "прорыв плотины"
        /// </summary>
        public DamBreakTask CreateTask()
        {
            // Every call returns a new template with fixed dam and reservoir values and an empty
            // gauge collection, which a client can edit before passing it to ExecuteTask.
            var result = new DamBreakTask
            {
                InputData = new DamBreakInputData
                {
                    DamCharacteristics = new DamCharacteristics
                    {
                        Longitude = 38.702,
                        Latitude = 58.098,
                        CoordSystemCode = 4326,
                        DamHeight = 30.00,
                        GapThresholdWidth = 20.00,
                        GapThresholdHeight = 5.00,
                        GapFormFactor = 0.5,
                        ReservoirAtDamWidth = 568.80,
                        ReservoirDepth = 22.00,
                        ReservoirDepthInDestructionTime = 22.00,
                        ReservoirSurfaceArea = 4550.00,
                        ReservoirVolume = 16670,
                        ReservoirWaterMark = 102
                    },
                    WaterGauges = new System.Collections.ObjectModel.ObservableCollection<Model.Waterworks.HydrologicalStation>()
                }
            };
            return result;
        }

        /// <summary>
        /// Выполняет типовую ЧС "Прорыв плотины"
        /// </summary>
        /// <returns>Результат расчета</returns>
        public DamBreakTask ExecuteTask(DamBreakTask task)
        {
            if (task == null)
            {
                throw new ArgumentNullException("task");
            }
            // Wait() blocks the calling thread until the asynchronous calculation finishes, and a
            // failure inside it surfaces wrapped in an AggregateException.
            DamBreakModule.CalculateAsync(task, _geoProvider, _reliefService, _buildingTypeProvider).Wait();
            // The same instance that came in is returned, so the result is whatever the
            // calculation stored on that object.
            return task;
        }

        /// <summary>
        /// Показатели необходимых сил и средств
        /// </summary>
        /// <param name="floodZoneWkt">зона ЧС в формате WKT</param>
        /// <param name="coordSystemId">ИД системы координат</param>
        /// <param name="floatingCrafts">перечень типов плавсредств</param>
        /// <param name="landTransports">перечень типов наземного транспорта</param>
        /// <param name="researchTime">продолжительность разведки (0 - при отсутствии разведки)</param>
        /// <param name="researchForRiverTime">продолжительность разведки реки (0 - при отсутствии разведки реки)</param>
        /// <param name="evacuationTime">продолжительность евакуации</param>
        /// <param name="aerialReconnaissanceTime">продолжительность воздушной разведки</param>
        /// <returns>Необходимые силы и средства</returns>
        public RequiredForce GetRequiredForces(string floodZoneWkt, int coordSystemId, TransportType[] floatingCrafts, TransportType[] landTransports, int researchTime = 0, int researchForRiverTime = 0, int evacuationTime = 0,
            int aerialReconnaissanceTime = 0)
        {
            // The calculation coordinate system comes from the shared CommonSettings, and 0 counts
            // as unset, so the call is rejected before any provider is used.
            if (CommonSettings.Instance.DefaultCS == 0)
            {
                throw new NullReferenceException("Не задан код системы координат, в которой производится расчет.");
            }

            // coordSystemId describes the incoming WKT zone, while DefaultCS is passed separately
            // as the system the calculation runs in.
            return FreshetRequiredForces.GetRequiredForces(floodZoneWkt, coordSystemId, _geoProvider, _populationProvider,
                CommonSettings.Instance.DefaultCS,
                floatingCrafts, landTransports, researchTime, researchForRiverTime, evacuationTime,
                aerialReconnaissanceTime);
        }
        #endregion
    }
}
