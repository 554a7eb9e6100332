/*
 * Pairs one set of pool-fire inputs with its result and an IsResult flag, and each setter raises a
 * change notification.
 */
using System;

namespace Cylevo.CS3.Model.Fire.PoolFire
{
    [Serializable]
    public class PoolFireTask : Common.NotifyPropertyChangedBase
    {
        private PoolFireInputData _inputData;

        public PoolFireInputData InputData
        {
            get { return _inputData; }
            set { _inputData = value; OnPropertyChanged("InputData"); }
        }

        private PoolFireResult _result;

        public PoolFireResult Result
        {
            get { return _result; }
            set { _result = value; OnPropertyChanged("Result"); }
        }

        private bool _isResult;

        /// <summary>
        /// Kept separately from Result and not derived from it, so callers must set it themselves
        /// to match.
        /// </summary>
        public bool IsResult
        {
            get { return _isResult; }
            set { _isResult = value; OnPropertyChanged("IsResult"); }
        }
    }
}
