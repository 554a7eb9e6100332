using System.Runtime.Serialization;

namespace Cylevo.CS3.Model.Common
{
    /// <summary>
    /// Зона с числовым значением (вероятность, глубина и т.п.)
    /// </summary>
    [DataContract]
    public class ProbabilityZone : Zone
    {
        private double _value;

        [DataMember]
        public double Value
        {
            get => _value;

            set
            {
                _value = value;
                OnPropertyChanged(nameof(Value));
            }
        }
    }
}
