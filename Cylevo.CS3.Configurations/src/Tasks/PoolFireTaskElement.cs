using System.Configuration;

namespace Cylevo.CS3.Configurations.Tasks
{
    /// <summary>
    /// Pool-fire task settings. Every property is optional, and the ones that have defaults return
    /// them when the attribute is absent.
    /// </summary>
    public class PoolFireTaskElement : ConfigurationElement
    {
        /// <summary>
        /// Расчет и оценку последствий проводить
        /// </summary>
        [ConfigurationProperty("calculationReport", IsRequired = false, DefaultValue = false)]
        public bool CalculationReport
        {
            // The indexer key must match the attribute name character for character. Editing only
            // one of the two makes the lookup fail.
            get { return (bool)this["calculationReport"]; }
        }

        /// <summary>
        /// Слой с населенными пунктами
        /// </summary>
        [ConfigurationProperty("settelmentLayer", IsRequired = false)]
        public string SettelmentLayer
        {
            // Null when the attribute is absent, because no default is given.
            get { return (string)this["settelmentLayer"]; }
        }

        /// <summary>
        /// Слой с зданиями
        /// </summary>
        [ConfigurationProperty("buildingsLayer", IsRequired = false)]
        public string BuildingsLayerName
        {
            get { return (string)this["buildingsLayer"]; }
        }

        /// <summary>
        /// Плотность окружающего воздуха
        /// </summary>
        [ConfigurationProperty("ambientAirDensity", IsRequired = false, DefaultValue = 1.2000000000000000e+000)]
        public double AmbientAirDensity
        {
            // The default is written in exponent form and equals 1.2.
            get { return (double)this["ambientAirDensity"]; }
        }

        /// <summary>
        /// Плотность населения на открытом пространстве
        /// </summary>
        [ConfigurationProperty("openSpacePopulationDensity", IsRequired = false, DefaultValue = 1000.0)]
        public double OpenSpacePopulationDensity
        {
            get { return (double)this["openSpacePopulationDensity"]; }
        }

        /// <summary>
        /// Класс, унаследованный от класса <see langword="BaseProvider{Fuel}"/>.
        /// </summary>
        [ConfigurationProperty("fuelProviderType", IsRequired = false, DefaultValue = @"Cylevo.CS3.Model.Common.XmlProvider`1[[Cylevo.CS3.Model.Fire.PoolFire.Fuel, Cylevo.CS3.Model.Fire.PoolFire]], Cylevo.CS3.Model.Common")]
        public string FuelProviderType
        {
            // An assembly-qualified type name. The generic argument sits in double square brackets
            // with its own assembly, followed by the assembly of the generic type after the outer
            // comma.
            get { return (string)this["fuelProviderType"]; }
        }

        /// <summary>
        /// Строка инициализации, специфичный для каждой реализации провайдера
        /// </summary>
        [ConfigurationProperty("fuelProviderInitString", IsRequired = false, DefaultValue = @"Fuels.xml")]
        public string FuelProviderInitString
        {
            // Its meaning depends on the provider type chosen above. The default is a file name.
            get { return (string)this["fuelProviderInitString"]; }
        }

        /// <summary>
        /// Класс, унаследованный от класса <see langword="BaseProvider{Material}"/>.
        /// </summary>
        [ConfigurationProperty("materialProviderType", IsRequired = false, DefaultValue = @"Cylevo.CS3.Provider.Fire.Materials.Xml.MaterialProvider, Cylevo.CS3.Provider.Fire.Materials.Xml")]
        public string MaterialProviderType
        {
            // Assembly-qualified name in the form "namespace.type, assembly".
            get { return (string)this["materialProviderType"]; }
        }

        /// <summary>
        /// Класс, унаследованный от класса <see langword="BaseProvider{PeopleDamageFunction}"/>.
        /// </summary>
        [ConfigurationProperty("peopleDamageProviderType", IsRequired = false, DefaultValue = @"Cylevo.CS3.Provider.Fire.Damages.Xml.PeopleDamageProvider, Cylevo.CS3.Provider.Fire.Damages.Xml")]
        public string PeopleDamageProviderType
        {
            // Same format as the material provider type.
            get { return (string)this["peopleDamageProviderType"]; }
        }

        [ConfigurationProperty("cisternVolume", IsRequired = false, DefaultValue = 60.0)]
        public double CisternVolume
        {
            get { return (double)this["cisternVolume"]; }
        }

        /// <summary>
        /// Считать наихудший вариант (без учёта направления ветра)
        /// </summary>
        [ConfigurationProperty("calcWorstVariant", IsRequired = false, DefaultValue = false)]
        public bool CalcWorstVariant
        {
            get { return (bool)this["calcWorstVariant"]; }
        }
    }
}
