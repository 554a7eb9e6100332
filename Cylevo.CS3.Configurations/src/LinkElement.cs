/*
 * Reads one link setting from configuration: a required layer name, an optional linkType that
 * falls back to LinkType.spatial_intersect, and an optional boolean that defaults to true. Each
 * property only casts the stored attribute value.
 */
using System;
using System.Configuration;

namespace Cylevo.CS3.Configurations
{
    public class LinkElement : ConfigurationElement
    {
        [ConfigurationProperty("layer", IsKey = false, IsRequired = true)]
        public String Layer
        {
            get
            {
                return (String)this["layer"];
            }
        }

        [ConfigurationProperty("linkType", IsKey = false, IsRequired = false, DefaultValue = LinkType.spatial_intersect)]
        public LinkType LinkType
        {
            get
            {
                return (LinkType)this["linkType"];
            }
        }

        /// <summary>
        /// The key is matched exactly as spelled here, so the XML attribute must read
        /// owerwriteGeometry.
        /// </summary>
        [ConfigurationProperty("owerwriteGeometry", IsRequired = false, DefaultValue = true)]
        public bool OwerwriteGeometry
        {
            get
            {
                return (bool)this["owerwriteGeometry"];
            }
        }
    }
}
