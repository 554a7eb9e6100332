/*
 * Pairs the inputs of a multi-storage calculation with its result and a flag that says whether a
 * result exists. Each setter stores the value and raises PropertyChanged with its own name.
 * IsResult is set separately from Result and is not derived from it, so callers must keep the two
 * consistent; nothing in this class sets either one.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Cylevo.CS3.Model.AhovRd90
{
    [Serializable]
    public class AhovRd90MultiTask : INotifyPropertyChanged
    {
        private AhovRd90MultiInputData _inputData;
        private AhovRd90MultiResult _result;
        private bool _isResult;

        /// <summary>
        /// Исходные данные
        /// </summary>
        public AhovRd90MultiInputData InputData
        {
            get
            {
                return _inputData;
            }
            set
            {
                _inputData = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Результат
        /// </summary>
        public AhovRd90MultiResult Result
        {
            get
            {
                return _result;
            }
            set
            {
                _result = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Есть ли результат
        /// </summary>
        public bool IsResult
        {
            get { return _isResult; }
            set
            {
                _isResult = value;
                OnPropertyChanged();
            }
        }

        #region INotifyPropertyChanged members

        /// <summary>
        /// Handlers are not serialized, so after a restore the event is null until views subscribe
        /// again.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each setter passes its own name through CallerMemberName. Raising is skipped when the
        /// delegate is null, that is, when nobody is subscribed.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

    }

}
