namespace Cylevo.InterMap {
    
    
    /// <summary>
    /// Конфигурация раздела KernelSettings
    /// </summary>
    internal class KernelSettings : global::System.Configuration.ApplicationSettingsBase {
        
        public KernelSettings() {
        }

        /// <summary>
        /// Время ожидания соединения с SQL сервером
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int SQLConnectionTimeOut {
            get {
                try {
                    return ((int)(this["SQLConnectionTimeOut"]));
                } catch (global::System.Exception ex) {
                    ex.LogError("ОШИБКА ЧТЕНИЯ KernelSettings.SqlConnectionTimeOut");
                    return 5;
                }
            }
        }
        
        /// <summary>
        ///  Адрес веб-сервиса поставщика проектов
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost/WebProjectProviderService/Service.asmx")]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        public string Cylevo_InterMap_Kernel_WebProjectProviderService_WebProjectProviderService {
            get {
                try {
                    return ((string)(this["Cylevo_InterMap_Kernel_WebProjectProviderService_WebProjectProviderService"]));
                } catch (global::System.Exception ex) {
                    ex.LogError("ОШИБКА ЧТЕНИЯ KernelSettings.Cylevo_InterMap_Kernel_WebProjectProviderService_WebProjectProviderService");
                    return "http://localhost/WebProjectProviderService/Service.asmx";
                }
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool SymbolsForm_LargeIcon {
            get {
                try {
                    return ((bool)(this["SymbolsForm_LargeIcon"]));
                } catch (global::System.Exception ex) {
                    ex.LogError("ОШИБКА ЧТЕНИЯ KernelSettings.SymbolsForm_LargeIcon");
                    return true;
                }
            }
            set {
                try {
                    this["SymbolsForm_LargeIcon"] = value;
                    Save();
                } catch (global::System.Exception ex) {
                    ex.LogError("ОШИБКА СОХРАНЕНИЯ KernelSettings.SymbolsForm_LargeIcon");
                }
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Window")]
        public global::System.Drawing.Color SymbolsForm_BackColor {
            get {
                try {
                    return ((global::System.Drawing.Color)(this["SymbolsForm_BackColor"]));
                } catch (global::System.Exception ex) {
                    ex.LogError("ОШИБКА ЧТЕНИЯ KernelSettings.SymbolsForm_BackColor");
                    return global::System.Drawing.SystemColors.Window;
                }
            }
            set {
                try {
                    this["SymbolsForm_BackColor"] = value;
                    Save();
                } catch (global::System.Exception ex) {
                    ex.LogError("ОШИБКА СОХРАНЕНИЯ KernelSettings.SymbolsForm_BackColor");
                }
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("64, 48")]
        public global::System.Drawing.Size SymbolsForm_PreviewSize {
            get {
                try {
                    return ((global::System.Drawing.Size)(this["SymbolsForm_PreviewSize"]));
                } catch (global::System.Exception ex) {
                    ex.LogError("ОШИБКА ЧТЕНИЯ KernelSettings.SymbolsForm_PreviewSize");
                    return new System.Drawing.Size(64, 48);
                }
            }
            set {
                try {
                    this["SymbolsForm_PreviewSize"] = value;
                    Save();
                } catch (global::System.Exception ex) {
                    ex.LogError("ОШИБКА СОХРАНЕНИЯ KernelSettings.SymbolsForm_PreviewSize");
                }
            }
        }
    }
}
