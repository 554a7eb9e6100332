/*
 * Describes one stored substance by name, mass, unit text and bund arrangement. Each setter stores
 * its value and raises PropertyChanged with its property's name.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Cylevo.CS3.Model.AhovRd90
{
    /// <summary>
    /// KnownType registers NotBund, SeparateBund and GroupBund with data-contract serialization, so
    /// objects of those types in this graph can be read back by a DataContractSerializer.
    /// </summary>
    [Serializable]
    [KnownType(typeof (NotBund))]
    [KnownType(typeof(SeparateBund))]
    [KnownType(typeof(GroupBund))]
    public class Storage : INotifyPropertyChanged
    {
        private string _chemicalAgentName;
        private double _mass;
        private string _storageUnit;

        /// <summary>
        /// Null until assigned, because no default bund is created here.
        /// </summary>
        private PalletBunds _bund;

        #region Реализация INotifyPropertyChanged
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Setters pass their own names. Raising is skipped while no handler is attached.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
        public string ChemicalAgentName
        {
            get { return _chemicalAgentName; }
            set { _chemicalAgentName = value; OnPropertyChanged(); } 
        }

        public double Mass
        {
            get { return _mass; }
            set { _mass = value; OnPropertyChanged(); }
        }

        public string StorageUnit
        {
            get { return _storageUnit; }
            set { _storageUnit = value; OnPropertyChanged(); }
        }

        public PalletBunds Bund
        {
            get { return _bund; }
            set { _bund = value; OnPropertyChanged(); }
        }
    }
}
