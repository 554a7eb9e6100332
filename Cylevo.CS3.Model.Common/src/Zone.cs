namespace Cylevo.CS3.Model.Common
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Класс области оптимальных позиций на местности.
    /// </summary>
    [DataContract]
    public class Zone : NotifyPropertyChangedBase
    {
        #region Private Fields

        /// <summary>
        /// Наименование области.
        /// </summary>
        private string _title;

        /// <summary>
        /// Область в формате Wkt;
        /// </summary>
        private string _wkt;

        /// <summary>
        /// Код системы координат для Wkt.
        /// </summary>
        private int _coordSystemCode;

        /// <summary>
        /// Пустая область.
        /// </summary>
        private bool _isEmpty;

        /// <summary>
        /// Комментарии к области.
        /// </summary>
        private string _comments;

        /// <summary>
        /// Порядок отображения.
        /// </summary>
        private int _order;

        #endregion

        #region Public Properties

        /// <summary>
        /// Наименование области.
        /// </summary>
        [DataMember]
        public string Title
        {
            get => _title;

            set
            {
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// Область в формате Wkt;
        /// </summary>
        [DataMember]
        public string Wkt
        {
            get => _wkt;

            set
            {
                _wkt = value;
                OnPropertyChanged(nameof(Wkt));
            }
        }

        /// <summary>
        /// Код системы координат для Wkt.
        /// </summary>
        [DataMember]
        public int CoordSystemCode
        {
            get => _coordSystemCode;

            set
            {
                _coordSystemCode = value;
                OnPropertyChanged(nameof(CoordSystemCode));
            }
        }

        /// <summary>
        /// Пустая область.
        /// </summary>
        [DataMember]
        public bool IsEmpty
        {
            get => _isEmpty;

            set
            {
                _isEmpty = value;
                OnPropertyChanged(nameof(IsEmpty));
            }
        }

        /// <summary>
        /// Комментарии к области.
        /// </summary>
        [DataMember]
        public string Comments
        {
            get => _comments;

            set
            {
                _comments = value;
                OnPropertyChanged(nameof(Comments));
            }
        }

        /// <summary>
        /// Порядок отображения.
        /// </summary>
        [DataMember]
        public int Order
        {
            get => _order;

            set
            {
                _order = value;
                OnPropertyChanged(nameof(Order));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets a string that represents the current object.
        /// </summary>
        /// <returns>Строка.</returns>
        public override string ToString()
        {
            // An empty zone shows no geometry even if Wkt is set.
            if (_isEmpty)
            {
                return Title + ": EMPTY";
            }

            // Keeps at most the first 30 characters. A null Wkt gives "Title: " with nothing after
            // it.
            string wkt = _wkt?.Substring(0, Math.Min(30, Wkt.Length));

            return Title + ": " + wkt;
        }

        #endregion
    }
}
