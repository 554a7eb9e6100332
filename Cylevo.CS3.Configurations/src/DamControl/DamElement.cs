/*
 * Configuration element for a dam. It extends the shared hydro object settings with a required
 * volume table file name, a set of valve child elements and four optional numeric levels. Each of
 * those levels reads as null when its attribute is absent.
 */
using Cylevo.CS3.Common.Settings;
using System.Configuration;

namespace Cylevo.CS3.Configurations.DamControl
{
    /// <summary>
    /// Класс настроек плотины
    /// </summary>
    public class DamElement : HydroObjectElement
    {
        [ConfigurationProperty("volumeTableFileName", IsRequired = true)]
        public string VolumeTableFileName { get => (string)this["volumeTableFileName"]; set => this["volumeTableFileName"] = value; }

        /// <summary>
        /// The empty property name with IsDefaultCollection lets valve entries sit directly inside
        /// the dam element as valve tags, with no wrapping collection element.
        /// </summary>
        [ConfigurationProperty("", IsDefaultCollection = true)]
        [ConfigurationCollection(typeof(DamValveElement), AddItemName = "valve")]
        public ConfigurationElementCollection<DamValveElement> Valves
        {
            get { return (ConfigurationElementCollection<DamValveElement>)this[""]; }
        }

        /// <summary>
        /// Nullable so that an omitted attribute can be told apart from a supplied zero.
        /// </summary>
        [ConfigurationProperty("umo", IsRequired = false)]
        public double? UMO
        {
            get => (double?)this["umo"];
            set => this["umo"] = value;
        }

        [ConfigurationProperty("npu", IsRequired = false)]
        public double? NPU
        {
            get => (double?)this["npu"];
            set => this["npu"] = value;
        }

        [ConfigurationProperty("fpu", IsRequired = false)]
        public double? FPU
        {
            get => (double?)this["fpu"];
            set => this["fpu"] = value;
        }

        [ConfigurationProperty("heightSystemCorrection", IsRequired = false)]
        public double? HeightSystemCorrection
        {
            get => (double?)this["heightSystemCorrection"];
            set => this["heightSystemCorrection"] = value;
        }
    }
}
