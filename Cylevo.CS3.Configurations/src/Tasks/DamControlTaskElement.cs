/*
 * Holds settings for dam control: a dam layer name, the required dams list, the required low-water
 * inflow, an optional high-water inflow, the allowed excess over the FPU level and an optional
 * rivers list. Unlike the other task elements, the scalar properties have setters that write back
 * into the element, so code can change them after loading.
 */
using System.Configuration;
using Cylevo.CS3.Common.Settings;
using Cylevo.CS3.Configurations.DamControl;

namespace Cylevo.CS3.Configurations.Tasks
{
    public class DamControlTaskElement : ConfigurationElement
    {
        /// <summary>
        /// Название слоя объектов типа Дамба.
        /// </summary>
        [ConfigurationProperty("damLayerName", IsRequired = false)]
        public string DamLayerName
        {
            get
            {
                return (string)this["damLayerName"];
            }

            // The setter stores the value under the same key the getter reads, so later reads
            // return the new value.
            set
            {
                this["damLayerName"] = value;
            }
        }

        /// <summary>
        /// Параметры дамб.
        /// </summary>
        [ConfigurationProperty("dams", IsDefaultCollection = false, IsRequired = true)]
        [ConfigurationCollection(typeof(DamElement), AddItemName = "dam")]
        public ConfigurationElementCollection<DamElement> Dams
        {
            // Required list: the section fails to load without a dams wrapper tag holding dam
            // children.
            get
            {
                return (ConfigurationElementCollection<DamElement>)this["dams"];
            }
        }

        /// <summary>
        /// Паводковый расход воды.
        /// </summary>
        [ConfigurationProperty("highWaterInflow", IsRequired = false)]
        public double HighWaterInflow
        {
            get
            {
                return (double)this["highWaterInflow"];
            }

            set
            {
                this["highWaterInflow"] = value;
            }
        }

        /// <summary>
        /// Межпаводковый расход воды.
        /// </summary>
        [ConfigurationProperty("lowWaterInflow", IsRequired = true)]
        public double LowWaterInflow
        {
            // Required, unlike highWaterInflow, which also declares no default.
            get
            {
                return (double)this["lowWaterInflow"];
            }

            set
            {
                this["lowWaterInflow"] = value;
            }
        }

        /// <summary>
        /// Превышение максимального уровня воды над ФПУ.
        /// </summary>
        [ConfigurationProperty("maxFPUExcess", IsRequired = false, DefaultValue = 0.1)]
        public double MaxFPUExcess
        {
            // Defaults to 0.1; the setter can replace it at run time.
            get
            {
                return (double)this["maxFPUExcess"];
            }

            set
            {
                this["maxFPUExcess"] = value;
            }
        }

        /// <summary>
        /// Параметры рек.
        /// </summary>
        [ConfigurationProperty("rivers", IsDefaultCollection = false, IsRequired = false)]
        [ConfigurationCollection(typeof(RiverElement), AddItemName = "river")]
        public ConfigurationElementCollection<RiverElement> Rivers
        {
            // Optional list held in a rivers wrapper tag with river children.
            get
            {
                return (ConfigurationElementCollection<RiverElement>)this["rivers"];
            }
        }
    }
}
