namespace Cylevo.CS3.Model.Hydrology
{
    using System;

    /// <summary>
    /// Output of one calculation run; the date is copied over only when the input had one.
    /// </summary>
    [Serializable]
    public class GaucklerManningFloodResult
    {
        #region Properties

        /// <summary>
        /// Дата и время.
        /// Будет заполнено в том случае, если дата и время были указаны во входных данных.
        /// </summary>
        public DateTime? DateTime
        {
            get;
            set;
        }

        /// <summary>
        /// Рассчитанные данные по руслу.
        /// Содержит получившиеся значения водопотока и глубин по всем расчетным поперечникам.
        /// </summary>
        public RiverCrossSectionState[] RiverCrossSectionStates
        {
            // Holds one state per computed cross-section, each pointing back to its own
            // cross-section.
            get;
            set;
        }

        #endregion
    }
}
