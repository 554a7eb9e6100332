/*
 * Holds a fire calculation result: three observable zone collections (fire zones, people zones and
 * people zones with damage probabilities), an emergency-zone WKT string, a coordinate system code
 * and population data. The constructor starts the three collections empty, and GelAllZones
 * flattens them into one list of AccidentZoneExtended records.
 */
using System;
using System.Collections.ObjectModel;
using Cylevo.CS3.Model.Common;

namespace Cylevo.CS3.Model.Fire
{
    [Serializable]
    public class FireResult : NotifyPropertyChangedBase, IExtendedEmergencyZoneResult
    {
        private ObservableCollection<FireZone> _fireZones;
        private ObservableCollection<FireZone> _peopleZones;
        private ObservableCollection<FireProbabilityZone> _peopleProbabilityZones;
        private string _emergencyZoneWkt;
        private int _coordSystemCode;

        /// <summary>
        /// Creating the collections here lets GelAllZones run on a new result without null checks,
        /// giving an empty list until zones are added.
        /// </summary>
        public FireResult()
        {
            FireZones = new ObservableCollection<FireZone>();
            PeopleZones = new ObservableCollection<FireZone>();
            PeopleProbabilityZones = new ObservableCollection<FireProbabilityZone>();
        }

        /// <summary>
        /// Зоны пожара
        /// </summary>
        public ObservableCollection<FireZone> FireZones
        {
            get { return _fireZones; }
            // Assigning a new collection raises this notification, while adding or removing items
            // raises the collection's own CollectionChanged event instead.
            set
            {
                _fireZones = value;
                OnPropertyChanged("FireZones");
            }
        }

        /// <summary>
        /// Для людей
        /// </summary>
        public ObservableCollection<FireZone> PeopleZones
        {
            get { return _peopleZones; }
            set
            {
                _peopleZones = value;
                OnPropertyChanged("PeopleZones");
            }
        }

        /// <summary>
        /// Для людей с вероятностями поражения
        /// </summary>
        public ObservableCollection<FireProbabilityZone> PeopleProbabilityZones
        {
            get { return _peopleProbabilityZones; }
            set
            {
                _peopleProbabilityZones = value;
                OnPropertyChanged("PeopleProbabilityZones");
            }
        }

        public string EmergencyZoneWkt
        {
            get { return _emergencyZoneWkt; }
            set
            {
                _emergencyZoneWkt = value;
                OnPropertyChanged("EmergencyZoneWkt");
            }
        }

        public int CoordSystemCode
        {
            get { return _coordSystemCode; }
            set
            {
                _coordSystemCode = value;
                OnPropertyChanged("CoordSystemCode");
            }
        }


        /// <summary>
        /// Auto-property that is null until assigned and raises no change notification.
        /// </summary>
        public AccidentZonePopulation[] AccidentZonePopulations { get; set; }

        /// <summary>
        /// Copies each zone's title, WKT, coordinate system code and radius, in order: fire zones,
        /// then people zones, then probability zones, with isPoint false for every entry. For
        /// example, 2 fire, 1 people and 3 probability zones give 6 entries, with the fire zones at
        /// indices 0 and 1. Thermal intensity and the probability Value are not carried over.
        /// </summary>
        public System.Collections.Generic.List<AccidentZoneExtended> GelAllZones()
        {
            var list = new System.Collections.Generic.List<AccidentZoneExtended>();
            // Throws NullReferenceException if any of the three collection properties has been set
            // to null.
            foreach (var zone in FireZones)
            {
                list.Add(new AccidentZoneExtended()
                {
                    TitleZone = zone.Title,
                    ZoneWkt = zone.Wkt,
                    CoordSystemCode = zone.CoordSystemCode,
                    isPoint = false,
                    Radius = zone.Radius,
                });
            }
            foreach (var zone in PeopleZones)
            {
                list.Add(new AccidentZoneExtended()
                {
                    TitleZone = zone.Title,
                    ZoneWkt = zone.Wkt,
                    CoordSystemCode = zone.CoordSystemCode,
                    isPoint = false,
                    Radius = zone.Radius,
                });
            }
            // FireProbabilityZone derives from FireZone, so the same fields are read here.
            foreach (var zone in PeopleProbabilityZones)
            {
                list.Add(new AccidentZoneExtended()
                {
                    TitleZone = zone.Title,
                    ZoneWkt = zone.Wkt,
                    CoordSystemCode = zone.CoordSystemCode,
                    isPoint = false,
                    Radius = zone.Radius,
                });
            }
            return list;
        }
    }
}
