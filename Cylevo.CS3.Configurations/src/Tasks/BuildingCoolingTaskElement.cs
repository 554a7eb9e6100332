/*
 * Holds the settings of the building temperature task: layer names, source field names, two
 * required PropertyMapping elements for building type and material, search tolerances and
 * temperature values. The two Get methods resolve a building type string against the types list of
 * BuildingCharacteristic entries. When the type is empty or unlisted, they fall back to the
 * element-wide InteriorTemperature or MinTemperature. The other members only read attributes, most
 * of them with defaults, so a config can omit nearly everything except buildingType and material.
 */
using System.Configuration;
using System.Linq;
using Cylevo.CS3.Common.Settings;

namespace Cylevo.CS3.Configurations.Tasks
{
    /// <summary>
    /// Настройки задачи вычисления температуры в зданииях.
    /// </summary>
    public class BuildingCoolingTaskElement : ConfigurationElement
    {
        /// <summary>
        /// Example with default settings plus a types entry buildingtype="School"
        /// minTemperature="15": "school" returns 15, "Office" returns 12 from MinTemperature, and
        /// null or "" also returns 12.
        /// </summary>
        public double GetBuildingCoolingTemperature(string type)
        {
            if (string.IsNullOrEmpty(type)) return this.MinTemperature;

            // Lower-casing both sides makes the match case-insensitive. Two entries whose types
            // differ only in case make SingleOrDefault throw InvalidOperationException.
            BuildingCharacteristic bt = this.BuildingCharacteristics.SingleOrDefault(
                b => b.BuildingType.ToLower() == type.ToLower());

            if (bt == null) return this.MinTemperature;

            // A matched entry wins even when its own minTemperature attribute was left out. The
            // element-wide value is used only when no entry matches.
            return bt.MinTemperature;
        }

        /// <summary>
        /// Works like GetBuildingCoolingTemperature, but reads Temperature from the matched entry
        /// and falls back to InteriorTemperature, which is 20 unless configured.
        /// </summary>
        public double GetBuildingTemperature(string type)
        {
            if (string.IsNullOrEmpty(type)) return this.InteriorTemperature;

            BuildingCharacteristic bt = this.BuildingCharacteristics.SingleOrDefault(
                b => b.BuildingType.ToLower() == type.ToLower());

            if (bt == null) return this.InteriorTemperature;

            return bt.Temperature;
        }

        /// <summary>
        /// Коэффициент накопления
        /// </summary>
        [ConfigurationProperty("accumulationCoefficient", IsRequired = false, DefaultValue = 32)]
        public int AccumulationCoefficient
        {
            // Read as an int, so the attribute must hold a whole number. It is 32 when left out.
            get
            {
                return (int)this["accumulationCoefficient"];
            }
        }

        /// <summary>
        /// Поле коэффициента накопления
        /// </summary>
        [ConfigurationProperty("accumulationCoefficientFieldName", IsRequired = false, DefaultValue = "AccumulationCoefficient")]
        public string AccumulationCoefficientFieldName
        {
            // The FieldName properties hold only names of fields in the source data, with defaults
            // such as AccumulationCoefficient, Capacity, Id and Population. Nothing here checks
            // that those fields exist.
            get
            {
                return (string)this["accumulationCoefficientFieldName"];
            }
        }

        /// <summary>
        /// Соответствие между описанием в источнике и характеристиками температуры в задаче.
        /// </summary>
        [ConfigurationProperty("types", IsDefaultCollection = false, IsRequired = false)]
        [ConfigurationCollection(typeof(BuildingCharacteristic), AddItemName = "type")]
        public ConfigurationElementCollection<BuildingCharacteristic> BuildingCharacteristics
        {
            // This is the source list for both Get methods. Its entries sit in a types wrapper tag
            // as type children.
            get
            {
                return (ConfigurationElementCollection<BuildingCharacteristic>)this["types"];
            }
        }

        /// <summary>
        /// Класс слоя с данными о зданиях
        /// </summary>
        [ConfigurationProperty("buildingsLayer", IsRequired = false,
        DefaultValue = "Дома")]
        public string BuildingsLayerName
        {
            // BuildingsLayerName, PvrLayerName, RoadsLayerName and SettlementLayerName all default
            // to fixed layer names, so a config sets them only when its data uses other names.
            get
            {
                return (string)this["buildingsLayer"];
            }
        }

        /// <summary>
        /// Поле типа здания
        /// </summary>
        [ConfigurationProperty("buildingType", IsRequired = true)]
        public PropertyMapping BuildingType
        {
            // Required: loading fails if the buildingType element is missing. Its PropertyMapping
            // supplies the source field name and the value translation.
            get
            {
                return (PropertyMapping)this["buildingType"];
            }
        }

        /// <summary>
        /// Расчетный метод
        /// </summary>
        [ConfigurationProperty("calculationMethod", IsRequired = false, DefaultValue = "default")]
        public string CalculationMethod
        {
            get
            {
                return (string)this["calculationMethod"];
            }
        }

        /// <summary>
        /// Вместимость ПВР в количестве человек
        /// </summary>
        [ConfigurationProperty("capacityPVRFieldName", IsRequired = false, DefaultValue = "Capacity")]
        public string CapacityPVRFieldName
        {
            get
            {
                return (string)this["capacityPVRFieldName"];
            }
        }

        /// <summary>
        /// Поле уникального идентификатора
        /// </summary>
        [ConfigurationProperty("idFieldName", IsRequired = false, DefaultValue = "Id")]
        public string IdFieldName
        {
            get
            {
                return (string)this["idFieldName"];
            }
        }

        /// <summary>
        /// Поле уникального идентификатора ПВР
        /// </summary>
        [ConfigurationProperty("idPVRFieldName", IsRequired = false, DefaultValue = "Id")]
        public string IdPVRFieldName
        {
            get
            {
                return (string)this["idPVRFieldName"];
            }
        }

        /// <summary>
        /// Включать в расчет здания, расположенные не в слое точечных зданий
        /// </summary>
        [ConfigurationProperty("includeOutsideBuildings", IsRequired = false, DefaultValue = true)]
        public bool IncludeBuildingsOutsideBuildingLayer
        {
            // Defaults to true, so such buildings are included unless the config sets false.
            get
            {
                return (bool)this["includeOutsideBuildings"];
            }
        }

        /// <summary>
        /// Температура в помещении
        /// </summary>
        [ConfigurationProperty("interiorTemperature", IsRequired = false, DefaultValue = 20d)]
        public double InteriorTemperature
        {
            // Fallback for GetBuildingTemperature when the type is empty or not in the types list.
            get
            {
                return (double)this["interiorTemperature"];
            }
        }

        /// <summary>
        /// Поле материала здания
        /// </summary>
        [ConfigurationProperty("material", IsRequired = true)]
        public PropertyMapping Material
        {
            // Also required; a missing material element makes loading fail, as with buildingType.
            get
            {
                return (PropertyMapping)this["material"];
            }
        }

        /// <summary>
        /// Минимальная температура
        /// </summary>
        [ConfigurationProperty("minTemperature", IsRequired = false, DefaultValue = 12d)]
        public double MinTemperature
        {
            // Fallback for GetBuildingCoolingTemperature, 12 unless configured.
            get
            {
                return (double)this["minTemperature"];
            }
        }

        /// <summary>
        /// Name of a source field for a per-object minimum temperature, MinTemperature by default.
        /// </summary>
        [ConfigurationProperty("minTemperatureFieldName", IsRequired = false, DefaultValue = "MinTemperature")]
        public string MinTemperatureFieldName
        {
            get
            {
                return (string)this["minTemperatureFieldName"];
            }
        }

        /// <summary>
        /// Имя поля численности населения
        /// </summary>
        [ConfigurationProperty("populationFieldName", IsRequired = false, DefaultValue = "Population")]
        public string PopulationFieldName
        {
            get
            {
                return (string)this["populationFieldName"];
            }
        }

        /// <summary>
        /// Класс слоя с данными о ПВР
        /// </summary>
        [ConfigurationProperty("pvrLayer", IsRequired = false,
        DefaultValue = "ПВР")]
        public string PvrLayerName
        {
            get
            {
                return (string)this["pvrLayer"];
            }
        }

        /// <summary>
        /// Параметр поиска ближайшего здания.
        /// </summary>
        [ConfigurationProperty("pvrSearchTolerance", IsRequired = false, DefaultValue = 1000)]
        [System.Obsolete("Не используется")]
        public int PvrSearchTolerance
        {
            // Still readable from config, with default 1000, even though it is marked Obsolete.
            get
            {
                return (int)this["pvrSearchTolerance"];
            }
        }

        /// <summary>
        /// Класс слоя с данными о дорогах
        /// </summary>
        [ConfigurationProperty("roadsLayerName", IsRequired = false,
        DefaultValue = "Дороги")]
        public string RoadsLayerName
        {
            get
            {
                return (string)this["roadsLayerName"];
            }
        }

        /// <summary>
        /// Параметр поиска ближайшего здания.
        /// </summary>
        [ConfigurationProperty("searchBuildingTolerance", IsRequired = false, DefaultValue = 10d)]
        public double SearchBuildingTolerance
        {
            // Defaults to 10 and is stored as a double, so fractional tolerances are accepted.
            get
            {
                return (double)this["searchBuildingTolerance"];
            }
        }

        /// <summary>
        /// Класс слоя с данными о населенных пунктах
        /// </summary>
        [ConfigurationProperty("settlementLayerName", IsRequired = false,
        DefaultValue = "Населенные пункты (полигон)")]
        public string SettlementLayerName
        {
            get
            {
                return (string)this["settlementLayerName"];
            }
        }
    }
}
