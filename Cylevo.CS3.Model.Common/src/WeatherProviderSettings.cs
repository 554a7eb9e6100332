namespace Cylevo.CS3.Model.Common
{
    /// <summary>
    /// Настройки провайдера погоды.
    /// </summary>
    public class WeatherProviderSettings
    {
        #region Properties

        /// <summary>
        /// Gets or sets the data update period.
        /// </summary>
        public int DataUpdatePeriod { get; set; }

        /// <summary>
        /// Gets or sets интервал доступности прогноза. В часах, 240 - 10 дней.
        /// </summary>
        public int AvailabilityForecast { get; set; }

        /// <summary>
        /// Gets or sets the ключ для доступа к провайдеру.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Gets or sets the базовый путь для доступа к провайдеру.
        /// </summary>
        public string BaseUri { get; set; }

        /// <summary>
        /// Gets or sets the метео-станции.
        /// </summary>
        public WeatherStation[] Stations { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="WeatherProviderSettings"/> class.
        /// </summary>
        public WeatherProviderSettings()
        {

        }

        #endregion
    }
}
