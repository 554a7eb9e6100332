/*
 * Implements the pollution service by handing work to three providers built once per service
 * instance from shared configuration. CreateTask returns a preset input that a client can edit.
 * ExecuteTask runs the calculation module synchronously against the providers. The name getters
 * pass straight through to the chemical agent and factors providers, and no other state is kept
 * between calls.
 */
using System;
using System.Collections.ObjectModel;
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Engine.WaterSourcePollution;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.Common.Helpers;
using Cylevo.CS3.Model.WaterSourcePollution;
using WaterGauge = Cylevo.CS3.Model.WaterSourcePollution.WaterGauge;

namespace Cylevo.CS3.Service.Wcf.WaterSourcePollution
{
    public class WaterSourcePollutionService : IWaterSourcePollutionService
    {
        private readonly IGeoProvider _geoProvider;
        private readonly IObjectProvider<ChemicalAgent> _chemicalAgentProvider;
        private readonly IFactorsProvider _factorsProvider;

        /// <summary>
        /// Provider types come from CommonSettings, not this project's Settings class; only the
        /// chemical agent provider gets an init string, while the geo and factors providers get
        /// null.
        /// </summary>
        public WaterSourcePollutionService()
        {
            _geoProvider = (IGeoProvider)ProviderHelper.Create(CommonSettings.Instance.TaskSettings.WaterPollutionTask.GeoProviderType, null);
            _chemicalAgentProvider = (IObjectProvider<ChemicalAgent>)ProviderHelper.Create(CommonSettings.Instance.TaskSettings.WaterPollutionTask.SubstanceProviderType,
                CommonSettings.Instance.TaskSettings.WaterPollutionTask.SubstanceProviderInitString);
            _factorsProvider = (IFactorsProvider)ProviderHelper.Create(CommonSettings.Instance.TaskSettings.WaterPollutionTask.FactorsProviderType, null);
        }

        /// <summary>
        /// Builds a new sample task on every call, so clients can change it freely; the source and
        /// all four gauges share one coordinate system code.
        /// </summary>
        public WaterSourcePollutionTask CreateTask()
        {
            return new WaterSourcePollutionTask
            {
                InputData = new WaterSourcePollutionInputData
                {
                    ChemicalAgentName = "Аммиак",
                    Concentration = 500,
                    EmissionsDuration = TimeSpan.FromHours(2),
                    IsFrost = false,
                    IsPureSubstance = true,
                    Volume = 1000,
                    RoughnessFactorName = "Реки в благоприятных условиях течения",
                    Temperature = 8,
                    Longitude = 39.1297,
                    Latitude = 58.0283,
                    CoordSystemCode = 4326,
                    WaterGauges = new ObservableCollection<WaterGauge>(new[]
                    {
                        new WaterGauge {CoordSystemCode = 4326, Depth = 5, Velocity = 0.1, Width = 70, Latitude = 57.9575, Longitude = 39.3093 },
                        new WaterGauge {CoordSystemCode = 4326, Depth = 6, Velocity = 0.1, Width = 80, Latitude = 57.9281, Longitude = 39.4092 },
                        new WaterGauge {CoordSystemCode = 4326, Depth = 7, Velocity = 0.1, Width = 60, Latitude = 57.8491, Longitude = 39.5739 },
                        new WaterGauge {CoordSystemCode = 4326, Depth = 5, Velocity = 0.1, Width = 100, Latitude = 57.7439, Longitude = 39.7781 }
                    })
                }
            };
        }

        public WaterSourcePollutionTask ExecuteTask(WaterSourcePollutionTask task)
        {
            // A null task is rejected here, before the calculation module is called.
            if (task == null) throw new ArgumentNullException("task");

            // Wait blocks until the calculation finishes; the same instance is then returned, so
            // whatever Calculate writes into it is what the client receives.
            WaterSourcePollutionModule.Calculate(task, _geoProvider, _chemicalAgentProvider, _factorsProvider).Wait();

            return task;
        }

        public string[] GetChemicalAgentNames()
        {
            // Which names come back depends entirely on the configured provider and its init
            // string.
            return _chemicalAgentProvider.GetNames();
        }

        public string[] GetChannelRoughnessFactorNames()
        {
            return _factorsProvider.GetChannelRoughnessFactorNames();
        }

        public string[] GetIceRoughnessFactorNames()
        {
            return _factorsProvider.GetIceRoughnessFactorNames();
        }

    }
}
