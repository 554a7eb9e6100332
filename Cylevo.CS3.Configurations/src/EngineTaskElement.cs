using System;
using System.Configuration;
using System.Linq;

namespace Cylevo.CS3.Configurations
{
    /// <summary>
    /// Настройки модуля расчёта: имя и набор именованных значений (settings).
    /// </summary>
    public class EngineTaskElement : ConfigurationElement
    {
        /// <summary>
        /// Настройки модуля с заданным именем из текущих общих настроек; null, если их нет.
        /// </summary>
        public static EngineTaskElement FromConfiguration(string name)
        {
            return CommonSettings.Instance?.EngineTasks.SingleOrDefault(t => t.Name == name);
        }

        [ConfigurationProperty("name", IsKey = true, IsRequired = true)]
        public string Name
        {
            get { return (string)this["name"]; }
        }

        [ConfigurationProperty("settings", IsDefaultCollection = false, IsRequired = false)]
        [ConfigurationCollection(typeof(SettingElement), AddItemName = "setting")]
        public Common.Settings.ConfigurationElementCollection<SettingElement> Settings
        {
            get { return (Common.Settings.ConfigurationElementCollection<SettingElement>)this["settings"]; }
        }

        /// <summary>
        /// Значение настройки; ArgumentNullException, если настройки нет.
        /// </summary>
        public string GetSettingValue(string settingName)
        {
            var setting = Settings.SingleOrDefault(s => s.Name == settingName);
            if (setting == null)
            {
                throw new ArgumentNullException(settingName);
            }
            return setting.Value.ValueXml.InnerText;
        }
    }

    /// <summary>
    /// Подключаемая задача службы задач: класс задачи, класс и метод, которые её выполняют.
    /// </summary>
    public class DynamicTaskElement : ConfigurationElement
    {
        [ConfigurationProperty("engineName", IsKey = true, IsRequired = true)]
        public string EngineName
        {
            get { return (string)this["engineName"]; }
        }

        /// <summary>
        /// Имя свойства задачи, которое служит её идентификатором
        /// </summary>
        [ConfigurationProperty("idPropertyName", IsRequired = false, DefaultValue = "Id")]
        public string IdPropertyName
        {
            get { return (string)this["idPropertyName"]; }
        }

        /// <summary>
        /// Класс задачи; null, если не найден
        /// </summary>
        public Type TaskType
        {
            get { return ProviderElement.TypeOf(TaskTypeName); }
        }

        [ConfigurationProperty("taskType", IsRequired = true)]
        private string TaskTypeName
        {
            get { return (string)this["taskType"]; }
        }

        /// <summary>
        /// Класс, выполняющий задачу; null, если не найден
        /// </summary>
        public Type TaskProcessorType
        {
            get { return ProviderElement.TypeOf(TaskProcessorTypeName); }
        }

        [ConfigurationProperty("taskProcessorType", IsRequired = false)]
        private string TaskProcessorTypeName
        {
            get { return (string)this["taskProcessorType"]; }
        }

        [ConfigurationProperty("methodName", IsRequired = false)]
        public string MethodName
        {
            get { return (string)this["methodName"]; }
        }
    }
}
