/*
 * Read-only reactor destruction task settings: buildings and settlement layer names and two
 * integer dose times, all optional with defaults.
 */
using System.Configuration;

namespace Cylevo.CS3.Configurations.Tasks
{
    public class ReactorDestructionTaskElement : ConfigurationElement
    {
        [ConfigurationProperty("buildingsLayerName", IsRequired = false, DefaultValue = "Дома")]
        public string BuildingsLayerName { get { return (string)this["buildingsLayerName"]; } }

        /// <summary>
        /// The integer defaults 240 and 8640 apply only when the attribute is absent. Text that is
        /// not an integer fails conversion when the configuration loads.
        /// </summary>
        [ConfigurationProperty("earlyPhaseDoseTime", IsRequired = false, DefaultValue = 240)]
        public int EarlyPhaseDoseTime { get { return (int)this["earlyPhaseDoseTime"]; } }

        [ConfigurationProperty("middlePhaseDoseTime", IsRequired = false, DefaultValue = 8640)]
        public int MiddlePhaseDoseTime { get { return (int)this["middlePhaseDoseTime"]; } }

        /// <summary>
        /// Reads the settelmentLayerName attribute exactly as it is spelled.
        /// </summary>
        [ConfigurationProperty("settelmentLayerName", IsRequired = false, DefaultValue = "Населенные пункты (полигон)")]
        public string SettelmentLayer { get { return (string)this["settelmentLayerName"]; } }
    }
}
