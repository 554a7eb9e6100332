/*
 * Single opv layer entry; its NaturalHazardLayerName property reads the opvLayerName attribute.
 */
using System.Configuration;

namespace Cylevo.CS3.Configurations.Tasks
{
    public class OpvLayerElement : ConfigurationElement
    {
        [ConfigurationProperty("opvLayerName", IsRequired = false)]
        public string NaturalHazardLayerName { get { return (string)this["opvLayerName"]; } }
    }
}
