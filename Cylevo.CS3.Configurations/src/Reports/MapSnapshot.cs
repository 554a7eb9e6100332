/*
 * Read-only settings for one map snapshot in a report: a required name and layers, plus an
 * optional size name, extent scale and filter.
 */
using System.Configuration;

namespace Cylevo.CS3.Configurations.Reports
{
    public class MapSnapshot : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true)]
        public string Name { get { return (string)this["name"]; } }

        [ConfigurationProperty("layers", IsRequired = true)]
        public string Layers { get { return (string)this["layers"]; } }
        
        /// <summary>
        /// The attribute is sizeName. It is read as a plain string and is not resolved to a size
        /// element here.
        /// </summary>
        [ConfigurationProperty("sizeName", IsRequired = false)]
        public string Size { get { return (string)this["sizeName"]; } }

        [ConfigurationProperty("scaleExtent", IsRequired = false, DefaultValue = 1.1)]
        public double ScaleExtent { get { return (double)this["scaleExtent"]; } }

        [ConfigurationProperty("filter", IsRequired = false)]
        public string Filter { get { return (string)this["filter"]; } }
    }
}
