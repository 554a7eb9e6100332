/*
 * Read-only radioactivity task settings: three acceptance thresholds, layer names for buildings
 * and settlements, a calculation distance and a grid step. Each setting is optional, with a
 * default that applies when the attribute is omitted.
 */
using System.Configuration;

namespace Cylevo.CS3.Configurations.Tasks
{
    public class RadioactivityTaskElement : ConfigurationElement
    {
        [ConfigurationProperty("acceptableDeposition", IsRequired = false, DefaultValue = 0.04)]
        public double AcceptableDeposition { get { return (double)this["acceptableDeposition"]; } }

        [ConfigurationProperty("acceptableDose", IsRequired = false, DefaultValue = 0.005)]
        public double AcceptableDose { get { return (double)this["acceptableDose"]; } }

        [ConfigurationProperty("acceptableDoseRate", IsRequired = false, DefaultValue = 0.0025)]
        public double AcceptableDoseRate { get { return (double)this["acceptableDoseRate"]; } }

        /// <summary>
        /// The attribute is buildingsLayer, without the Name suffix that the property carries.
        /// </summary>
        [ConfigurationProperty("buildingsLayer", IsRequired = false, DefaultValue = "Дома")]
        public string BuildingsLayerName { get { return (string)this["buildingsLayer"]; } }

        [ConfigurationProperty("calculationDistance", IsRequired = false, DefaultValue = 100d)]
        public double CalculationDistance { get { return (double)this["calculationDistance"]; } }

        [ConfigurationProperty("settlementLayerName", IsRequired = false, DefaultValue = "Населенные пункты (полигон)")]
        public string SettlementLayerName { get { return (string)this["settlementLayerName"]; } }

        /// <summary>
        /// Step reads the gridStep attribute and defaults to 50. The Toxi3 task uses the same
        /// attribute name with a default of 5.
        /// </summary>
        [ConfigurationProperty("gridStep", IsRequired = false, DefaultValue = 50d)]
        public double Step { get { return (double)this["gridStep"]; } }
    }
}
