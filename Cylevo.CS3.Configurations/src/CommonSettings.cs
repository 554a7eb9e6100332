using System;
using System.Configuration;
using System.Diagnostics;
using System.Xml;
using Cylevo.CS3.Common.Settings;

namespace Cylevo.CS3.Configurations
{
    /// <summary>
    /// Секция общих настроек задач (Cylevo.Configuration): поставщики данных, настройки задач,
    /// отчётов и подключаемых задач.
    /// </summary>
    public class CommonSettings : ConfigurationSection
    {
        public const string SECTION_NAME = "Cylevo.Configuration";

        private static CommonSettings _instance;

        /// <summary>
        /// Текущие настройки: загруженные <see cref="FromXml"/>, иначе секция конфигурационного
        /// файла приложения (null, если её нет).
        /// </summary>
        public static CommonSettings Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = (CommonSettings)ConfigurationManager.GetSection(SECTION_NAME);
                }
                return _instance;
            }
        }

        /// <summary>
        /// Загружает настройки из отдельного файла (корневой элемент Cylevo.Configuration) и делает
        /// их текущими.
        /// </summary>
        /// <returns>Признак успешной загрузки</returns>
        public static bool FromXml(string fileName)
        {
            try
            {
                var settings = new CommonSettings();
                using (var reader = XmlReader.Create(fileName))
                {
                    reader.MoveToContent();
                    settings.DeserializeSection(reader);
                }
                _instance = settings;
                return true;
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Ошибка загрузки настроек из файла '{fileName}': {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Область действия настроек (WKT, WGS 84); читается при выборе файла настроек.
        /// </summary>
        [ConfigurationProperty("areaWKT", IsRequired = false)]
        public string AreaWKT
        {
            get { return (string)this["areaWKT"]; }
        }

        /// <summary>
        /// Код системы координат расчётов
        /// </summary>
        [ConfigurationProperty("defaultCS", IsRequired = false, DefaultValue = 4326)]
        public int DefaultCS
        {
            get { return (int)this["defaultCS"]; }
        }

        /// <summary>
        /// Каталог для выходных файлов (отчётов)
        /// </summary>
        [ConfigurationProperty("outputPath", IsRequired = false, DefaultValue = "")]
        public string OutputPath
        {
            get { return (string)this["outputPath"]; }
        }

        [ConfigurationProperty("providers", IsRequired = false)]
        public ProvidersElement Providers
        {
            get { return (ProvidersElement)this["providers"]; }
        }

        [ConfigurationProperty("taskSettings", IsRequired = false)]
        public TaskSettingsElement TaskSettings
        {
            get { return (TaskSettingsElement)this["taskSettings"]; }
        }

        [ConfigurationProperty("reportSettings", IsRequired = false)]
        public ReportSettingsElement ReportSettings
        {
            get { return (ReportSettingsElement)this["reportSettings"]; }
        }

        /// <summary>
        /// Настройки модулей расчёта (<see cref="EngineTaskElement"/>)
        /// </summary>
        [ConfigurationProperty("engineTasks", IsRequired = false)]
        [ConfigurationCollection(typeof(EngineTaskElement), AddItemName = "task")]
        public ConfigurationElementCollection<EngineTaskElement> EngineTasks
        {
            get { return (ConfigurationElementCollection<EngineTaskElement>)this["engineTasks"]; }
        }

        /// <summary>
        /// Подключаемые задачи службы задач
        /// </summary>
        [ConfigurationProperty("dynamicTasks", IsRequired = false)]
        [ConfigurationCollection(typeof(DynamicTaskElement), AddItemName = "task")]
        public ConfigurationElementCollection<DynamicTaskElement> DynamicTasks
        {
            get { return (ConfigurationElementCollection<DynamicTaskElement>)this["dynamicTasks"]; }
        }
    }
}
