/*
 * Read-only settings for a town gas explosion task. They hold field names for address, level,
 * population and porch count, layer names for pvr and roads, and two search tolerances. Two
 * required PropertyMapping elements describe building type and material.
 */
using System.Configuration;

namespace Cylevo.CS3.Configurations.Tasks
{
    public class TownGasExplosionTaskElement : ConfigurationElement
    {
        [ConfigurationProperty("addressFieldName", IsRequired = false, DefaultValue = "Address")]
        public string AddressFieldName { get { return (string)this["addressFieldName"]; } }

        /// <summary>
        /// Required nested element of type PropertyMapping; because it has no default, a
        /// configuration that lacks it fails to load.
        /// </summary>
        [ConfigurationProperty("buildingType", IsRequired = true)]
        public PropertyMapping BuildingType { get { return (PropertyMapping)this["buildingType"]; } }

        /// <summary>
        /// The attribute is buildingLevelFieldName, while the property is named LevelFieldName.
        /// </summary>
        [ConfigurationProperty("buildingLevelFieldName", IsRequired = false, DefaultValue = "Level")]
        public string LevelFieldName { get { return (string)this["buildingLevelFieldName"]; } }

        [ConfigurationProperty("material", IsRequired = true)]
        public PropertyMapping Material { get { return (PropertyMapping)this["material"]; } }
        
        [ConfigurationProperty("populationFieldName", IsRequired = false, DefaultValue = "Population")]
        public string PopulationFieldName { get { return (string)this["populationFieldName"]; } }

        [ConfigurationProperty("porchesNumberFieldName", IsRequired = false, DefaultValue = "PorchesNumber")]
        public string PorchesNumberFieldName { get { return (string)this["porchesNumberFieldName"]; } }
        
        /// <summary>
        /// The attribute is pvrLayer, without the Name suffix that the property carries.
        /// </summary>
        [ConfigurationProperty("pvrLayer", IsRequired = false, DefaultValue = "ПВР")]
        public string PvrLayerName { get { return (string)this["pvrLayer"]; } }

        [ConfigurationProperty("roadsLayerName", IsRequired = false, DefaultValue = "Дороги")]
        public string RoadsLayerName { get { return (string)this["roadsLayerName"]; } }

        [ConfigurationProperty("searchBuildingTolerance", IsRequired = false, DefaultValue = 10d)]
        public double SearchBuildingTolerance { get { return (double)this["searchBuildingTolerance"]; } }
        
        /// <summary>
        /// The two defaults differ widely, 10 for building search and 10000 for road search, and
        /// each applies only when its attribute is omitted.
        /// </summary>
        [ConfigurationProperty("searchRoadTolerance", IsRequired = false, DefaultValue = 10000d)]
        public double SearchRoadTolerance { get { return (double)this["searchRoadTolerance"]; } }
    }
}
