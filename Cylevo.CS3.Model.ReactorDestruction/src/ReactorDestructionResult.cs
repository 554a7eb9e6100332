/*
 * Holds the output of a reactor depressurisation calculation. It keeps ellipse zone groups for
 * gamma exposure and for iodine exposure with and without iodine prophylaxis, plus
 * protective-measure zones for the early and middle phases. It also carries reliability, sanitary,
 * epicenter, trace axis and emergency-zone geometry. The constructor gives every collection an
 * empty ObservableCollection, so callers can enumerate them before a calculation assigns anything.
 * GelAllZones flattens only the two iodine collections into AccidentZoneExtended records. Only
 * some setters raise PropertyChanged: listeners learn when the gamma or protective-measure
 * collections are replaced, but not the iodine collections or the remaining properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using Cylevo.CS3.Model.Common;

namespace Cylevo.CS3.Model.ReactorDestruction
{
    /// <summary>
    /// Результат расчета задачи разгерметизации ядерного реактора
    /// </summary>
    [Serializable]
    [KnownType(typeof(GroupEllipseZone))]
    [KnownType(typeof(EllipseZone))]
    [KnownType(typeof(ProtectiveMeasureZoneWkt))]
    public class ReactorDestructionResult : NotifyPropertyChangedBase, IExtendedEmergencyZoneResult
    {
        /// <summary>
        /// Backs GammaIrradiationZones; it starts empty and is swapped whole by the property
        /// setter.
        /// </summary>
        private ObservableCollection<GroupEllipseZone> _zones;
        /// <summary>
        /// Backs ProtectiveMeasureZonesEarlyPhase and is kept separate from the middle-phase list
        /// in the next field.
        /// </summary>
        private ObservableCollection<ProtectiveMeasureZoneWkt>
            _protectiveMeasureZonesEarlyPhase;

        private ObservableCollection<ProtectiveMeasureZoneWkt>
            _protectiveMeasureZonesMiddlePhase;

        private int _coordSystemCode;
        private Zone _reliabilityZone;

        /// <summary>
        /// Iodine zones without prophylaxis; GelAllZones takes every zone here that is not empty.
        /// </summary>
        private ObservableCollection<GroupEllipseZone> _iodineIrradiationZoneIsNotIodineProphylaxisDone;
        /// <summary>
        /// Iodine zones with prophylaxis; GelAllZones filters these by group name as well as by
        /// emptiness.
        /// </summary>
        private ObservableCollection<GroupEllipseZone> _iodineIrradiationZoneIsIodineProphylaxisDone;

        public ReactorDestructionResult()
        {
            _zones = new ObservableCollection<GroupEllipseZone>();
            _protectiveMeasureZonesEarlyPhase =
                new ObservableCollection<ProtectiveMeasureZoneWkt>();
            _protectiveMeasureZonesMiddlePhase =
                new ObservableCollection<ProtectiveMeasureZoneWkt>();
            _iodineIrradiationZoneIsNotIodineProphylaxisDone=new ObservableCollection<GroupEllipseZone>();
            _iodineIrradiationZoneIsIodineProphylaxisDone = new ObservableCollection<GroupEllipseZone>();
        }

        /// <summary>
        /// Builds a new list from the two iodine collections. It drops empty zones, and from the
        /// prophylaxis set it also drops the group named "Зоны радиоактивного загрязнения
        /// местности". Each remaining zone becomes a non-point, non-toll record whose Radius is
        /// Depth, or 0 when Depth is null. Union removes records that AccidentZoneExtended's Equals
        /// treats as equal. If either collection was set to null, Where throws
        /// ArgumentNullException.
        /// </summary>
        public List<AccidentZoneExtended> GelAllZones()
        {
            return new List<AccidentZoneExtended>()
                .Union(ZonesIsNotIodineProphylaxisDone.Where(z => !z.IsEmpty).Select(z => new AccidentZoneExtended
                {
                    CoordSystemCode = z.CoordSystemCode,
                    TitleZone = z.Title,
                    ZoneWkt = z.Wkt,
                    isPoint = false,
                    IsHumanTollZone = false,
                    Radius = z.Depth ?? 0
                }).ToList())
                .Union(ZonesIsIodineProphylaxisDone.Where(z => !z.IsEmpty && z.GroupName!= "Зоны радиоактивного загрязнения местности").Select(z => new AccidentZoneExtended
                {
                    CoordSystemCode = z.CoordSystemCode,
                    TitleZone = z.Title,
                    ZoneWkt = z.Wkt,
                    isPoint = false,
                    IsHumanTollZone = false,
                    Radius = z.Depth ?? 0
                }).ToList()).ToList();
        }
        
        /// <summary>
        /// Зоны радиоактивного загрязнения
        /// </summary>
        public ObservableCollection<GroupEllipseZone> GammaIrradiationZones
        {
            get { return _zones; }
            set
            {
                _zones = value;
                // The property name is a string literal, so a rename must update this text or
                // listeners will not recognise the change.
                OnPropertyChanged("GammaIrradiationZones");
            }
        }

        /// <summary>
        /// Зоны проведения защитных мероприятий(на ранней фазе)
        /// </summary>
        public ObservableCollection<ProtectiveMeasureZoneWkt> ProtectiveMeasureZonesEarlyPhase
        {
            get { return _protectiveMeasureZonesEarlyPhase; }
            set
            {
                _protectiveMeasureZonesEarlyPhase = value;
                OnPropertyChanged("ProtectiveMeasureZonesEarlyPhase");
            }
        }

        /// <summary>
        /// Зоны проведения защитных мероприятий(на средней фазе)
        /// </summary>
        public ObservableCollection<ProtectiveMeasureZoneWkt> ProtectiveMeasureZonesMiddlePhase
        {
            get { return _protectiveMeasureZonesMiddlePhase; }
            set
            {
                _protectiveMeasureZonesMiddlePhase = value;
                OnPropertyChanged("ProtectiveMeasureZonesMiddlePhase");
            }
        }

        /// <summary>
        /// Зоны облучения от йода при отсутствии йодной профилактики
        /// </summary>
        public ObservableCollection<GroupEllipseZone> ZonesIsNotIodineProphylaxisDone
        {
            get { return _iodineIrradiationZoneIsNotIodineProphylaxisDone; }
            // This setter raises no PropertyChanged, so replacing the collection goes unnoticed by
            // listeners.
            set { _iodineIrradiationZoneIsNotIodineProphylaxisDone = value; }
        }

        /// <summary>
        /// Зоны облучения от йода при наличии йодной профилактики
        /// </summary>
        public ObservableCollection<GroupEllipseZone> ZonesIsIodineProphylaxisDone
        {
            get { return _iodineIrradiationZoneIsIodineProphylaxisDone; }
            set { _iodineIrradiationZoneIsIodineProphylaxisDone = value; }
        }

        /// <summary>
        /// Зона достоверности прогноза в ВКТ
        /// </summary>
        public Zone ReliabilityZone
        {
            get { return _reliabilityZone; }
            set { _reliabilityZone = value; }
        }

        /// <summary>
        /// This and the properties below are auto-properties without change notification.
        /// </summary>
        public Zone SanitaryZone { get; set; }

        public string EpicenterWkt { get; set; }

        public string TraceAxisWkt { get; set; }

        public string EmergencyZoneWkt { get; set; }

        public int CoordSystemCode { get; set; }

        public AffectedObject[] AccidentZonePopulations { get; set; }
    }
}
