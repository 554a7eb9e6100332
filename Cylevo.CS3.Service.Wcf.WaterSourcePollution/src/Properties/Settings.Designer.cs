namespace Cylevo.CS3.Service.Wcf.WaterSourcePollution.Properties
{
    
    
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
        [global::System.Configuration.DefaultSettingValueAttribute("Cylevo.CS3.Model.Common.XmlProvider`1[[Cylevo.CS3.Model.WaterSourcePollution.ChemicalAgent, Cylevo.CS3.Model.WaterSourcePollution]], Cylevo.CS3.Model.Common, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null")]
        public string ChemicalAgentProviderType {
            get {
                return ((string)(this["ChemicalAgentProviderType"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Cylevo.CS3.Provider.WaterSourcePollution.Geo.InterMap.InterMapGeoProvider, Cylevo.CS3.Prov" +
            "ider.WaterSourcePollution.Geo.InterMap, Version=1.0.0.0, Culture=neutral, PublicK" +
            "eyToken=null")]
        public string GeoProviderType {
            get {
                return ((string)(this["GeoProviderType"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Cylevo.CS3.Provider.WaterSourcePollution.Factors.Xml.FactorsProvider, Cylevo.CS3.Provide" +
            "r.WaterSourcePollution.Factors.Xml, Version=1.0.0.0, Culture=neutral, PublicKeyTo" +
            "ken=null")]
        public string FactorsProviderType {
            get {
                return ((string)(this["FactorsProviderType"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ChemicalAgents.xml")]
        public string ChemicalAgentProviderInitString {
            get {
                return ((string)(this["ChemicalAgentProviderInitString"]));
            }
        }
    }
}
