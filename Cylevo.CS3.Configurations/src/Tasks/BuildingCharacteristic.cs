/*
 * One entry of the types list used by BuildingCoolingTaskElement, holding a building type string
 * with its own minimum and regular temperature. None of the attributes is required. The task
 * element matches entries on buildingtype without regard to case and returns these temperatures as
 * they are, without falling back to its own values when an attribute here is left out.
 */
using System.Configuration;

namespace Cylevo.CS3.Configurations.Tasks
{
    /// <summary>
    /// Характеристики помещения
    /// </summary>
    public class BuildingCharacteristic : ConfigurationElement
    {
        /// <summary>
        /// Тип объектов
        /// </summary>
        [ConfigurationProperty("buildingtype", IsRequired = false)]
        public string BuildingType
        {
            get
            {
                return (string)this["buildingtype"];
            }
        }

        /// <summary>
        /// Минимальная температура
        /// </summary>
        [ConfigurationProperty("minTemperature", IsRequired = false)]
        public double MinTemperature
        {
            get
            {
                return (double)this["minTemperature"];
            }
        }

        /// <summary>
        /// Температура
        /// </summary>
        [ConfigurationProperty("temperature", IsRequired = false)]
        public double Temperature
        {
            get
            {
                return (double)this["temperature"];
            }
        }
    }
}
