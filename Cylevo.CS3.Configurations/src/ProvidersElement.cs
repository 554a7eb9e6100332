/*
 * Maps the "providers" element to four optional data providers. Each provider stores an
 * assembly-qualified type name as a private configuration property and exposes it through a public
 * Type property that calls TypeOf on every read. TypeOf yields null for a blank or unresolvable
 * name. The geo provider also holds a collection of layers keyed by name. Each layer has its own
 * type and init string, plus "source" children placed directly inside the layer element.
 */
using System;
using System.Configuration;
using Cylevo.CS3.Common.Settings;
using Cylevo.CS3.Configurations.Tasks;

namespace Cylevo.CS3.Configurations
{
    /// <summary>
    /// Поставщики данных: картографический, рельефа, леса, населения.
    /// </summary>
    public class ProvidersElement : ConfigurationElement
    {
        /// <summary>
        /// The geo provider has its own element type because it carries layers; the relief, forest
        /// and population providers all use ProviderElement.
        /// </summary>
        [ConfigurationProperty("geoProvider", IsRequired = false)]
        public GeoProviderElement GeoProvider
        {
            get { return (GeoProviderElement)this["geoProvider"]; }
        }

        /// <summary>
        /// The configuration system returns an element with default values when one is absent, so a
        /// missing provider shows up as a null Type rather than a null element.
        /// </summary>
        [ConfigurationProperty("reliefProvider", IsRequired = false)]
        public ProviderElement ReliefProvider
        {
            get { return (ProviderElement)this["reliefProvider"]; }
        }

        [ConfigurationProperty("forestProvider", IsRequired = false)]
        public ProviderElement ForestProvider
        {
            get { return (ProviderElement)this["forestProvider"]; }
        }

        [ConfigurationProperty("populationProvider", IsRequired = false)]
        public ProviderElement PopulationProvider
        {
            get { return (ProviderElement)this["populationProvider"]; }
        }
    }

    /// <summary>
    /// Поставщик данных: тип (полное имя со сборкой) и строка инициализации.
    /// </summary>
    public class ProviderElement : ConfigurationElement
    {
        /// <summary>
        /// Тип поставщика; null, если тип не задан или не найден
        /// </summary>
        public Type Type
        {
            // Resolved again on each read and not cached. A type that cannot be found gives null
            // instead of an exception.
            get { return TypeOf(TypeName); }
        }

        [ConfigurationProperty("type", IsRequired = false)]
        private string TypeName
        {
            get { return (string)this["type"]; }
        }

        [ConfigurationProperty("initString", IsRequired = false)]
        public string InitString
        {
            get { return (string)this["initString"]; }
        }

        /// <summary>
        /// Same default as DefaultCS in CommonSettings.
        /// </summary>
        [ConfigurationProperty("coordSystemCode", IsRequired = false, DefaultValue = 4326)]
        public int CoordSystemCode
        {
            get { return (int)this["coordSystemCode"]; }
        }

        /// <summary>
        /// Наибольшая достоверная высота рельефа (NaN — без ограничения)
        /// </summary>
        [ConfigurationProperty("maxTruthfulHeight", IsRequired = false, DefaultValue = double.NaN)]
        public double MaxTruthfulHeight
        {
            // The cast works because DefaultValue is given as a double. Code that uses this value
            // must treat NaN as "no limit", not compare against it.
            get { return (double)this["maxTruthfulHeight"]; }
        }

        /// <summary>
        /// Shared with the other elements in this assembly. An empty or null name returns null
        /// without calling Type.GetType. With throwOnError false, a name that is not found also
        /// gives null.
        /// </summary>
        internal static Type TypeOf(string typeName)
        {
            return string.IsNullOrEmpty(typeName) ? null : Type.GetType(typeName, false);
        }
    }

    /// <summary>
    /// Картографический поставщик и его логические слои.
    /// </summary>
    public class GeoProviderElement : ConfigurationElement
    {
        public Type Type
        {
            get { return ProviderElement.TypeOf(TypeName); }
        }

        /// <summary>
        /// The attribute on a private property still registers "type" with the element; only the
        /// resolved Type is public.
        /// </summary>
        [ConfigurationProperty("type", IsRequired = false)]
        private string TypeName
        {
            get { return (string)this["type"]; }
        }

        [ConfigurationProperty("layers", IsRequired = false)]
        [ConfigurationCollection(typeof(GeoLayerElement), AddItemName = "layer")]
        public ConfigurationElementCollection<GeoLayerElement> Layers
        {
            get { return (ConfigurationElementCollection<GeoLayerElement>)this["layers"]; }
        }
    }

    /// <summary>
    /// Логический слой: поставщик данных карты (тип и строка инициализации) и источники в нём.
    /// </summary>
    public class GeoLayerElement : ConfigurationElement
    {
        /// <summary>
        /// The only key property, so ConfigurationElementCollection&lt;T&gt; uses the layer name as
        /// the collection key.
        /// </summary>
        [ConfigurationProperty("name", IsKey = true, IsRequired = true)]
        public string LayerName
        {
            get { return (string)this["name"]; }
        }

        public Type Type
        {
            get { return ProviderElement.TypeOf(TypeName); }
        }

        [ConfigurationProperty("type", IsRequired = false)]
        private string TypeName
        {
            get { return (string)this["type"]; }
        }

        [ConfigurationProperty("initString", IsRequired = false)]
        public string InitString
        {
            get { return (string)this["initString"]; }
        }

        /// <summary>
        /// The empty name together with IsDefaultCollection means "source" elements sit directly
        /// inside the layer element, with no wrapper. They are read through the indexer key "".
        /// </summary>
        [ConfigurationProperty("", IsDefaultCollection = true, IsRequired = false)]
        [ConfigurationCollection(typeof(SourceElement), AddItemName = "source")]
        public ConfigurationElementCollection<SourceElement> Sources
        {
            get { return (ConfigurationElementCollection<SourceElement>)this[""]; }
        }
    }
}
