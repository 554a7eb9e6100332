/*
 * Bundles one forest fire calculation, holding its input data, its result and a flag saying
 * whether a result exists, and notifies listeners whenever any of the three is replaced.
 * CheckInputData validates the input before a calculation by handing it to the input object's own
 * Check.
 */
using Cylevo.CS3.Model.Common;
using System;

using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace Cylevo.CS3.Model.ForestFire
{
    /// <summary>
    /// Задача расчета лесного пожара
    /// </summary>
    [Serializable]
    public class ForestFireTask : INotifyPropertyChanged
    {
        private ForestFireInputData _inputData;
        private ForestFireResult _result;
        /// <summary>
        /// The flag is set on its own and is not kept in step with Result, so it can be true while
        /// Result is null.
        /// </summary>
        private bool _isResult;

        /// <summary>
        /// The handler field is not serialized, and the null-conditional Invoke below keeps raising
        /// harmless after deserialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Исходные данные
        /// </summary>
        public ForestFireInputData InputData
        {
            get { return _inputData; }
            set
            {
                _inputData = value;
                OnPropertyChanged(nameof(InputData));
            }
        }

        /// <summary>
        /// Результат расчета
        /// </summary>
        public ForestFireResult Result
        {
            get { return _result; }
            set
            {
                _result = value;
                OnPropertyChanged(nameof(Result));
            }
        }

        /// <summary>
        /// Флаг наличия результата
        /// </summary>
        public bool IsResult
        {
            get { return _isResult; }
            set
            {
                _isResult = value;
                OnPropertyChanged(nameof(IsResult));
            }
        }

        /// <summary>
        /// Проверка корректности исходных данных
        /// </summary>
        public void CheckInputData()
        {
            // This null test comes first because InputData.Check below could not be called on a
            // null reference.
            if (InputData == null)
                throw new ArgumentNullException(nameof(InputData), @"Не заданы исходные данные задачи.");
            InputData.Check();
        }
    }
}
