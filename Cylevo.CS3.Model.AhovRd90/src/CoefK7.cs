/*
 * Holds five separate double coefficients. Each setter stores its value and raises PropertyChanged
 * with its property's name; the class does no lookup, interpolation or validation between the
 * values.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Cylevo.CS3.Model.AhovRd90
{
    /// <summary>
    /// Unlike the other model types in this namespace, this class has no [Serializable] attribute,
    /// and its event field is not marked NonSerialized.
    /// </summary>
    public class CoefK7 : INotifyPropertyChanged
    {
        private double _k7TNegative40;
        private double _k7TNegative20;
        private double _k7T0;
        private double _k7T20;
        private double _k7T40;

        #region Реализация INotifyPropertyChanged


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The property name comes from CallerMemberName. Nothing is raised when no handler is
        /// attached.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        public double K7TNegative40
        {
            get { return _k7TNegative40; }
            set { _k7TNegative40 = value; OnPropertyChanged();}
        }

        public double K7TNegative20
        {
            get { return _k7TNegative20; }
            set { _k7TNegative20 = value; OnPropertyChanged(); }
        }

        public double K7T0
        {
            get { return _k7T0; }
            set { _k7T0 = value; OnPropertyChanged(); }
        }

        public double K7T20
        {
            get { return _k7T20; }
            set { _k7T20 = value; OnPropertyChanged(); }
        }

        public double K7T40
        {
            get { return _k7T40; }
            set { _k7T40 = value; OnPropertyChanged(); }
        }
    }
}
