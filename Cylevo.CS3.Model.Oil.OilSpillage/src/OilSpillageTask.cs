/*
 * Bundles one oil-spill calculation: its input data, its result and a flag for whether a result is
 * present. Replacing any of the three raises PropertyChanged with that property's name, on every
 * assignment even when the value is unchanged.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Cylevo.CS3.Model.Oil.OilSpillage {
    [Serializable]
    public class OilSpillageTask : INotifyPropertyChanged {
        /// <summary>
        /// The event's backing field is excluded from binary serialization, so subscribers are not
        /// written with the task and a deserialized task starts with no listeners.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            if (PropertyChanged != null) { PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName)); }
        }

        private OilSpillageInputData _inputData;
        public OilSpillageInputData InputData {
            get { return _inputData; }
            set {
                _inputData = value;
                OnPropertyChanged();
            }
        }

        private OilSpillageResult _result;
        public OilSpillageResult Result {
            get { return _result; }
            set {
                _result = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Assigning Result leaves this flag as it was, and so does the reverse; each setter
        /// updates only its own field.
        /// </summary>
        private bool _isResult;
        public bool IsResult {
            get { return _isResult; }
            set {
                _isResult = value;
                OnPropertyChanged();
            }
        }
    }
}
