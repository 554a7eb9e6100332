/*
 * Read-only settings for a flood task. They hold a required coordinate system code, layer names
 * for reservoirs, river cross sections and river lines, a cross-section search tolerance and slope
 * units. Most of these have defaults that apply when the attribute is omitted.
 */
using System.Configuration;

namespace Cylevo.CS3.Configurations.Tasks
{
    public class GaucklerManningFloodTaskElement : ConfigurationElement
    {
        /// <summary>
        /// Required and without a default, so a configuration that lacks it fails to load.
        /// </summary>
        [ConfigurationProperty("coordinateSystemCode", IsRequired = true)]
        public int CoordinateSystemCode { get { return (int)this["coordinateSystemCode"]; } }

        [ConfigurationProperty("reservoirsLayerName", IsRequired = false, DefaultValue = "Водохранилища")]
        public string ReservoirsLayerName { get { return (string)this["reservoirsLayerName"]; } }

        [ConfigurationProperty("riverCrossSectionSearchTolerance", IsRequired = false, DefaultValue = 100d)]
        public double RiverCrossSectionSearchTolerance { get { return (double)this["riverCrossSectionSearchTolerance"]; } }

        [ConfigurationProperty("riverCrossSectionsLayerName", IsRequired = true, DefaultValue = "Створы")]
        public string RiverCrossSectionsLayerName { get { return (string)this["riverCrossSectionsLayerName"]; } }

        [ConfigurationProperty("riverLineLayerName", IsRequired = true, DefaultValue = "Реки")]
        public string RiverLineLayerName { get { return (string)this["riverLineLayerName"]; } }

        /// <summary>
        /// Read as free text; values other than the default permille are not validated here.
        /// </summary>
        [ConfigurationProperty("slopeUnits", IsRequired = false, DefaultValue = "permille")]
        public string SlopeUnits { get { return (string)this["slopeUnits"]; } }
    }
}
