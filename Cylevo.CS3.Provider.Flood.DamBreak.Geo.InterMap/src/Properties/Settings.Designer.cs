namespace Cylevo.CS3.Provider.Flood.DamBreak.Geo.InterMap.Properties {
    
    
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
        /// <summary>
        /// Слой рек
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Реки")]
        public string RiverLayerName {
            get {
                return ((string)(this["RiverLayerName"]));
            }
        }
        
        /// <summary>
        /// Расстояние поиска реки от точки, м
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public float SearchRiverTolerance {
            get {
                return ((float)(this["SearchRiverTolerance"]));
            }
        }
        
        /// <summary>
        /// Слой водомерных створов (пусто - створы на карте не ищутся)
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string WaterGaugeLayerName {
            get {
                return ((string)(this["WaterGaugeLayerName"]));
            }
        }
        
        /// <summary>
        /// Расстояние поиска створов от линии реки, м
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public float SearchWaterGaugesTolerance {
            get {
                return ((float)(this["SearchWaterGaugesTolerance"]));
            }
        }
        
        /// <summary>
        /// Слой зданий (пусто - здания на карте не ищутся)
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string BuildingLayerName {
            get {
                return ((string)(this["BuildingLayerName"]));
            }
        }
        
        /// <summary>
        /// Поле этажности здания
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Level")]
        public string BuildingTypeFieldName {
            get {
                return ((string)(this["BuildingTypeFieldName"]));
            }
        }
        
        /// <summary>
        /// Поле адреса здания
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Address")]
        public string BuildingAddressFieldName {
            get {
                return ((string)(this["BuildingAddressFieldName"]));
            }
        }
        #endregion Свойства
    }
}
