/*
 * Carries the outputs of a freshet rescue-operations calculation: squad and force counts split
 * between town and rural areas, required numbers of floating craft and land transport, losses,
 * population and area figures, flood length and the list of Operation objects. Most properties
 * follow the notify-on-set pattern, writing a hidden backing field and raising PropertyChanged
 * with their own name. A few auto-properties and the obsolete aliases do not raise it under their
 * own names. The class computes nothing, so unassigned numbers read 0 and reference-typed
 * properties read null.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Cylevo.CS3.Model.Operations;

namespace Cylevo.CS3.Model.Flood.Freshet {
    public class FreshetRescueOperationsResult : INotifyPropertyChanged {
        #region Свойства

        /// <summary>
        /// The counts here are plain ints with no range checks, so the class keeps negative or
        /// inconsistent values exactly as written.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int _airReconnaissanceSquadsNumber;
        [Description("Количества звеньев для ведения воздушной разведки (на базе расчета вертолета)")]
        public int AirReconnaissanceSquadsNumber { get => _airReconnaissanceSquadsNumber; set { _airReconnaissanceSquadsNumber = value; OnPropertyChanged(nameof(AirReconnaissanceSquadsNumber)); } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int _riverReconnaissanceSquadsNumber;
        [Description("Количество звеньев речной разведки для организации разведки речных направлений")]
        public int RiverReconnaissanceSquadsNumber { get => _riverReconnaissanceSquadsNumber; set { _riverReconnaissanceSquadsNumber = value; OnPropertyChanged(nameof(RiverReconnaissanceSquadsNumber)); } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int _townWaterReconnaissanceSquadsNumber;
        [Description("Количество звеньев речной разведки для организации разведки затопленной городской жилой зоны")]
        public int TownWaterReconnaissanceSquadsNumber { get => _townWaterReconnaissanceSquadsNumber; set { _townWaterReconnaissanceSquadsNumber = value; OnPropertyChanged(nameof(TownWaterReconnaissanceSquadsNumber)); } }

        /// <summary>
        /// Stored on its own rather than derived: nothing in this class keeps it equal to the sum
        /// of RiverReconnaissanceSquadsNumber and TownWaterReconnaissanceSquadsNumber, so whoever
        /// fills the result has to set it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int _totalWaterReconnaissanceSquadsNumber;
        [Description("Oбщее количества звеньев речной разведки")]
        public int TotalWaterReconnaissanceSquadsNumber { get => _totalWaterReconnaissanceSquadsNumber; set { _totalWaterReconnaissanceSquadsNumber = value; OnPropertyChanged(nameof(TotalWaterReconnaissanceSquadsNumber)); } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int _publicOrderForce;
        [Description("Силы охраны общественного порядка (на плавсредствах)")]
        public int PublicOrderForce { get => _publicOrderForce; set { _publicOrderForce = value; OnPropertyChanged(nameof(PublicOrderForce)); } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int _firstAidForce;
        [Description("Силы оказания первой медицинской помощи")]
        public int FirstAidForce { get => _firstAidForce; set { _firstAidForce = value; OnPropertyChanged(nameof(FirstAidForce)); } }

        /// <summary>
        /// The town forces above and the Rural-prefixed forces below form parallel groups; each
        /// figure is set independently, and no total across both groups is stored.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int _TownPopulationRescueForce;
        [Description("Силы непосредственного спасения городского населения, попавшего в зону наводнения (на плавсредстах)")]
        public int TownPopulationRescueForce { get => _TownPopulationRescueForce; set { _TownPopulationRescueForce = value; OnPropertyChanged(nameof(TownPopulationRescueForce)); } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int _floatingCraftsForPeopleEvacuationNumber;
        /// <summary>
        /// Required craft counts for people and for livestock are stored separately; the people
        /// count is also reachable through the obsolete NFloatingCrafts alias.
        /// </summary>
        [Description("Потребногое количество плавсредств для эвакуации населения из зоны затопления (с пунктов сбора пострадавших)")]
        public int FloatingCraftsForPeopleEvacuationNumber { get => _floatingCraftsForPeopleEvacuationNumber; set { _floatingCraftsForPeopleEvacuationNumber = value; OnPropertyChanged(nameof(FloatingCraftsForPeopleEvacuationNumber)); } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int _floatingCraftsForLivestockEvacuationNumber;
        [Description("Потребное количество плавсредств для эвакуации животных  из зоны затопления (с пунктов сбора пострадавших)")]
        public int FloatingCraftsForLivestockEvacuationNumber { get => _floatingCraftsForLivestockEvacuationNumber; set { _floatingCraftsForLivestockEvacuationNumber = value; OnPropertyChanged(nameof(FloatingCraftsForLivestockEvacuationNumber)); } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int _landTransportForPeopleEvacuationNumber;
        /// <summary>
        /// Also reachable through the obsolete NCars alias, which shares this backing field.
        /// </summary>
        [Description("Потребное количество транспорта для эвакуации населения")]
        public int LandTransportForPeopleEvacuationNumber { get => _landTransportForPeopleEvacuationNumber; set { _landTransportForPeopleEvacuationNumber = value; OnPropertyChanged(nameof(LandTransportForPeopleEvacuationNumber)); } }



        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int _townMedicalLosses;
        /// <summary>
        /// Held as an int, so a fractional estimate has to be converted to whole persons before it
        /// can be stored.
        /// </summary>
        [Description("Санитарные потери городского населения, чел")]
        public int TownMedicalLosses { get => _townMedicalLosses; set { _townMedicalLosses = value; OnPropertyChanged(nameof(TownMedicalLosses)); } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int _ruralRiverReconnaissanceSquadsNumber;
        [Description("Oбщее количества звеньев речной разведки в сельской местности")]
        public int RuralRiverReconnaissanceSquadsNumber { get => _ruralRiverReconnaissanceSquadsNumber; set { _ruralRiverReconnaissanceSquadsNumber = value; OnPropertyChanged(nameof(RuralRiverReconnaissanceSquadsNumber)); } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int _ruralPublicOrderForce;
        [Description("Силы охраны общественного порядка в сельской местности (на плавсредствах)")]
        public int RuralPublicOrderForce { get => _ruralPublicOrderForce; set { _ruralPublicOrderForce = value; OnPropertyChanged(nameof(RuralPublicOrderForce)); } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int _ruralFirstAidForce;
        [Description("Силы оказания первой медицинской помощи для сельской местности")]
        public int RuralFirstAidForce { get => _ruralFirstAidForce; set { _ruralFirstAidForce = value; OnPropertyChanged(nameof(RuralFirstAidForce)); } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int _ruralPopulationRescueForce;
        [Description("Силы непосредственного спасения сельского населения, попавшего в зону наводнения (на плавсредстах)")]
        public int RuralPopulationRescueForce { get => _ruralPopulationRescueForce; set { _ruralPopulationRescueForce = value; OnPropertyChanged(nameof(RuralPopulationRescueForce)); } }


        /// <summary>
        /// These population and area figures reuse the input-side names but are non-nullable, so a
        /// figure that was never set reads as 0 rather than null.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int _floodZoneTownPopulation;
        [Description("Численность городского населения, попавшего в зону затопления, чел")]
        public int FloodZoneTownPopulation { get => _floodZoneTownPopulation; set { _floodZoneTownPopulation = value; OnPropertyChanged(nameof(FloodZoneTownPopulation)); } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        double _floodedTownArea;
        [Description("Площадь затопления городской застройки, кв. км")]
        public double FloodedTownArea { get => _floodedTownArea; set { _floodedTownArea = value; OnPropertyChanged(nameof(FloodedTownArea)); } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        double _floodZoneArea;
        [Description("Площадь затопления, кв. км")]
        public double FloodZoneArea { get => _floodZoneArea; set { _floodZoneArea = value; OnPropertyChanged(nameof(FloodZoneArea)); } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int _ruralPopulatedLocalitiesNumber;
        [Description("Количество населенных пунктов сельской местности, попавших в зону затопления")]
        public int RuralPopulatedLocalitiesNumber { get => _ruralPopulatedLocalitiesNumber; set { _ruralPopulatedLocalitiesNumber = value; OnPropertyChanged(nameof(RuralPopulatedLocalitiesNumber)); } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int _ruralPopulation;
        [Description("Численность сельского населения, попавшего в зону затопления, чел")]
        public int RuralPopulation { get => _ruralPopulation; set { _ruralPopulation = value; OnPropertyChanged(nameof(RuralPopulation)); } }

        /// <summary>
        /// Not initialised, so Operations is null until assigned, and consumers must check before
        /// enumerating.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        Operation[] _operations;
        [Description("Cписок операций, включающий все мероприятия, силы и средства")]
        public Operation[] Operations { get => _operations; set { _operations = value; OnPropertyChanged(nameof(Operations)); } }

        /// <summary>
        /// EvacuationTime, FloatingCraft, LandTransport and EvacuationOperation are
        /// auto-properties, so assigning them raises no PropertyChanged; EvacuationTime is an int
        /// whose unit this code does not fix.
        /// </summary>
        public int EvacuationTime { get; set; }
        [Obsolete("Заменить на FloatingCraftsForPeopleEvacuationNumber")]
        public int NFloatingCrafts { get => FloatingCraftsForPeopleEvacuationNumber; set => FloatingCraftsForPeopleEvacuationNumber = value; }
        [Obsolete("Заменить на LandTransportForPeopleEvacuationNumber")]
        public int NCars { get => LandTransportForPeopleEvacuationNumber; set => LandTransportForPeopleEvacuationNumber = value; }

        public TransportType? FloatingCraft { get; set; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        double _lengthFlooding;
        [Description("Протяженность затопления затопления, м")]
        public double LengthFlooding { get => _lengthFlooding; set { _lengthFlooding = value; OnPropertyChanged(nameof(LengthFlooding)); } }

        public TransportType? LandTransport { get; set; }

        [Obsolete("Заменить на FloodedTownArea")]
        public double? FloodedCityArea { get { return FloodedTownArea; } set { FloodedTownArea = value.GetValueOrDefault(); } }

        public Operation? EvacuationOperation { get; set; }

        #endregion


        #region Инфраструкутура INotifyPropertyChanged

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Shared by every notifying setter; with no subscribers the null-conditional invoke does
        /// nothing, so filling a result before anything binds to it raises no error.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
