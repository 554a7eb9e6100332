/*
 * Configures the dusty mix task: the agent provider type as a string, the provider's init string,
 * and the share of combustible dust in the cloud, which is 0.1 by default. All three are optional
 * and only stored here.
 */
using System.Configuration;

namespace Cylevo.CS3.Configurations.Tasks
{
    public class DustyMixTaskElement : ConfigurationElement
    {
        [ConfigurationProperty("agentProviderInitString", IsRequired = false,
        DefaultValue = "Dusts.xml")]
        public string AgentProviderInitString
        {
            get
            {
                return (string)this["agentProviderInitString"];
            }
        }

        /// <summary>
        /// The default is an assembly-qualified generic type name in CLR syntax, naming the
        /// one-parameter XmlProvider closed over Dust, which is the form Type.GetType accepts.
        /// </summary>
        [ConfigurationProperty("agentProviderType", IsRequired = false,
            DefaultValue = "Cylevo.CS3.Model.Common.XmlProvider`1[[Cylevo.CS3.Model.Explosion.DustyMix.Dust, Cylevo.CS3.Model.Explosion.DustyMix]], Cylevo.CS3.Model.Common")]
        public string AgentProviderType
        {
            get
            {
                return (string)this["agentProviderType"];
            }
        }

        /// <summary>
        /// Доля горючей пыли во взвешенном облаке
        /// </summary>
        [ConfigurationProperty("participationRateDustCombustion", IsRequired = false,
        DefaultValue = 0.1)]
        public double ParticipationRateDustCombustion
        {
            get
            {
                return (double)this["participationRateDustCombustion"];
            }
        }
    }
}
