/*
 * Read-only element pairing a required name with a required layers string. If either attribute is
 * missing, the configuration fails to load.
 */
using System.Configuration;

namespace Cylevo.CS3.Configurations.Reports
{
    public class MapLayerElement : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true)]
        public string Name { get { return (string)this["name"]; } }

        [ConfigurationProperty("layers", IsRequired = true)]
        public string Layers { get { return (string)this["layers"]; } }
    }
}
