namespace Cylevo.CS3.Model.Common
{
    using System;

    /// <summary>
    /// Метеостанция с координатами и разницей относительно GMT.
    /// </summary>
    public class WeatherStation
    {
        #region Properties

        /// <summary>
        /// Gets or sets the идентификатор метеостанции.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the название метеостанции.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the широта метеостанции.
        /// </summary>
        public double Latitude { get; set; }

        /// <summary>
        /// Gets or sets the долгота метеостанции.
        /// </summary>
        public double Longitude { get; set; }

        /// <summary>
        /// Gets or sets the смещение под GMT.
        /// </summary>
        public TimeSpan Offset { get; set; }

        #endregion
    }
}
