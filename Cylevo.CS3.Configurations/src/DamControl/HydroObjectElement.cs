/*
 * Abstract base for hydro object configuration elements, holding optional identity, naming,
 * coordinates and a link to the next element by string. Dam and river elements inherit it, so
 * every attribute declared here is accepted on both of them.
 */
using System.Configuration;

namespace Cylevo.CS3.Configurations.DamControl
{
    /// <summary>
    /// Базовый класс для описания гидрологического обекта
    /// </summary>
    public abstract class HydroObjectElement : ConfigurationElement
    {
        /// <summary>
        /// Идентификатора, на который ссылаются прочие элементы
        /// </summary>
        [ConfigurationProperty("id", IsRequired = false)]
        public string Id
        {
            // Unlike the integer id on valves, this id is a string and may be omitted.
            get => (string)this["id"];
            set => this["id"] = value;
        }

        /// <summary>
        /// Наименование
        /// </summary>
        [ConfigurationProperty("name", IsRequired = false)]
        public string Name
        {
            get => (string)this["name"];
            set => this["name"] = value;
        }

        [ConfigurationProperty("shortName", IsRequired = false)]
        public string ShortName
        {
            get => (string)this["shortName"];
            set => this["shortName"] = value;
        }

        /// <summary>
        /// Nullable coordinates: an omitted attribute yields null, and supplied values get no range
        /// check here.
        /// </summary>
        [ConfigurationProperty("latitude", IsRequired = false)]
        public double? Latitude
        {
            get => (double?)this["latitude"];
            set => this["latitude"] = value;
        }

        [ConfigurationProperty("longitude", IsRequired = false)]
        public double? Longitude
        {
            get => (double?)this["longitude"];
            set => this["longitude"] = value;
        }

        /// <summary>
        /// Наименование следующего элемента
        /// </summary>
        [ConfigurationProperty("next", IsRequired = false)]
        public string Next
        {
            // Only the string is stored; nothing in this class checks that it names an existing
            // element.
            get => (string)this["next"];
            set => this["next"] = value;
        }
    }
}
