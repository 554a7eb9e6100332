using System;
using System.CodeDom.Compiler;
using System.Configuration;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Cylevo.CS3.Service.Wcf.Weather.Properties
{
    [CompilerGenerated]
    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0.0.0")]
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings) (Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("РосГидромет, OpenWeatherMap")]
        public string ProviderPriorityList
        {
            get { return ((string) (this["ProviderPriorityList"])); }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("02:00:00")]
        public TimeSpan ConfidenceTimeslot
        {
            get { return ((TimeSpan) (this["ConfidenceTimeslot"])); }
        }
    }
}
