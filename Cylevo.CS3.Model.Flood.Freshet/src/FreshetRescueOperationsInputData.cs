/*
 * Holds the input parameters for a freshet rescue-operations calculation as a bindable model.
 * Every public property except EvacueeObjects writes its backing field and then raises
 * PropertyChanged with its own name, so a UI or other listener sees each assignment. Transport
 * choices live in three ObservableCollection instances created by the constructor. Flood-zone
 * figures are nullable where a value may be absent, while staffing numbers, durations and factors
 * carry preset defaults. No property checks its value, so range checks and calculations are left
 * to whatever code reads the object.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Cylevo.CS3.Model.Operations;
using System;

namespace Cylevo.CS3.Model.Flood.Freshet {
    public class FreshetRescueOperationsInputData : INotifyPropertyChanged {
        const int WGS84 = 4326; //код системы координат WGS84 https://epsg.io/4326

        #region Свойства

        /// <summary>
        /// Every backing field is hidden from the debugger's variable view by DebuggerBrowsable
        /// Never, so only the public property appears when inspecting an instance; the same
        /// attribute repeats on each field below.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        ObservableCollection<TransportType>? _floatingCraftTypesForPeople;
        /// <summary>
        /// Assigning a new collection notifies listeners, but adding or removing items only raises
        /// CollectionChanged on the collection itself, not PropertyChanged on this object.
        /// </summary>
        [Description("Виды плавсредств для эвакуации населения")]
        public ObservableCollection<TransportType>? FloatingCraftTypesForPeople { get => _floatingCraftTypesForPeople; set { _floatingCraftTypesForPeople = value; OnPropertyChanged(nameof(FloatingCraftTypesForPeople)); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        ObservableCollection<TransportType> _floatingCraftTypesForAnimals;
        [Description("Виды плавсредств для эвакуации животных")]
        public ObservableCollection<TransportType>? FloatingCraftTypesForAnimals { get => _floatingCraftTypesForAnimals; set { _floatingCraftTypesForAnimals = value; OnPropertyChanged(nameof(FloatingCraftTypesForAnimals)); } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        ObservableCollection<TransportType> _landTransportTypes;
        [Description("Виды транспорта для эвакуации")]
        public ObservableCollection<TransportType> LandTransportTypes { get => _landTransportTypes; set { _landTransportTypes = value; OnPropertyChanged(nameof(LandTransportTypes)); } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int? _floodZoneTownPopulation;
        /// <summary>
        /// Nullable figures such as this one stay null until set, so readers must handle a missing
        /// value; non-nullable ones like FloodZoneAnimalsNumber and WaterFlowVelocity read 0 when
        /// never assigned.
        /// </summary>
        public int? FloodZoneTownPopulation { get => _floodZoneTownPopulation; set { _floodZoneTownPopulation = value; OnPropertyChanged(nameof(FloodZoneTownPopulation)); } }

         
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        string? _floodZoneWkt;
        /// <summary>
        /// Paired with FloodZoneCoordSystemCode, which names the coordinate system; the two are set
        /// independently and nothing here checks that they match.
        /// </summary>
        public string? FloodZoneWkt { get => _floodZoneWkt; set { _floodZoneWkt = value; OnPropertyChanged(nameof(FloodZoneWkt)); } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        double? _floodedTownArea;
        public double? FloodedTownArea { get => _floodedTownArea; set { _floodedTownArea = value; OnPropertyChanged(nameof(FloodedTownArea)); } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        double? _floodZoneArea;
        public double? FloodZoneArea { get => _floodZoneArea; set { _floodZoneArea = value; OnPropertyChanged(nameof(FloodZoneArea)); } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        double? _floodZoneLength;
        public double? FloodZoneLength { get => _floodZoneLength; set { _floodZoneLength = value; OnPropertyChanged(nameof(FloodZoneLength)); } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int? _ruralPopulatedLocalitiesNumber;
        public int? RuralPopulatedLocalitiesNumber { get => _ruralPopulatedLocalitiesNumber; set { _ruralPopulatedLocalitiesNumber = value; OnPropertyChanged(nameof(RuralPopulatedLocalitiesNumber)); } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int _floodZoneAnimalsNumber;
        public int FloodZoneAnimalsNumber { get => _floodZoneAnimalsNumber; set { _floodZoneAnimalsNumber = value; OnPropertyChanged(nameof(FloodZoneAnimalsNumber)); } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        double _waterFlowVelocity;
        public double WaterFlowVelocity { get => _waterFlowVelocity; set { _waterFlowVelocity = value; OnPropertyChanged(nameof(WaterFlowVelocity)); } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        double? _evacuationRouteLength;
        public double? EvacuationRouteLength { get => _evacuationRouteLength; set { _evacuationRouteLength = value; OnPropertyChanged(nameof(EvacuationRouteLength)); } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        TimeSpan _evacuationDuration = TimeSpan.FromMinutes(240);
        [Description("Продолжительность эвакуации (спасательных работ)")]
        public TimeSpan EvacuationDuration { get => _evacuationDuration; set { _evacuationDuration = value; OnPropertyChanged(nameof(EvacuationDuration)); } }


        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        TimeSpan _reconnaissanceDuration;
        [Description("Продолжительность ведения разведки")]
        public TimeSpan ReconnaissanceDuration { get => _reconnaissanceDuration; set { _reconnaissanceDuration = value; OnPropertyChanged(nameof(ReconnaissanceDuration)); } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        TimeSpan _reconnaissanceForRiverDuration;
        [Description("Продолжительность ведения разведки речных направлений")]
        public TimeSpan ReconnaissanceForRiverDuration { get => _reconnaissanceForRiverDuration; set { _reconnaissanceForRiverDuration = value; OnPropertyChanged(nameof(ReconnaissanceForRiverDuration)); } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        TimeSpan _aerialReconnaissanceDuration;
        [Description("Продолжительность ведения воздушной разведки")]
        public TimeSpan AerialReconnaissanceDuration { get => _aerialReconnaissanceDuration; set { _aerialReconnaissanceDuration = value; OnPropertyChanged(nameof(AerialReconnaissanceDuration)); } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        double _watercraftFactor = 1.2;
        [Description("Коэффициент использования плавсредств")]
        public double WatercraftFactor { get => _watercraftFactor; set { _watercraftFactor = value; OnPropertyChanged(nameof(WatercraftFactor)); } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int _reconnaissanceInterchangesNumber = 2;
        [Description("Количество смен сил разведки")]
        public int ReconnaissanceInterchangesNumber { get => _reconnaissanceInterchangesNumber; set { _reconnaissanceInterchangesNumber = value; OnPropertyChanged(nameof(ReconnaissanceInterchangesNumber)); } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int _riverReconnaissanceCrewStuffNumber = 4;
        public int RiverReconnaissanceCrewStuffNumber { get => _riverReconnaissanceCrewStuffNumber; set { _riverReconnaissanceCrewStuffNumber = value; OnPropertyChanged(nameof(RiverReconnaissanceCrewStuffNumber)); } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int _publicOrderSquadStuffNumber = 4;
        public int PublicOrderSquadStuffNumber { get => _publicOrderSquadStuffNumber; set { _publicOrderSquadStuffNumber = value; OnPropertyChanged(nameof(PublicOrderSquadStuffNumber)); } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int _rescueForceStuffNumber = 4;
        public int RescueForceStuffNumber { get => _rescueForceStuffNumber; set { _rescueForceStuffNumber = value; OnPropertyChanged(nameof(RescueForceStuffNumber)); } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int _firstAidSquadStuffNumber = 4;
        public int FirstAidSquadStuffNumber { get => _firstAidSquadStuffNumber; set { _firstAidSquadStuffNumber = value; OnPropertyChanged(nameof(FirstAidSquadStuffNumber)); } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int _floodZoneCoordSystemCode = WGS84;
        public int FloodZoneCoordSystemCode { get => _floodZoneCoordSystemCode; set { _floodZoneCoordSystemCode = value; OnPropertyChanged(nameof(FloodZoneCoordSystemCode)); } }

        /// <summary>
        /// Auto-property without notification: replacing the array raises no PropertyChanged,
        /// unlike the other properties here, and it stays null until assigned.
        /// </summary>
        public EvacueeObjectInfo[]? EvacueeObjects { get; set; }

        #endregion

        /// <summary>
        /// Routes the three collections through their setters, so PropertyChanged fires three
        /// times, though no handler can be attached yet; afterwards the transport collections start
        /// empty rather than null.
        /// </summary>
        public FreshetRescueOperationsInputData() {
            FloatingCraftTypesForPeople = new ObservableCollection<TransportType>();
            FloatingCraftTypesForAnimals = new ObservableCollection<TransportType>();
            LandTransportTypes = new ObservableCollection<TransportType>();
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name; CallerMemberName would fill in the caller's
        /// name, but every setter here passes nameof explicitly. Without subscribers the
        /// null-conditional call does nothing.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
