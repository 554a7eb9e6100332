using System;
using System.ComponentModel;

using Cylevo.InterMap.Geometry;

namespace Cylevo.CS3.Model.Flood.Freshet
{
    /// <summary>
    /// Набор параметров для расчета объема работ по ликвидации последствий гидрометеорологической опасности.
    /// </summary>
    public class FreshetRepairOperationsInputData : INotifyPropertyChanged
    {
        /// <summary>
        /// EPSG code of the WGS 84 geographic system; used as the default for
        /// FloodZoneCoordSystemCode so a flood zone given without a code is read as
        /// longitude/latitude.
        /// </summary>
        private const Int32 WGS84 = 4326;

        /// <summary>
        /// Протяженность разрушенных ЛЭП, приходящихся на один затопленный населенный пункт, км/зат.н.п.
        /// </summary>
        [Description("Протяженность разрушенных ЛЭП, приходящихся на один затопленный населенный пункт, км/зат.н.п.")]
        public Double PowerLinesLengthPerTown
        {
            get { return _powerLinesLengthPerTown; }
            set
            {
                _powerLinesLengthPerTown = value;
                OnPropertyChanged("PowerLinesLengthPerTown");
            }
        }
        /// <summary>
        /// Default of 2 km of destroyed power lines per flooded settlement; multiplied by the
        /// settlement count, e.g. 3 settlements give 6 km of line to restore.
        /// </summary>
        private Double _powerLinesLengthPerTown = 2;

        /// <summary>
        /// Численность одной аварийно-технической команды ЛЭП.
        /// </summary>
        [Description("Численность одной аварийно-технической команды ЛЭП")]
        public Int32 HighEnergyLinesSquadStuffNumber
        {
            get { return _highEnergyLinesSquadStuffNumber; }
            set
            {
                _highEnergyLinesSquadStuffNumber = value;
                OnPropertyChanged("HighEnergyLinesSquadStuffNumber");
            }
        }
        private Int32 _highEnergyLinesSquadStuffNumber = 25;

        /// <summary>
        /// Протяженность разрушенных кабельных линий связи, приходящихся на один затопленный населенный пункт (1,2-1,8 км), км/зат.н.п.
        /// </summary>
        [Description("Протяженность разрушенных кабельных линий связи, приходящихся на один затопленный населенный пункт (1,2-1,8 км), км/зат.н.п.")]
        public Double CommunicationLinesLengthPerTown
        {
            get { return _communicationLinesLengthPerTown; }
            set
            {
                _communicationLinesLengthPerTown = value;
                OnPropertyChanged("CommunicationLinesLengthPerTown");
            }
        }
        /// <summary>
        /// Default 1.5 km sits in the middle of the 1.2–1.8 km range quoted in the summary; the
        /// setter does not enforce that range.
        /// </summary>
        private Double _communicationLinesLengthPerTown = 1.5;

        /// <summary>
        /// Число населенных пунктов, попавших в зону затопления. Если свойство является пустым (null), 
        /// то вычисляется исходя из данных о зоне затопления.
        /// </summary>
        public Int32? FloodedTownsNumber
        {
            // Null is meaningful here: it asks for the count to be derived from the flood zone, so
            // callers must not replace null with zero, which would mean no flooded settlements.
            get { return _floodedTownsNumber;  }
            set
            {
                _floodedTownsNumber = value;
                OnPropertyChanged("FloodedTownsNumber");
            }
        }

        /// <summary>
        /// Marking the event field NonSerialized keeps subscribers, often UI objects, out of any
        /// serialized copy of the input data.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2236:CallBaseClassMethodsOnISerializableTypes")]
        [field: System.NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.Runtime.CompilerServices.CompilerGenerated()]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // The event field is read twice here, so a handler removed on another thread between
            // the check and the call can make the second read null.
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        #region private If not serialize
        /// <summary>
        /// Hidden from the debugger display; the value is visible through the public property.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Int32? _floodedTownsNumber;

        /// <summary>
        /// Число населенных пунктов, попавших в зону затопления. Если свойство является пустым (null), 
        /// то вычисляется исходя из данных о зоне затопления.
        /// </summary>
        public Int32? FloodedSettlementsNumber
        {
            // Same null rule as FloodedTownsNumber: null means derive the count from the flood
            // zone. The two properties have separate fields and are not kept in sync.
            get { return _floodedSettlementsNumber; }
            set
            {
                _floodedSettlementsNumber = value;
                OnPropertyChanged("FloodedSettlementsNumber");
            }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Int32? _floodedSettlementsNumber;
        #endregion

        /// <summary>
        /// Численность одной команды связи.
        /// </summary>
        [Description("Численность одной команды связи")]
        public Int32 CommunicationLinesSquadStuffNumber
        {
            get { return _communicationLinesSquadStuffNumber; }
            set
            {
                _communicationLinesSquadStuffNumber = value;
                OnPropertyChanged("CommunicationLinesSquadStuffNumber");
            }
        }
        private Int32 _communicationLinesSquadStuffNumber = 25;

        /// <summary>
        /// Продолжительность работ.
        /// </summary>
        [Description("Продолжительность работ")]
        public TimeSpan Duration
        {
            get { return _duration; }
            set
            {
                _duration = value;
                OnPropertyChanged("Duration");
            }
        }
        /// <summary>
        /// Default work duration is 4 hours; TimeSpan allows zero or negative values, which the
        /// setter does not reject.
        /// </summary>
        private TimeSpan _duration = TimeSpan.FromHours(4);

        /// <summary>
        /// Количество смен.
        /// </summary>
        [Description("Количество смен")]
        public Int32 InterchangesNumber
        {
            get { return _interchangesNumber; }
            set
            {
                _interchangesNumber = value;
                OnPropertyChanged("InterchangesNumber");
            }
        }
        /// <summary>
        /// Default of 2 shifts; the setter accepts zero and negatives unchecked.
        /// </summary>
        private Int32 _interchangesNumber = 2;

        /// <summary>
        /// Площадь затопления городской зоны, кв. км. Если свойство является пустым (null), 
        /// то вычисляется исходя из данных о зоне затопления.
        /// </summary>
        public Double? FloodedTownArea
        {
            // Null asks for the urban flooded area to be computed from the flood zone; a value of
            // 0 is taken as a real, empty area.
            get { return _floodedTownArea; }
            set
            {
                _floodedTownArea = value;
                OnPropertyChanged("FloodedTownArea");
            }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Double? _floodedTownArea;

        /// <summary>
        /// Численность одной аварийно-технической команды электосетей.
        /// </summary>
        [Description("Численность одной аварийно-технической команды электосетей")]
        public Int32 PowerLinesSquadStuffNumber
        {
            get { return _powerLinesSquadStuffNumber; }
            set
            {
                _powerLinesSquadStuffNumber = value;
                OnPropertyChanged("PowerLinesSquadStuffNumber");
            }
        }
        /// <summary>
        /// Default of 24 people, unlike the 25 used for most other teams.
        /// </summary>
        private Int32 _powerLinesSquadStuffNumber = 24;

        /// <summary>
        /// Численность одной аварийно-технической команды на водопроводных сетях.
        /// </summary>
        [Description("Численность одной аварийно-технической команды на водопроводных сетях")]
        public Int32 WaterSupplyNetworkSquadStuffNumber
        {
            get { return _waterSupplyNetworkSquadStuffNumber; }
            set
            {
                _waterSupplyNetworkSquadStuffNumber = value;
                OnPropertyChanged("WaterSupplyNetworkSquadStuffNumber");
            }
        }
        private Int32 _waterSupplyNetworkSquadStuffNumber = 25;

        /// <summary>
        /// Численность одной аварийно-технической команды на канализационных сетях.
        /// </summary>
        [Description("Численность одной аварийно-технической команды на канализационных сетях")]
        public Int32 SewerageSquadStuffNumber
        {
            get { return _sewerageSquadStuffNumber; }
            set
            {
                _sewerageSquadStuffNumber = value;
                OnPropertyChanged("SewerageSquadStuffNumber");
            }
        }
        private Int32 _sewerageSquadStuffNumber = 25;

        /// <summary>
        /// Численность одной аварийно-технической команды на теплосетях.
        /// </summary>
        [Description("Численность одной аварийно-технической команды на теплосетях")]
        public Int32 HeatSupplyNetworkSquadStuffNumber
        {
            get { return _heatSupplyNetworkSquadStuffNumber; }
            set
            {
                _heatSupplyNetworkSquadStuffNumber = value;
                OnPropertyChanged("HeatSupplyNetworkSquadStuffNumber");
            }
        }
        private Int32 _heatSupplyNetworkSquadStuffNumber = 25;

        /// <summary>
        /// Численность городского населения, попавшего в зону наводнения, чел. Если свойство является пустым (null),
        /// то вычисляется исходя из данных о зоне затопления.
        /// </summary>
        public Int32? FloodZoneTownPopulation
        {
            // Null asks for the urban population to be computed from the flood zone; the result
            // class stores a non-nullable value for the same figure.
            get { return _floodZoneTownPopulation; }
            set
            {
                _floodZoneTownPopulation = value;
                OnPropertyChanged("FloodZoneTownPopulation");
            }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Int32? _floodZoneTownPopulation;

        /// <summary>
        /// Численность одной команды защиты мостов
        /// </summary>
        [Description("Численность одной команды защиты мостов")]
        public Int32 BridgesProtectionSquadStuffNumber
        {
            get { return _bridgesProtectionSquadStuffNumber; }
            set
            {
                _bridgesProtectionSquadStuffNumber = value;
                OnPropertyChanged("BridgesProtectionSquadStuffNumber");
            }
        }
        private Int32 _bridgesProtectionSquadStuffNumber = 25;

        /// <summary>
        /// Численность одной дорожно-восстановительной команды (ДВК).
        /// </summary>
        [Description("Численность одной дорожно-восстановительной команды (ДВК)")]
        public Int32 RoadRepairSquadStuffNumber
        {
            get { return _roadRepairSquadStuffNumber; }
            set
            {
                _roadRepairSquadStuffNumber = value;
                OnPropertyChanged("RoadRepairSquadStuffNumber");
            }
        }
        /// <summary>
        /// Road and dam repair teams both default to 35 people but are separate settings, so
        /// changing one leaves the other as it is.
        /// </summary>
        private Int32 _roadRepairSquadStuffNumber = 35;
        private Int32 _damRepairSquadStuffNumber = 35;

        /// <summary>
        /// Численность одной дорожно-восстановительной команды для восстановления разрушенных дамб.
        /// </summary>
        public Int32 DamRepairSquadStuffNumber
        {
            get { return _damRepairSquadStuffNumber; }
            set
            {
                _damRepairSquadStuffNumber = value;
                OnPropertyChanged("DamRepairSquadStuffNumber");
            }
        }
        /// <summary>
        /// Total destroyed dam length in km; defaults to 0, meaning no dam repair work unless set.
        /// </summary>
        private Double _damLength;

        /// <summary>
        /// Суммарная протяженность разрушенных дамб, км.
        /// </summary>
        public Double DamLength
        {
            get { return _damLength; }
            set
            {
                _damLength = value;
                OnPropertyChanged("DamLength");
            }
        }
        /// <summary>
        /// Animal protection brigades default to 10 people, far smaller than the other teams.
        /// </summary>
        private Int32 _animalProtectionSquadStuffNumber = 10;

        /// <summary>
        /// Численность одной бригады защиты животных.
        /// </summary>
        public Int32 AnimalProtectionSquadStuffNumber
        {
            get { return _animalProtectionSquadStuffNumber; }
            set
            {
                _animalProtectionSquadStuffNumber = value;
                OnPropertyChanged("AnimalProtectionSquadStuffNumber");
            }
        }
        /// <summary>
        /// Livestock counts default to 0 and are not nullable, so unlike the urban figures they are
        /// never derived from the flood zone.
        /// </summary>
        private Int32 _floodZoneCattleNumber;

        /// <summary>
        /// Поголовье крупного рогатого скота в зоне затопления, гол.
        /// </summary>
        public Int32 FloodZoneCattleNumber
        {
            get { return _floodZoneCattleNumber; }
            set
            {
                _floodZoneCattleNumber = value;
                OnPropertyChanged("FloodZoneCattleNumber");
            }
        }
        private Int32 _floodZoneSmallCattleNumber;

        /// <summary>
        /// Поголовье мелкого рогатого скота в зоне затопления, гол.
        /// </summary>
        public Int32 FloodZoneSmallCattleNumber
        {
            get { return _floodZoneSmallCattleNumber; }
            set
            {
                _floodZoneSmallCattleNumber = value;
                OnPropertyChanged("FloodZoneSmallCattleNumber");
            }
        }
        private Int32 _floodZonePigsNumber;

        /// <summary>
        /// Поголовье свиней в зоне затопления, гол.
        /// </summary>
        public Int32 FloodZonePigsNumber
        {
            get { return _floodZonePigsNumber; }
            set
            {
                _floodZonePigsNumber = value;
                OnPropertyChanged("FloodZonePigsNumber");
            }
        }
        /// <summary>
        /// Average bridge length is in metres, while line and dam lengths in this class are in
        /// kilometres.
        /// </summary>
        private Double _averageBridgeLength = 20;

        /// <summary>
        /// Средняя длина мостов, попавших в зону затопления, м.
        /// </summary>
        [Description("Средняя длина мостов, попавших в зону затопления, м")]
        public Double AverageBridgeLength
        {
            get { return _averageBridgeLength; }
            set
            {
                _averageBridgeLength = value;
                OnPropertyChanged("AverageBridgeLength");
            }
        }

        private String _floodZoneWkt;

        /// <summary>
        /// Flood zone geometry as WKT text; its coordinates are read in the system given by
        /// FloodZoneCoordSystemCode, so the two must be set together.
        /// </summary>
        public String FloodZoneWkt
        {
            get { return _floodZoneWkt; }
            set
            {
                _floodZoneWkt = value;
                OnPropertyChanged("FloodZoneWkt");
            }
        }

        private Int32 _floodZoneCoordSystemCode = WGS84;

        /// <summary>
        /// EPSG code for FloodZoneWkt, defaulting to 4326 (WGS 84).
        /// </summary>
        public Int32 FloodZoneCoordSystemCode
        {
            get { return _floodZoneCoordSystemCode; }
            set
            {
                _floodZoneCoordSystemCode = value;
                OnPropertyChanged("FloodZoneCoordSystemCode");
            }
        }
    }
}
