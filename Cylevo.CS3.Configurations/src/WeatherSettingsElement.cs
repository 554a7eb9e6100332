/*
 * Settings for getting weather data: a request count and interval, a connection timeout, the
 * service URL and a fallback weather file name. Every attribute is optional with a built-in
 * default, so an empty element yields 3, 5 and 15, the default URL and Weather.xml.
 */
using System.Configuration;

namespace Cylevo.CS3.Configurations
{
    public class WeatherSettingsElement : ConfigurationElement
    {
        [ConfigurationProperty("requestCount", IsRequired = false, DefaultValue = 3)]
        public int RequestCount
        {
            get
            {
                return (int)this["requestCount"];
            }
        }

        [ConfigurationProperty("requestInterval", IsRequired = false, DefaultValue = 5)]
        public int RequestInterval
        {
            get
            {
                return (int)this["requestInterval"];
            }
        }

        /// <summary>
        /// The units of these integers are not fixed here; the code that reads them decides how
        /// they apply.
        /// </summary>
        [ConfigurationProperty("connectionTimeout", IsRequired = false, DefaultValue = 15)]
        public int ConnectionTimeout
        {
            get
            {
                return (int)this["connectionTimeout"];
            }
        }

        [ConfigurationProperty("url", IsRequired = false,
                                DefaultValue = "http://service.example/helios/Weather_v1.3/weatherservice.svc")]
        public string WeatherUrl
        {
            get
            {
                return (string)this["url"];
            }
        }

        [ConfigurationProperty("defaultWeatherFile", IsRequired = false,
                                DefaultValue = "Weather.xml")]
        public string DefaultWeatherFile
        {
            get
            {
                return (string)this["defaultWeatherFile"];
            }
        }
    }
}
