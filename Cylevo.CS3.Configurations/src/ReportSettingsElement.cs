/*
 * Groups report settings: a map service address, a zone symbol name, one optional nested element
 * per report kind, and two named lists, mapLayers and sizes. GetSize and GetMapLayer look up an
 * entry in those lists by name without regard to case. Callers receive the list element itself or,
 * for map layers, only its Layers string.
 */
using System.Configuration;
using System.Linq;
using Cylevo.CS3.Common.Settings;
using Cylevo.CS3.Configurations.Reports;

namespace Cylevo.CS3.Configurations
{
    public class ReportSettingsElement : ConfigurationElement
    {
        /// <summary>
        /// Falls back to a built-in default address when wmsService is absent.
        /// </summary>
        [ConfigurationProperty("wmsService", IsRequired = false, DefaultValue = "http://localhost/cylevo/gis/api/wms")]
        public string WMSServiceURI
        {
            get
            {
                return (string)this["wmsService"];
            }
        }

        [ConfigurationProperty("warningZoneSymbol", IsRequired = false,
        DefaultValue = "Зона оповещения населения")]
        public string WarningZoneSymbol
        {
            get
            {
                return (string)this["warningZoneSymbol"];
            }
        }

        /// <summary>
        /// Each report element below is optional. When its tag is missing, System.Configuration
        /// still returns an element object holding only that type's defaults, so these getters do
        /// not return null.
        /// </summary>
        [ConfigurationProperty("freshetReport", IsRequired = false)]
        public FreshetReport FreshetReport
        {
            get
            {
                return (FreshetReport)this["freshetReport"];
            }
        }

        [ConfigurationProperty("forestFireReport", IsRequired = false)]
        public ForestFireReport ForestFireReport
        {
            get
            {
                return (ForestFireReport)this["forestFireReport"];
            }
        }

        [ConfigurationProperty("adverseWeatherConditionsReport", IsRequired = false)]
        public AdverseWeatherConditionsReport AdverseWeatherConditionsReport
        {
            get
            {
                return (AdverseWeatherConditionsReport)this["adverseWeatherConditionsReport"];
            }
        }

        [ConfigurationProperty("ahovRd90Report", IsRequired = false)]
        public AhovRd90Report AhovRd90Report
        {
            get
            {
                return (AhovRd90Report)this["ahovRd90Report"];
            }
        }

        [ConfigurationProperty("solidExplosivReport", IsRequired = false)]
        public SolidExplosivReport SolidExplosivReport
        {
            get
            {
                return (SolidExplosivReport)this["solidExplosivReport"];
            }
        }

        [ConfigurationProperty("poolFireReport", IsRequired = false)]
        public PoolFireReport PoolFireReport
        {
            get
            {
                return (PoolFireReport)this["poolFireReport"];
            }
        }

        [ConfigurationProperty("oilSpillageReport", IsRequired = false)]
        public OilSpillageReport OilSpillageReport
        {
            get
            {
                return (OilSpillageReport)this["oilSpillageReport"];
            }
        }

        [ConfigurationProperty("waterSourcePollutionReport", IsRequired = false)]
        public WaterSourcePollutionReport WaterSourcePollutionReport
        {
            get
            {
                return (WaterSourcePollutionReport)this["waterSourcePollutionReport"];
            }
        }

        [ConfigurationProperty("townGasExplosionReport", IsRequired = false)]
        public TownGasExplosionReport TownGasExplosionReport
        {
            get
            {
                return (TownGasExplosionReport)this["townGasExplosionReport"];
            }
        }

        /// <summary>
        /// Because IsDefaultCollection is false, both lists sit in their own wrapper tags:
        /// mapLayers with mapLayer children and sizes with size children.
        /// </summary>
        [ConfigurationProperty("mapLayers", IsDefaultCollection = false, IsRequired = false, IsKey = false)]
        [ConfigurationCollection(typeof(MapLayerElement), AddItemName = "mapLayer")]
        public ConfigurationElementCollection<MapLayerElement> MapLayers
        {
            get
            {
                return (ConfigurationElementCollection<MapLayerElement>)this["mapLayers"];
            }
        }

        [ConfigurationProperty("sizes", IsDefaultCollection = false, IsRequired = false, IsKey = false)]
        [ConfigurationCollection(typeof(SizeElement), AddItemName = "size")]
        public ConfigurationElementCollection<SizeElement> Sizes
        {
            get
            {
                return (ConfigurationElementCollection<SizeElement>)this["sizes"];
            }
        }

        /// <summary>
        /// Compares lower-cased names. Returns null when nothing matches and throws
        /// InvalidOperationException when more than one entry matches. A null name argument throws
        /// NullReferenceException.
        /// </summary>
        public SizeElement GetSize(string name)
        {
            return (from p in this.Sizes where string.Equals(p.Name.ToLower(), name.ToLower()) select p).SingleOrDefault();
        }

        /// <summary>
        /// Uses the same name matching as GetSize, so a mapLayer named "Base" is found by "base".
        /// The null-conditional returns null instead of throwing when no entry matches.
        /// </summary>
        public string GetMapLayer(string name)
        {
            return (from p in this.MapLayers where string.Equals(p.Name.ToLower(), name.ToLower()) select p).
                SingleOrDefault()?.Layers;
        }
    }
}
