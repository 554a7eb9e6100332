/*
 * One from/to pair for PropertyMapping.GetValue, which matches From against the text of the
 * incoming value and returns To. From is marked as the collection key, and both attributes are
 * required.
 */
using System.Configuration;
using System.Linq;

namespace Cylevo.CS3.Configurations
{
    public class ValueMapping : ConfigurationElement
    {
        [ConfigurationProperty("from", IsKey = true, IsRequired = true)]
        public string From
        {
            get
            {
                return (string)this["from"];
            }
        }

        [ConfigurationProperty("to", IsRequired = true)]
        public string To
        {
            get
            {
                return (string)this["to"];
            }
        }
    }
}
