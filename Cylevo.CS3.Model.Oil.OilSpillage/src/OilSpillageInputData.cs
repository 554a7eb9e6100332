using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Cylevo.CS3.Model.Oil.OilSpillage {
    /// <summary>
    /// Входные данные для расчета объема, вылившегося на поверхность земли нефтепродукта 
    /// </summary>
    [Serializable]
    public class OilSpillageInputData:INotifyPropertyChanged {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name. Renaming a property therefore
        /// renames the event it raises, and any binding or handler that matches names as strings
        /// must follow.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            if (PropertyChanged != null) { PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName)); }
        }

        private double _volume;
        /// <summary>
        /// Setters accept any double, including zero, negatives and NaN. No range is checked here,
        /// and no check links CapacityFillingLevel or CapacityHoleLevel to CapacityHeight either.
        /// </summary>
        public double Volume {
            get { return _volume; }
            set {
                _volume = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// TimeSpan defaults to zero, so an unset duration reads as zero, not as missing.
        /// </summary>
        private TimeSpan _spillageTime;
        public TimeSpan SpillageTime {
            get { return _spillageTime; }
            set {
                _spillageTime = value;
                OnPropertyChanged();
            }
        }

        // для аварийных ситуаций связанных с нарушением целости трубопровода
        private double _holeDiameter;
        public double HoleDiameter {
            get { return _holeDiameter; }
            set {
                _holeDiameter = value;
                OnPropertyChanged();
            }
        }

        // для аварийных ситуаций связанных с нарушением целости трубопровода // ТКП 051-2007 п. A.2.5
        private double _flowingFactor;
        public double FlowingFactor {
            get { return _flowingFactor; }
            set {
                _flowingFactor = value;
                OnPropertyChanged();
            }
        }

        // для вычисления массы порлитого нефтепродуккта по сценарию "РАЗГЕРМЕТИЗАЦИЯ ТРУБОПРОВОДА" // ТКП 051-2007 п. A.2.5
        private double _pipelineLength;
        public double PipelineLength {
            get { return _pipelineLength; }
            set {
                _pipelineLength = value;
                OnPropertyChanged();
            }
        }

        // для вычисления массы порлитого нефтепродуккта по сценарию "РАЗГЕРМЕТИЗАЦИЯ ТРУБОПРОВОДА" // ТКП 051-2007 п. A.2.5
        private double _pipelineDiameter;
        public double PipelineDiameter {
            get { return _pipelineDiameter; }
            set {
                _pipelineDiameter = value;
                OnPropertyChanged();
            }
        }

        // для вычисления массы порлитого нефтепродуккта по сценарию "РАЗГЕРМЕТИЗАЦИЯ ТРУБОПРОВОДА" // ТКП 051-2007 п. A.2.5
        private double _pipelineOilSpeed;
        public double PipelineOilSpeed {
            get { return _pipelineOilSpeed; }
            set {
                _pipelineOilSpeed = value;
                OnPropertyChanged();
            }
        }

        // для аварийных ситуаций связанных с обрушением резервуара
        private double _capacityVolume;
        public double CapacityVolume {
            get { return _capacityVolume; }
            set {
                _capacityVolume = value;
                OnPropertyChanged();
            }
        }
        // для аварийных ситуаций связанных с обрушением резервуара
        private double _capacityHeight;
        public double CapacityHeight {
            get { return _capacityHeight; }
            set {
                _capacityHeight = value;
                OnPropertyChanged();
            }
        }
        // для аварийных ситуаций связанных с обрушением резервуара
        private double _capacityFillingLevel;
        public double CapacityFillingLevel {
            get { return _capacityFillingLevel; }
            set {
                _capacityFillingLevel = value;
                OnPropertyChanged();
            }
        }
        // для аварийных ситуаций связанных с обрушением резервуара
        private double _capacityHoleLevel;
        public double CapacityHoleLevel {
            get { return _capacityHoleLevel; }
            set {
                _capacityHoleLevel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Проивзодили трубопроводом или нет
        /// </summary>
        private bool _isPipeline;
        /// <summary>
        /// Nothing in this class ties the scenario flag to the field groups. Pipeline values and
        /// tank values can both be set at once, and switching the flag clears neither group.
        /// </summary>
        public bool IsPipeline {
            get { return _isPipeline; }
            set {
                _isPipeline = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Задали объем или вычислили
        /// </summary>
        private bool _isVolume;
        /// <summary>
        /// Volume and the scenario values are stored side by side. Nothing here recomputes Volume
        /// or keeps it consistent with them when either changes.
        /// </summary>
        public bool IsVolume {
            get { return _isVolume; }
            set {
                _isVolume = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Unset coordinates read as 0, which cannot be told apart from a real zero latitude or
        /// longitude.
        /// </summary>
        private double _latitude;
        public double Latitude
        {
            get { return _latitude; }
            set {
                _latitude = value;
                OnPropertyChanged();
            }
        }
        private double _longitude;
        public double Longitude
        {
            get { return _longitude; }
            set {
                _longitude = value;
                OnPropertyChanged(); 
            }
        }
        private DateTime _accidentDateTime;
        /// <summary>
        /// Дата и время аварии
        /// </summary>
        public DateTime AccidentDateTime
        {
            get { return _accidentDateTime; }
            set
            {
                _accidentDateTime = value;
                OnPropertyChanged();
            }
        }
        private int _inputCoordSystemCode;
        public int InputCoordSystemCode
        {
            get { return _inputCoordSystemCode; }
            set
            {
                _inputCoordSystemCode = value;
                OnPropertyChanged();
            }
        }
        private int _outputCoordSystemCode;
        public int OutputCoordSystemCode
        {
            get { return _outputCoordSystemCode; }
            set
            {
                _outputCoordSystemCode = value;
            }
        }


    }
}
