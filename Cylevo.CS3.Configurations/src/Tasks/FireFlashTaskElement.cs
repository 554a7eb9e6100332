/*
 * Names the fuel provider for the fire flash task as a type-name string plus an init string. The
 * defaults are an XML provider over Fuel and FireFlashFuels.xml. The class only stores these
 * strings and creates nothing.
 */
using System.Configuration;

namespace Cylevo.CS3.Configurations.Tasks
{
    public class FireFlashTaskElement : ConfigurationElement
    {
        /// <summary>
        /// Настройки провайдера ЛВЖ
        /// </summary>
        [ConfigurationProperty("fuelProviderInitString", IsRequired = false,
        DefaultValue = "FireFlashFuels.xml")]
        public string FuelProviderInitString
        {
            get
            {
                return (string)this["fuelProviderInitString"];
            }
        }

        /// <summary>
        /// Тип провайдера ЛВЖ
        /// </summary>
        [ConfigurationProperty("fuelProviderType", IsRequired = false,
            DefaultValue = "Cylevo.CS3.Model.Common.XmlProvider`1[[Cylevo.CS3.Model.Fire.FireFlash.Fuel, Cylevo.CS3.Model.Fire.FireFlash]], Cylevo.CS3.Model.Common")]
        public string FuelProviderType
        {
            // As a plain string, this value can name any other provider type written in the same
            // assembly-qualified syntax.
            get
            {
                return (string)this["fuelProviderType"];
            }
        }
    }
}
