/*
 * Read-only named size with optional integer width and heigth. An omitted dimension reads as 0,
 * the int default.
 */
using System.Configuration;

namespace Cylevo.CS3.Configurations.Reports
{
    public class SizeElement : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true)]
        public string Name { get { return (string)this["name"]; } }

        [ConfigurationProperty("width", IsRequired = false)]
        public int Width { get { return (int)this["width"]; } }

        /// <summary>
        /// The attribute name is spelled heigth, the same as the property.
        /// </summary>
        [ConfigurationProperty("heigth", IsRequired = false)]
        public int Heigth { get { return (int)this["heigth"]; } }
    }
}
