using System;
using Cylevo.CS3.Model.Common;

namespace Cylevo.CS3.Model.ReactorDestruction
{
    /// <summary>
    /// Задача определения параметров аварии на реакторе
    /// </summary>
    [Serializable]
    public class ReactorDestructionTask : NotifyPropertyChangedBase
    {
        private ReactorDestructionTaskInputData _inputData;
        /// <summary>
        /// Null until a result is assigned; readers should check it before use.
        /// </summary>
        private ReactorDestructionResult _result;

        /// <summary>
        /// Входные данные для запуска задачи
        /// </summary>
        public ReactorDestructionTaskInputData InputData
        {
            get { return _inputData; }
            set
            {
                _inputData = value;
                OnPropertyChanged("InputData");
            }
        }

        /// <summary>
        /// Результат расчёта задачи
        /// </summary>
        public ReactorDestructionResult Result
        {
            get { return _result; }
            set
            {
                _result = value;
                OnPropertyChanged("Result");
            }
        }      
    }
}
