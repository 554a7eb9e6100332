namespace Cylevo.CS3.Provider.Fire.Materials.Xml.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        #region Свойства
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        #endregion Свойства
        
        #region Поля
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.SettingsBase.Synchronized(new Settings())));
        #endregion Поля
        
        #region Свойства
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string MaterialsFilePath {
            get {
                return ((string)(this["MaterialsFilePath"]));
            }
        }
        #endregion Свойства
    }
}
