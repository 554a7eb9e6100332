/*
 * Holds three required string attributes, taskName, sourceName and modulName, each read back by
 * cast from the element's property bag. System.Configuration rejects the element when any of them
 * is missing, and the class has no lookup or conversion logic of its own.
 */
using System.Configuration;

namespace Cylevo.CS3.Configurations
{
    public class NameMappings : ConfigurationElement
    {
        [ConfigurationProperty("taskName", IsRequired = true)]
        public string TaskName
        {
            get
            {
                return (string)this["taskName"];
            }
        }

        [ConfigurationProperty("sourceName", IsRequired = true)]
        public string SourceName
        {
            get
            {
                return (string)this["sourceName"];
            }
        }

        [ConfigurationProperty("modulName", IsRequired = true)]
        public string ModulName
        {
            get
            {
                return (string)this["modulName"];
            }
        }
    }
}
