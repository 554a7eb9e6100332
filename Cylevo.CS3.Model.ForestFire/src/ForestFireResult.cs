using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using Cylevo.CS3.Model.Common;

namespace Cylevo.CS3.Model.ForestFire
{
    /// <summary>
    /// Результат, содержащий данные для расчета зоны лесного пожара через заданные промежутки времени
    /// </summary>
    [Serializable]
    public class ForestFireResult : IExtendedEmergencyZoneResult, INotifyPropertyChanged
    {
        /// <summary>
        /// Зоны лесного пожара через заданные промежутки времени
        /// </summary>
        public ObservableCollection<ForestFireZone> Zones
        {
            get
            {
                return _zones;
            }
            set
            {
                _zones = value;
                OnPropertyChanged(nameof(Zones));
            }
        }

        /// <summary>
        /// Зона распространения проливов после аварии в WKT-формате
        /// </summary>
        public string EmergencyZoneWkt
        {
            get { return _emergencyZoneWkt; }
            set
            {
                _emergencyZoneWkt = value;
                OnPropertyChanged(nameof(EmergencyZoneWkt));
            }
        }

        /// <summary>
        /// Код системы координат, в которой представляются зоны лесного пожара
        /// </summary>
        public int CoordSystemCode
        {
            get { return _coordSystemCode; }
            set
            {
                _coordSystemCode = value;
                OnPropertyChanged(nameof(CoordSystemCode));
            }
        }
        /// <summary>
        /// Формирует списка зон, используя данные класса
        /// </summary>
        /// <returns>Список зон</returns>
        public List<AccidentZoneExtended> GelAllZones()
        {
            var zonesTitle = new List<AccidentZoneExtended>();
            foreach (var zone in Zones)
            {
                zonesTitle.Add(new AccidentZoneExtended
                {
                    TitleZone = $"Зона лесного пожара {Math.Round(zone.Time, 3)} ч. ",
                    ZoneWkt = zone.FireZoneWkt,
                    CoordSystemCode = zone.CoordSystemCode,
                    isPoint = false,
                    Radius = zone.Radius,
                });
            }
            return zonesTitle;
        }


        /// <summary>
        /// Kept out of serialization; after deserialization the event is null, which the
        /// null-conditional invoke tolerates.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Поля
        private ObservableCollection<ForestFireZone> _zones;
        private string _emergencyZoneWkt;
        private int _coordSystemCode;
        #endregion Поля
        /// <summary>
        /// Результаты расчета параметров лесного пожара
        /// </summary>
        public ForestFireResult()
        {
            // Zones starts empty so results can be added, and GelAllZones called, without
            // assigning a collection first.
            _zones = new ObservableCollection<ForestFireZone>();
        }


    }
}
