using System;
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

        [ConfigurationProperty("calculatedFields", IsRequired = false)]
        [ConfigurationCollection(typeof(CalculatedFieldElement), AddItemName = "field")]
        public ConfigurationElementCollection<CalculatedFieldElement> CalculatedFields
        {
            get { return (ConfigurationElementCollection<CalculatedFieldElement>)this["calculatedFields"]; }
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

        /// <summary>
        /// Тип преобразователя значения (наследник ValueConverter); null, если не задан
        /// </summary>
        public Type Converter
        {
            get { return ProviderElement.TypeOf(ConverterTypeName); }
        }

        [ConfigurationProperty("converter", IsRequired = false)]
        private string ConverterTypeName
        {
            get { return (string)this["converter"]; }
        }

        /// <summary>
        /// Тип значения в задаче; null, если не задан
        /// </summary>
        public Type ResultType
        {
            get { return ProviderElement.TypeOf(ResultTypeName); }
        }

        [ConfigurationProperty("resultType", IsRequired = false)]
        private string ResultTypeName
        {
            get { return (string)this["resultType"]; }
        }

        /// <summary>
        /// Формат строки из полей источника: варианты в угловых скобках, поля в фигурных
        /// </summary>
        [ConfigurationProperty("stringFormat", IsRequired = false)]
        public string StringFormat
        {
            get { return (string)this["stringFormat"]; }
        }
    }

    /// <summary>
    /// Вычисляемое поле: делегат типа delegateType на статический метод method типа type.
    /// </summary>
    public class CalculatedFieldElement : ConfigurationElement
    {
        [ConfigurationProperty("name", IsKey = true, IsRequired = true)]
        public string Name
        {
            get { return (string)this["name"]; }
        }

        public Type DelegateType
        {
            get { return ProviderElement.TypeOf(DelegateTypeName); }
        }

        [ConfigurationProperty("delegateType", IsRequired = true)]
        private string DelegateTypeName
        {
            get { return (string)this["delegateType"]; }
        }

        public Type Type
        {
            get { return ProviderElement.TypeOf(TypeName); }
        }

        [ConfigurationProperty("type", IsRequired = true)]
        private string TypeName
        {
            get { return (string)this["type"]; }
        }

        [ConfigurationProperty("method", IsRequired = true)]
        public string Method
        {
            get { return (string)this["method"]; }
        }
    }
}
