/*
 * Read-only settings for one natural hazard: a key name, a hazard layer name, a sort string and a
 * list of opv layers.
 */
using Cylevo.CS3.Common.Settings;
using System.Configuration;

namespace Cylevo.CS3.Configurations.Tasks
{
    public class NaturalHazardElement : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = false, IsKey = true)]
        public string Name { get { return (string)this["name"]; } }

        [ConfigurationProperty("naturalHazardLayerName", IsRequired = false)]
        public string NaturalHazardLayerName { get { return (string)this["naturalHazardLayerName"]; } }

        /// <summary>
        /// The empty property name with IsDefaultCollection lets opvLayer tags sit directly inside
        /// this element, with no wrapper.
        /// </summary>
        [ConfigurationProperty("", IsDefaultCollection = true, IsRequired = false)]
        [ConfigurationCollection(typeof(OpvLayerElement), AddItemName = "opvLayer")]
        public ConfigurationElementCollection<OpvLayerElement> OpvLayerElements
        {
            get { return (ConfigurationElementCollection<OpvLayerElement>)this[""]; }
        }

        /// <summary>
        /// Defaults to asc; any other string is accepted here without a check.
        /// </summary>
        [ConfigurationProperty("sort", IsRequired = false, DefaultValue = "asc")]
        public string Sort { get { return (string)this["sort"]; } }
    }
}
