/*
 * A FireZone that also carries a numeric zone value, raising a change notification named "Value"
 * when set.
 */
using System;

namespace Cylevo.CS3.Model.Fire
{
    [Serializable]
    public class FireProbabilityZone : FireZone
    {
        private double _value;

        /// <summary>
        /// Значение зоны
        /// </summary>
        public double Value
        {
            get { return _value; }
            set
            {
                _value = value;
                OnPropertyChanged("Value");
            }
        }
    }
}
