/*
 * Holds the outcome of an explosion calculation. This covers several collections of probability
 * zones, explosion zones, building damage zones and danger range zones, plus rubble data, an
 * emergency zone WKT with its coordinate system code, and population figures. The constructor
 * fills every collection with an empty instance, so a freshly built result can be enumerated at
 * once. GelAllZones then flattens a subset of these collections into one list of
 * AccidentZoneExtended entries. Most setters raise PropertyChanged after storing the value, and
 * all properties are DataMembers for the DataContract serializer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.Serialization;
using Cylevo.CS3.Model.Common;


namespace Cylevo.CS3.Model.Explosion
{
    /// <summary>
    /// KnownType registers ExplosionProbabilityZone and RangeZone with the DataContract serializer
    /// for this contract.
    /// </summary>
    [DataContract]
    [KnownType(typeof(ExplosionProbabilityZone))]
    [KnownType(typeof(RangeZone))]
    public class ExplosionResult : NotifyPropertyChangedBase, IExtendedEmergencyZoneResult
    {
        #region Private fields

        private ObservableCollection<ExplosionProbabilityZone> _defeatZones;
        private ObservableCollection<ExplosionProbabilityZone> _humanDamageProbabilityZones;
        private ObservableCollection<ExplosionProbabilityZone> _humanTympanumDamageProbabilityZones;
        private ObservableCollection<ExplosionProbabilityZone> _humanBodyImpactDamageProbabilityZones;
        private ObservableCollection<ExplosionProbabilityZone> _humanContusionDamageProbabilityZones;
        private ObservableCollection<RangeZone> _dangerZones;
        private string _emergencyZoneWkt;
        private int _coordSystemCode;
        private ObservableCollection<ExplosionZone> _explosionZones;
        private ObservableCollection<BuildingDamageZone> _buildingDamageZones;
        /// <summary>
        /// The constructor leaves this null, as it does the WKT string and AccidentZonePopulations,
        /// so readers must expect null until these are assigned.
        /// </summary>
        private Rubbles _rubblesData;

        #endregion

        #region Construction

        /// <summary>
        /// The DataContract serializer does not run this constructor when it deserializes, so
        /// afterwards the collections are those in the payload, and a missing one stays null.
        /// DefeatZones and DangerZones are set through their properties, which raises
        /// PropertyChanged for DefeatZones, though no handler can be attached yet.
        /// </summary>
        public ExplosionResult()
        {
            DefeatZones = new ObservableCollection<ExplosionProbabilityZone>();
            _humanDamageProbabilityZones = new ObservableCollection<ExplosionProbabilityZone>();
            _humanTympanumDamageProbabilityZones = new ObservableCollection<ExplosionProbabilityZone>();
            _humanBodyImpactDamageProbabilityZones = new ObservableCollection<ExplosionProbabilityZone>();
            _humanContusionDamageProbabilityZones = new ObservableCollection<ExplosionProbabilityZone>();
            _explosionZones = new ObservableCollection<ExplosionZone>();
            _buildingDamageZones = new ObservableCollection<BuildingDamageZone>();
            DangerZones = new ObservableCollection<RangeZone>();
        }

        #endregion

        #region Proporties

        #region Notify property changed event and others methods

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the name of the property whose setter calls this. When no
        /// handler is attached, nothing is raised.
        /// </summary>
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        [DataMember]
        public ObservableCollection<BuildingDamageZone> BuildingDamageZones
        {
            get => _buildingDamageZones;
            set
            {
                _buildingDamageZones = value;
                OnPropertyChanged();
            }
        }

        [DataMember]
        public Rubbles RubblesData
        {
            get => _rubblesData;
            set
            {
                _rubblesData = value;
                OnPropertyChanged();
            }
        }

        [DataMember]
        public ObservableCollection<ExplosionZone> ExplosionZones
        {
            get => _explosionZones;
            set
            {
                _explosionZones = value;
                OnPropertyChanged();
            }
        }

        [DataMember]
        public ObservableCollection<ExplosionProbabilityZone> DefeatZones
        {
            get => _defeatZones;
            set
            {
                _defeatZones = value;
                OnPropertyChanged();
            }
        }

        [DataMember]
        public ObservableCollection<ExplosionProbabilityZone> HumanDamageProbabilityZones
        {
            get => _humanDamageProbabilityZones;
            // This setter, like the one for DangerZones, stores the collection without raising
            // PropertyChanged, so bindings to the old collection are not told of the swap.
            set => _humanDamageProbabilityZones = value;
        }

        [DataMember]
        public ObservableCollection<ExplosionProbabilityZone> HumanTympanumDamageProbabilityZones
        {
            get => _humanTympanumDamageProbabilityZones;
            set
            {
                _humanTympanumDamageProbabilityZones = value;
                OnPropertyChanged();
            }
        }

        [DataMember]
        public ObservableCollection<ExplosionProbabilityZone> HumanBodyImpactDamageProbabilityZones
        {
            get => _humanBodyImpactDamageProbabilityZones;
            set
            {
                _humanBodyImpactDamageProbabilityZones = value;
                OnPropertyChanged();
            }
        }

        [DataMember]
        public ObservableCollection<ExplosionProbabilityZone> HumanContusionDamageProbabilityZones
        {
            get => _humanContusionDamageProbabilityZones;
            set
            {
                _humanContusionDamageProbabilityZones = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Emergency zone WKT
        /// </summary>
        [DataMember]
        public string EmergencyZoneWkt
        {
            get => _emergencyZoneWkt;
            set
            {
                _emergencyZoneWkt = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Coordinate system code
        /// </summary>
        [DataMember]
        public int CoordSystemCode
        {
            get => _coordSystemCode;
            set
            {
                _coordSystemCode = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Danger zones
        /// </summary>
        [DataMember]
        public ObservableCollection<RangeZone> DangerZones
        {
            get => _dangerZones;
            set => _dangerZones = value;
        }

        /// <summary>
        /// Расчетная плотность населения и количество пострадавших
        /// </summary>
        [DataMember]
        public AccidentZonePopulation[] AccidentZonePopulations { get; set; }

        #endregion

        /// <summary>
        /// Builds a new list on each call in a fixed order: explosion zones, then defeat zones,
        /// then human damage probability zones, then danger zones. The tympanum, body impact,
        /// contusion and building damage collections are not read. Every entry is marked isPoint =
        /// true and copies the title, WKT and coordinate system code, and all but danger zones also
        /// copy the radius. A null collection makes the matching loop throw NullReferenceException.
        /// </summary>
        public List<AccidentZoneExtended> GelAllZones()
        {
            var allZones = new List<AccidentZoneExtended>();

            foreach (var zone in ExplosionZones)
                allZones.Add(new AccidentZoneExtended { TitleZone = zone.Title, ZoneWkt = zone.Wkt,
                    CoordSystemCode = zone.CoordSystemCode, isPoint = true, Radius = zone.Radius });
            foreach (var zone in DefeatZones)
                allZones.Add(new AccidentZoneExtended { TitleZone = zone.Title, ZoneWkt = zone.Wkt,
                    CoordSystemCode = zone.CoordSystemCode, isPoint = true, Radius = zone.Radius });
            foreach (var zone in HumanDamageProbabilityZones)
                allZones.Add(new AccidentZoneExtended { TitleZone = zone.Title, ZoneWkt = zone.Wkt,
                    CoordSystemCode = zone.CoordSystemCode, isPoint = true, Radius = zone.Radius });
            // A danger zone is left out only when its lower limit is above zero and its upper
            // limit is positive infinity. For example, ranges 0 to infinity and 100 to 500 are
            // kept, while 500 to infinity is dropped. Kept zones get IsHumanTollZone = true and
            // keep the default Radius.
            foreach (var zone in DangerZones)
                if (!(zone.Range.LowerLimit > 0) || (zone.Range.UpperLimit != Double.PositiveInfinity))
                    allZones.Add(new AccidentZoneExtended { TitleZone = zone.Title, ZoneWkt = zone.Wkt,
                        CoordSystemCode = zone.CoordSystemCode, isPoint = true, IsHumanTollZone = true});

            return allZones;
        }

    }
}
