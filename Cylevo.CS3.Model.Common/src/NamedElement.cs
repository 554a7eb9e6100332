using System;

namespace Cylevo.CS3.Model.Common
{
    /// <summary>
    /// Именованный элемент справочника (вещество, топливо, материал).
    /// </summary>
    [Serializable]
    public class NamedElement : NotifyPropertyChangedBase
    {
        private string _name;

        /// <summary>
        /// Наименование
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }
    }
}
