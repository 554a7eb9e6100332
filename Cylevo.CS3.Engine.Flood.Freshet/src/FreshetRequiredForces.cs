using System;
using System.Collections.ObjectModel;
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Model.Flood.Freshet;
using Cylevo.CS3.Model.Operations;
using Cylevo.InterMap.Geometry;

namespace Cylevo.CS3.Engine.Flood.Freshet
{
    /// <summary>
    /// Силы и средства для спасения и эвакуации населения из зоны затопления (службы паводка и прорыва плотины)
    /// </summary>
    public static class FreshetRequiredForces
    {
        /// <summary>
        /// Показатели необходимых сил и средств: расчёт аварийно-спасательных работ при паводке
        /// (FreshetRescueOperationsCalculator) в виде RequiredForce.
        /// </summary>
        /// <param name="floodZoneWkt">зона ЧС в формате WKT</param>
        /// <param name="coordSystemId">код системы координат зоны</param>
        /// <param name="geoService">геосервис</param>
        /// <param name="populationProvider">сервис данных о населении</param>
        /// <param name="calcCoordSystemCode">код системы координат, в которой передаётся зона в расчёт</param>
        /// <param name="floatingCrafts">перечень типов плавсредств</param>
        /// <param name="landTransports">перечень типов наземного транспорта</param>
        /// <param name="researchTime">продолжительность разведки, ч (0 - из настроек)</param>
        /// <param name="researchForRiverTime">продолжительность разведки реки, ч (0 - из настроек)</param>
        /// <param name="evacuationTime">продолжительность эвакуации, мин (0 - из настроек)</param>
        /// <param name="aerialReconnaissanceTime">продолжительность воздушной разведки, ч (0 - из настроек)</param>
        /// <returns>Необходимые силы и средства</returns>
        public static RequiredForce GetRequiredForces(string floodZoneWkt, int coordSystemId, IGeoService geoService,
            IPopulationProvider populationProvider, int calcCoordSystemCode, TransportType[] floatingCrafts,
            TransportType[] landTransports, int researchTime, int researchForRiverTime, int evacuationTime,
            int aerialReconnaissanceTime)
        {
            if (string.IsNullOrEmpty(floodZoneWkt))
            {
                throw new ArgumentNullException(nameof(floodZoneWkt));
            }

            if (coordSystemId != calcCoordSystemCode)
            {
                floodZoneWkt = geoService.Transform(Primitive.FromWkt(floodZoneWkt, coordSystemId), coordSystemId,
                    calcCoordSystemCode).ToWkt();
            }

            var inputData = new FreshetRescueOperationsInputData
            {
                FloodZoneWkt = floodZoneWkt,
                FloodZoneCoordSystemCode = calcCoordSystemCode,
                FloatingCraftTypesForPeople = new ObservableCollection<TransportType>(floatingCrafts ?? new TransportType[0]),
                LandTransportTypes = new ObservableCollection<TransportType>(landTransports ?? new TransportType[0]),
                ReconnaissanceDuration = TimeSpan.FromHours(researchTime),
                ReconnaissanceForRiverDuration = TimeSpan.FromHours(researchForRiverTime),
                EvacuationDuration = TimeSpan.FromMinutes(evacuationTime),
                AerialReconnaissanceDuration = TimeSpan.FromHours(aerialReconnaissanceTime)
            };

            FreshetRescueOperationsResult result = new FreshetRescueOperationsCalculator()
                .Calculate(inputData, geoService, populationProvider);

            return new RequiredForce
            {
                FloodedCityArea = result.FloodedTownArea,
                PowerOfSalvation = result.TownPopulationRescueForce + result.RuralPopulationRescueForce,
                TownPopulation = result.FloodZoneTownPopulation,
                RuralPopulation = result.RuralPopulation,
                MedicalAid = result.FirstAidForce + result.RuralFirstAidForce,
                PublicOrderForces = result.PublicOrderForce + result.RuralPublicOrderForce,
                AerialReconnaissanceForces = result.AirReconnaissanceSquadsNumber,
                ResearchOnWaterForces = result.TownWaterReconnaissanceSquadsNumber,
                ResearchOnWaterForcesForRiver = result.RiverReconnaissanceSquadsNumber,
                EvacuationTime = result.EvacuationTime,
                FloatingCraft = result.FloatingCraft,
                LandTransport = result.LandTransport,
                NFloatingCrafts = result.FloatingCraftsForPeopleEvacuationNumber,
                NCars = result.LandTransportForPeopleEvacuationNumber,
                EvacuationOperation = result.EvacuationOperation
            };
        }
    }
}
