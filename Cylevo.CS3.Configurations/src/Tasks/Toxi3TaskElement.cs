/*
 * Read-only settings for the Toxi3 task: buildings and settlement layer names, a time step for
 * momentary concentrations, a grid step, a calculation distance and three boolean switches. Every
 * setting is optional and falls back to its default when omitted.
 */
using System.Configuration;

namespace Cylevo.CS3.Configurations.Tasks
{
    public class Toxi3TaskElement : ConfigurationElement
    {
        /// <summary>
        /// Uses the same buildingsLayer attribute and the same default as the radioactivity task
        /// element.
        /// </summary>
        [ConfigurationProperty("buildingsLayer", IsRequired = false, DefaultValue = "Дома")]
        public string BuildingsLayerName { get { return (string)this["buildingsLayer"]; } }

        [ConfigurationProperty("settlementLayerName", IsRequired = false, DefaultValue = "Населенные пункты (полигон)")]
        public string SettlementLayerName { get { return (string)this["settlementLayerName"]; } }

        [ConfigurationProperty("momentaryConcentrationsTimeStep", IsRequired = false, DefaultValue = 60d)]
        public double MomentaryConcentrationsTimeStep { get { return (double)this["momentaryConcentrationsTimeStep"]; } }

        [ConfigurationProperty("gridStep", IsRequired = false, DefaultValue = 5d)]
        public double Step { get { return (double)this["gridStep"]; } }
        
        /// <summary>
        /// All three switches default to false, so each one is on only when the configuration sets
        /// it to true explicitly.
        /// </summary>
        [ConfigurationProperty("isCorrectConcentrationInPrimaryCloudCenter", IsRequired = false, DefaultValue = false)]
        public bool IsCorrectConcentrationInPrimaryCloudCenter { get { return (bool)this["isCorrectConcentrationInPrimaryCloudCenter"]; } }
        
        [ConfigurationProperty("isUseCircularSecondaryCloudEnds", IsRequired = false, DefaultValue = false)]
        public bool IsUseCircularSecondaryCloudEnds { get { return (bool)this["isUseCircularSecondaryCloudEnds"]; } }

        /// <summary>
        /// This attribute name starts with a capital I, unlike the others. Configuration attribute
        /// names are case-sensitive, so it must be written exactly this way.
        /// </summary>
        [ConfigurationProperty("IsApplyGravitationalCloudDescent", IsRequired = false, DefaultValue = false)]
        public bool IsApplyGravitationalCloudDescent { get { return (bool)this["IsApplyGravitationalCloudDescent"]; } }

        [ConfigurationProperty("calculationDistance", IsRequired = false, DefaultValue = 10000d)]
        public double CalculationDistance { get { return (double)this["calculationDistance"]; } }
    }
}
