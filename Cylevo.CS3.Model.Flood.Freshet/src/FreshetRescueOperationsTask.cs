/*
 * Bundles one freshet rescue-operations calculation: its input, its result and an IsResult flag,
 * each raising PropertyChanged when replaced.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Cylevo.CS3.Model.Flood.Freshet {
    public class FreshetRescueOperationsTask : INotifyPropertyChanged {
        /// <summary>
        /// Starts with a fresh input object, while Result stays null until assigned; IsResult is
        /// set separately, and nothing here keeps it in step with Result.
        /// </summary>
        private FreshetRescueOperationsInputData _rescueWorksInputData = new FreshetRescueOperationsInputData();
        public FreshetRescueOperationsInputData InputData {
            get => _rescueWorksInputData;
            set {
                _rescueWorksInputData = value;
                OnPropertyChanged(nameof(InputData));
            }
        }

        private FreshetRescueOperationsResult _repairWorksResult;
        public FreshetRescueOperationsResult Result {
            get => _repairWorksResult;
            set {
                _repairWorksResult = value;
                OnPropertyChanged(nameof(Result));
            }
        }

        private bool _isResult;
        public bool IsResult {
            get => _isResult;
            set {
                _isResult = value;
                OnPropertyChanged(nameof(IsResult));
            }
        }

        #region Инфрастуктура INotifyPropertyChanged

        /// <summary>
        /// Applies NonSerialized to the event's backing field, so serializers that honour it skip
        /// the subscriber list.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler? PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
