/*
 * Holds the editable inputs for a pool-fire run and reports changes through the inherited
 * OnPropertyChanged so that bound views refresh. The constructor prepares a weather object with
 * its wind and an empty fuel list, so a fresh instance can be read without null checks on those
 * members.
 */
using System;
using System.Collections.ObjectModel;

namespace Cylevo.CS3.Model.Fire.PoolFire
{
    [Serializable]
    public class PoolFireInputData : FireInputData
    {
        public PoolFireInputData()
        {
            _weather = new Common.Weather();
            _weather.Wind = new Common.Wind();
            _fuels = new ObservableCollection<string>();
        }

        private ObservableCollection<string> _fuels;

        /// <summary>
        /// Assigning a new collection replaces the reference and notifies Fuels; handlers attached
        /// to the old collection's CollectionChanged do not move to the new one.
        /// </summary>
        public ObservableCollection<string> Fuels
        {
            get { return _fuels; }
            // The string passed to OnPropertyChanged must match the property name exactly, or
            // bindings on it won't update; this holds for every notifying setter here.
            set { _fuels = value; OnPropertyChanged("Fuels"); }
        }

        private string _fuelName;

        public string FuelName
        {
            get { return _fuelName; }
            set { _fuelName = value; OnPropertyChanged("FuelName"); }
        }

        private double _straitArea;

        public double StraitArea
        {
            get { return _straitArea; }
            set { _straitArea = value; OnPropertyChanged("StraitArea"); }
        }
        
        private double _ambientAirDensity;

        public double AmbientAirDensity
        {
            get { return _ambientAirDensity; }
            set { _ambientAirDensity = value; OnPropertyChanged("AmbientAirDensity"); }
        }
        
        private Common.Weather _weather;

        public Common.Weather Weather
        {
            get { return _weather; }
            set { _weather = value; OnPropertyChanged("Weather"); }
        }

        private TimeSpan _expositionTime;

        public TimeSpan ExpositionTime
        {
            get { return _expositionTime; }
            set { _expositionTime = value; OnPropertyChanged("ExpositionTime"); }
        }

        private double? _openSpacePopulationDensity;
        public double? OpenSpacePopulationDensity
        {
            get { return _openSpacePopulationDensity; }
            // Unlike the other setters, this one raises no change notification, and the value
            // starts as null.
            set { _openSpacePopulationDensity = value; }
        }

        private double _mass;
        public double Mass
        {
            get { return _mass; }
            set { _mass = value; OnPropertyChanged("Mass"); }
        }

        private string _unit;
        public string UnitName
        {
            get { return _unit; }
            set { _unit = value; OnPropertyChanged("UnitName"); }
        }
    }
}
