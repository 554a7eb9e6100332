using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Serialization;
using Cylevo.CS3.Model.Common;

namespace Cylevo.CS3.Service.Wcf.Weather
{
    /// <summary>
    /// Определение часового пояса точки веб-сервисом Google Maps Time Zone API (ответ в XML)
    /// </summary>
    public class GoogleMapsTimeZoneApi
    {
        private const string REQUEST_URL = "https://maps.googleapis.com/maps/api/timezone/xml?location={0},{1}&timestamp={2}&key={3}";

        private static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private readonly string _key;

        /// <param name="key">Ключ Google Maps API</param>
        public GoogleMapsTimeZoneApi(string key)
        {
            _key = key;
        }

        /// <summary>
        /// Получить часовой пояс точки на заданный момент
        /// </summary>
        /// <param name="latitude">Широта</param>
        /// <param name="longitude">Долгота</param>
        /// <param name="dateTimeUtc">Момент времени по UTC (по нему определяется летнее время)</param>
        /// <returns>Ответ сервиса; если пояс не определён, Status отличен от "OK"</returns>
        public TimeZoneResponse GetTZCurrentInfo(double latitude, double longitude, DateTime dateTimeUtc)
        {
            if (string.IsNullOrEmpty(_key))
            {
                return new TimeZoneResponse { Status = "REQUEST_DENIED", ErrorMessage = "Не задан ключ GoogleMapsTimeZoneAPIkey" };
            }

            var url = string.Format(CultureInfo.InvariantCulture, REQUEST_URL, latitude, longitude,
                (long)(dateTimeUtc - UNIX_EPOCH).TotalSeconds, Uri.EscapeDataString(_key));
            try
            {
                using (var client = new WebClient { Encoding = Encoding.UTF8 })
                {
                    var xml = client.DownloadString(url);
                    return (TimeZoneResponse)new XmlSerializer(typeof(TimeZoneResponse)).Deserialize(new StringReader(xml));
                }
            }
            catch (Exception ex)
            {
                return new TimeZoneResponse { Status = "UNKNOWN_ERROR", ErrorMessage = ex.Message };
            }
        }
    }
}
