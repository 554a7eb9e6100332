using System;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using Cylevo.CS3.Common.Settings;
using Cylevo.CS3.Configurations;

namespace Cylevo.CS3.Service.Web.HeliosHost
{
    /// <summary>
    /// Configuration section that maps a request header value or a client IP address to the name of
    /// a configuration file.
    /// </summary>
    public class CS3ConfigurationMappings : ConfigurationSection
    {
        /// <summary>
        /// Контстанта имени секции сопоставления конфигураций
        /// </summary>
        public const string SECTION_NAME = "CS3ConfigurationMappings";

        /// <summary>
        /// Одиночка <see cref="CS3ConfigurationMappings"/>
        /// </summary>
        private static CS3ConfigurationMappings instance;

        /// <summary>
        /// Получить имя файла конфигурации по значению заголовка
        /// </summary>
        /// <param name="headerValue">Значение заголовка</param>
        /// <returns>Имя файла с конфигурацией</returns>
        public string GetConfigurationFileNameByHeader(string headerValue)
        {
            // SingleOrDefault throws if two header keys match the value ignoring case, and a null
            // header value throws on ToLower; no match returns null.
            return HeaderMappings.Cast<MappingElement>().SingleOrDefault(headermapping => string.Equals(headermapping.Key.ToLower(), headerValue.ToLower(), StringComparison.InvariantCultureIgnoreCase))?.ConfigurationFileName;
        }

        /// <summary>
        /// Получить имя файла конфигурации по ip
        /// </summary>
        /// <param name="ip">ip адрес</param>
        /// <returns>Имя файла с конфигурацией</returns>
        public string GetConfigurationFileNameByIP(string ip)
        {
            // Unlike the header lookup, this uses current-culture comparison; duplicate IP keys
            // make SingleOrDefault throw, and no match returns null.
            return IpMappings.Cast<MappingElement>().SingleOrDefault(ipmapping => string.Equals(ipmapping.Key, ip, StringComparison.CurrentCultureIgnoreCase))?.ConfigurationFileName;
        }
        /// <summary>
        /// Действия, следующие после де-сериализации эдемента
        /// </summary>
        protected override void PostDeserialize()
        {
            base.PostDeserialize();
        }
        /// <summary>
        /// Сопоставления по заголовку
        /// </summary>
        [ConfigurationProperty("headerMappings", IsRequired = false)]
        [ConfigurationCollection(typeof(ConfigurationElementCollection<MappingElement>), AddItemName = "headerMapping")]
        public ConfigurationElementCollection<MappingElement> HeaderMappings => (ConfigurationElementCollection<MappingElement>)this["headerMappings"];
        /// <summary>
        /// Экземпляр текущей секции
        /// </summary>
        public static CS3ConfigurationMappings Instance
        {
            get
            {
                // The section is read lazily on first access; if it is absent, instance stays null
                // and every later access reads the configuration again.
                if (instance == null)
                {
                    try
                    {
                        instance = (CS3ConfigurationMappings)ConfigurationManager.GetSection(SECTION_NAME);
                    }
                    catch (Exception e)
                    {
                        Trace.TraceError("При чтении секции сопоставления конфигураций произошла ошибка: " + e.Message + " " + e.StackTrace);
                        // Rethrowing with "throw e" resets the stack trace, so the trace line
                        // above is the place where the original stack is kept.
                        throw e;
                    }

                    if (instance == null)
                    {
                        Trace.TraceWarning($"В конфигурационном файле приложения отсутствует секция '{SECTION_NAME}'.");
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Сопоставления по IP адресу
        /// </summary>
        [ConfigurationProperty("ipMappings", IsRequired = false)]
        [ConfigurationCollection(typeof(ConfigurationElementCollection<MappingElement>), AddItemName = "ipMapping")]
        public ConfigurationElementCollection<MappingElement> IpMappings => (ConfigurationElementCollection<MappingElement>)this["ipMappings"];
    }
}
