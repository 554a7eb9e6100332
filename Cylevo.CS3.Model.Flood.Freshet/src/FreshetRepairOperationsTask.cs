/*
 * Bundles one repair-volume calculation: its input parameters, its result and a flag marking the
 * result as usable, all raising PropertyChanged when replaced. A new task starts with default
 * inputs, no result and the flag off. Only replacing InputData or Result notifies here, so
 * listeners must also subscribe to those objects to see changes inside them.
 */
using System.ComponentModel;

namespace Cylevo.CS3.Model.Flood.Freshet
{
    /// <summary>
    /// Задача расчета объема работ по ликвидации последствий гидрометеорологической опасности.
    /// </summary>
    public class FreshetRepairOperationsTask : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts with a fresh input object, so InputData can be read and edited without any setup.
        /// The setter still accepts null.
        /// </summary>
        private FreshetRepairOperationsInputData _repairWorksInputData = new FreshetRepairOperationsInputData();
        private FreshetRepairOperationsResult _repairWorksResult;
        /// <summary>
        /// Nothing in this class links this flag to Result: assigning or clearing Result leaves it
        /// unchanged, so callers must keep the two consistent.
        /// </summary>
        private bool _isResult;

        /// <summary>
        /// Входные данные.
        /// </summary>
        public FreshetRepairOperationsInputData InputData
        {
            get { return _repairWorksInputData; }
            set
            {
                _repairWorksInputData = value;
                OnPropertyChanged("InputData");
            }
        }

        /// <summary>
        /// Результат расчета.
        /// </summary>
        public FreshetRepairOperationsResult Result
        {
            get { return _repairWorksResult; }
            set
            {
                _repairWorksResult = value;
                OnPropertyChanged("Result");
            }
        }

        /// <summary>
        /// Является ли результат рабочим.
        /// </summary>
        public bool IsResult
        {
            get { return _isResult; }
            set
            {
                _isResult = value;
                OnPropertyChanged("IsResult");
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2236:CallBaseClassMethodsOnISerializableTypes")]
        [field: System.NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.Runtime.CompilerServices.CompilerGenerated()]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // As in the result class, the handler is copied to a local before the check, so a
            // concurrent unsubscribe cannot cause a null invocation.
            var propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
