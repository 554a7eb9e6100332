/*
 * Holds one task's input data, explosion result and a flag for whether a result exists, and raises
 * PropertyChanged after each setter stores its value so bound listeners can refresh.
 */
using Cylevo.CS3.Model.Explosion;
using System;
using System.ComponentModel;

namespace Cylevo.CS3.Model.Explosion.Bleve
{
    [Serializable]
    public class BleveTask : INotifyPropertyChanged
    {
        private BleveInputData _inputData; // 入力データ
        private ExplosionResult _result; // 計算結果
        private bool _isResult; // 結果有無

        /// <summary>
        /// The event's backing field is left out of serialization, so subscribed handlers are not
        /// serialized along with the task.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public BleveInputData InputData
        {
            get
            {
                return this._inputData;
            }
            set
            {
                this._inputData = value;
                // Raised on every assignment, even when the new value equals the old one.
                OnPropertyChanged("InputData");
            }
        }
        public ExplosionResult Result
        {
            get
            {
                return this._result;
            }
            set
            {
                this._result = value;
                OnPropertyChanged("Result");
            }
        }
        public bool IsResult
        {
            get
            {
                return this._isResult;
            }
            set
            {
                this._isResult = value;
                // Nothing here ties this flag to Result, so callers must keep them consistent.
                OnPropertyChanged("IsResult");
            }
        }
    }
}
