using System.Configuration;
using Cylevo.CS3.Common.Settings;

namespace Cylevo.CS3.Configurations.Tasks
{
    /// <summary>
    /// Источник данных слоя (таблица, слой поставщика) с сопоставлением полей.
    /// </summary>
    public class SourceElement : ConfigurationElement
    {
        [ConfigurationProperty("name", IsKey = true, IsRequired = true)]
        public string Name
        {
            get { return (string)this["name"]; }
        }

        [ConfigurationProperty("", IsDefaultCollection = true, IsRequired = false)]
        [ConfigurationCollection(typeof(MappingElement), AddItemName = "mapping")]
        public ConfigurationElementCollection<MappingElement> Mappings
        {
            get { return (ConfigurationElementCollection<MappingElement>)this[""]; }
        }
    }

    /// <summary>
    /// Сопоставление: имя поля в задаче (key) — имя поля в источнике (source).
    /// </summary>
    public class MappingElement : ConfigurationElement
    {
        [ConfigurationProperty("key", IsKey = true, IsRequired = true)]
        public string Key
        {
            get { return (string)this["key"]; }
        }

        [ConfigurationProperty("source", IsRequired = true)]
        public string Source
        {
            get { return (string)this["source"]; }
        }
    }
}
