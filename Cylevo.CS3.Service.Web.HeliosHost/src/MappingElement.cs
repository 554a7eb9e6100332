/*
 * Describes one entry of a mapping collection: a required key that identifies the entry, and an
 * optional configuration file name that lookups return for that key.
 */
using System.Configuration;

namespace Cylevo.CS3.Service.Web.HeliosHost
{
    public class MappingElement : ConfigurationElement
    {
        /// <summary>
        /// Файл конфигурации
        /// </summary>
        [ConfigurationProperty("fileName", IsKey = false, IsRequired = false)]
        public string ConfigurationFileName => (string)this["fileName"];
        /// <summary>
        /// Ключ в таблице сопоставления
        /// </summary>
        [ConfigurationProperty("key", IsKey = true, IsRequired = true)]
        public string Key => (string)this["key"];
    }
}
