namespace Cylevo.CS3.Service.Wcf.Explosion.Bleve.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Cylevo.CS3.Provider.Geo.Osm.OpenStreetGeoService, Cylevo.CS3.Provider.Geo.Osm, Version=1" +
            ".0.0.0, Culture=neutral, PublicKeyToken=null")]
        public string GeoServiceType {
            get {
                return ((string)(this["GeoServiceType"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Cylevo.CS3.Model.Common.XmlProvider`1[[Cylevo.CS3.Model.Explosion.Bleve.ChemicalAgent, K" +
            "ami.CS3.Model.Explosion.Bleve]], Cylevo.CS3.Model.Common, Version=1.0.0.0, Culture" +
            "=neutral, PublicKeyToken=null")]
        public string ChemicalAgentProviderType {
            get {
                return ((string)(this["ChemicalAgentProviderType"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("BleveAgents.xml")]
        public string ChemicalAgentProviderInitString {
            get {
                return ((string)(this["ChemicalAgentProviderInitString"]));
            }
        }
    }
}
