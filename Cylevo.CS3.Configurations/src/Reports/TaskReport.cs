/*
 * Base report settings: a required template path and optional map snapshots, with a by-name
 * snapshot lookup that the report subclasses inherit.
 */
using Cylevo.CS3.Common.Settings;
using System;
using System.Configuration;
using System.Diagnostics;
using System.Linq;

namespace Cylevo.CS3.Configurations.Reports
{
    public class TaskReport : ConfigurationElement
    {
        [ConfigurationProperty("reportTemplatePath", IsRequired = true)]
        public string ReportTemplatePath { get { return (string)this["reportTemplatePath"]; } }

        [ConfigurationProperty("mapSnapshots", IsDefaultCollection = false, IsRequired = false, IsKey = false)]
        [ConfigurationCollection(typeof(MapSnapshot), AddItemName = "mapSnapshot")]
        public ConfigurationElementCollection<MapSnapshot> MapSnapshots
        {
            get { return (ConfigurationElementCollection<MapSnapshot>)this["mapSnapshots"]; }
        }

        public MapSnapshot GetMapSnapshot(string name)
        {
            // Matches while ignoring case by calling ToLower on both sides. The name must not be
            // null, and two snapshots whose names differ only in case make SingleOrDefault throw.
            var ms = this.MapSnapshots.SingleOrDefault(p => String.Equals(p.Name.ToLower(), name.ToLower()));
            // When nothing matches, the method only logs a trace error, and the caller gets null.
            if (ms == null)
            {
                Trace.TraceError("Не заданы настройки для симка карты '" + name + "'");
            }
            return ms;
        }
    
    }
}
