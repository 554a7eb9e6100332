namespace Cylevo.InterMap.Properties {
    
    
    /// <summary>
    /// Настройки сборки (раздел applicationSettings/Cylevo.InterMap.Properties.Settings файла конфигурации)
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// Папка с поставщиками данных
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DataProvidersFolder {
            get {
                return ((string)(this["DataProvidersFolder"]));
            }
        }
        
        /// <summary>
        /// Папка с поставщиками проектов
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ProjectProvidersFolder {
            get {
                return ((string)(this["ProjectProvidersFolder"]));
            }
        }
    }
}
