namespace Cylevo.CS3.Service.Wcf.Flood.DamBreak.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Cylevo.CS3.Provider.Relief.CS2.SqlReliefService, Cylevo.CS3.Provider.Relief.CS2, Version=1.0" +
            ".0.0, Culture=neutral, PublicKeyToken=null")]
        public string ReliefServiceType {
            get {
                return ((string)(this["ReliefServiceType"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Cylevo.CS3.Provider.Flood.DamBreak.Geo.InterMap.InterMapGeoProvider, Cylevo.CS3.Provider.F" +
            "lood.DamBreak.Geo.InterMap, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null")]
        public string GeoProviderType {
            get {
                return ((string)(this["GeoProviderType"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Cylevo.CS3.Provider.Population.PopulationProvider, Cylevo.CS3.Provider.Population, Version" +
            "=1.0.0.0, Culture=neutral, PublicKeyToken=null")]
        public string PopulationProviderType {
            get {
                return ((string)(this["PopulationProviderType"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Cylevo.CS3.Provider.Flood.DamBreak.BuildingType.BuildingTypeProvider, Cylevo.CS3.Provider.F" +
            "lood.DamBreak.BuildingType, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null" +
            "")]
        public string BuildingProviderType {
            get {
                return ((string)(this["BuildingProviderType"]));
            }
        }
    }
}
