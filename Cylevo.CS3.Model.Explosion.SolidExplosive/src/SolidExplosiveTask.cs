using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;

namespace Cylevo.CS3.Model.Explosion.SolidExplosive
{
    /// <summary>
    /// Задание на расчет динамики воздейтсвия полей избыточного давления в пораженной зоне при 
    /// взрыве конденсированных ВВ
    /// </summary>
    [DataContract]
    public class SolidExplosiveTask : INotifyPropertyChanged
    {
        // Исходные данные для расчета
        private SolidExplosiveInputData _inputData;

        // Результаты расчетов
        private ExplosionResult _result;

        // Признак успешного расчета
        private bool _isResult;

        /// <summary>
        /// The attribute targets the event's backing field, so subscribed views are not carried
        /// along when the task is serialized.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so a bare call from the InputData
        /// setter reports "InputData".
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName]
string propertyName = null)
        {
            // With no subscribers the event is null, and invoking it would throw
            // NullReferenceException.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        /// <summary>
        /// Исходные данные для расчета
        /// </summary>
        [DataMember]
        public SolidExplosiveInputData InputData
        {
            get { return _inputData; }
            set
            {
                _inputData = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Результаты расчетов
        /// </summary>
        [DataMember]
        public ExplosionResult Result
        {
            get { return _result; }
            set
            {
                _result = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Признак успешного расчета
        /// </summary>
        [DataMember]
        public bool IsResult
        {
            get { return _isResult; }
            set
            {
                // Raised on every assignment, even when the value is unchanged.
                _isResult = value;
                OnPropertyChanged();
            }
        }

    }
}
