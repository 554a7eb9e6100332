/*
 * Exposes one oil-spillage task's settings, read from XML attributes through the .NET
 * configuration system; each property getter returns the parsed attribute or its declared default.
 * Two child collections hold per-layer field mappings and named settings. GetSettingValue and
 * GetSourceFieldName search those collections by name, so Layers and Settings must be filled,
 * either by the configuration system or by calling D, before either lookup is used.
 */
using System;
using System.Configuration;
using System.Linq;
using Cylevo.CS3.Common.Settings;

namespace Cylevo.CS3.Configurations.Tasks
{
    public class OilSpillageTaskElement : ConfigurationElement
    {
        /// <summary>
        /// The name attribute is the element's key property, and the validator rejects any name
        /// containing one of the listed characters.
        /// </summary>
        [ConfigurationProperty(@"name", IsKey = true), StringValidator(InvalidCharacters = @"~!@#$%^&*()[]{}/;'""|\")]
        public string TaskName
        {
            get { return (string)this[@"name"]; }
        }

        [ConfigurationProperty(@"description", IsRequired = false)]
        public string Description
        {
            get { return (string)this[@"description"]; }
        }

        [ConfigurationProperty(@"riverLayer", IsRequired = false)]
        public string RiverLayer
        {
            get { return (string)this[@"riverLayer"]; }
        }

        /// <summary>
        /// Numeric attributes left out of the XML fall back to their DefaultValue, so with no
        /// riverSearchTolerance attribute the getter returns 100.0.
        /// </summary>
        [ConfigurationProperty(@"riverSearchTolerance", IsRequired = false, DefaultValue = 100.0)]
        public double RiverSeachTolerance
        {
            get { return (double)this[@"riverSearchTolerance"]; }
        }
        [ConfigurationProperty(@"oilSkimmerPerformance", IsRequired = false, DefaultValue = 100.0)]
        public double OilSkimmerPerformance
        {
            get { return (double)this[@"oilSkimmerPerformance"]; }
        }
        [ConfigurationProperty(@"riverAverageSpeed", IsRequired = false, DefaultValue = 0.5)]
        public double RiverAverageStreamSpeed
        {
            get { return (double)this[@"riverAverageSpeed"]; }
        }

        [ConfigurationProperty(@"riverAverageWidth", IsRequired = false, DefaultValue = 20.0)]
        public double RiverAverageWidth
        {
            get { return (double)this[@"riverAverageWidth"]; }
        }

        [ConfigurationProperty(@"coefficientCollectionOfOil", IsRequired = false, DefaultValue = 0.7)]
        public double CoefficientCollectionOfOil
        {
            get { return (double)this[@"coefficientCollectionOfOil"]; }
        }

        [ConfigurationProperty(@"coefficientUseOfEquipment", IsRequired = false, DefaultValue = 0.7)]
        public double CoefficientUseOfEquipment
        {
            get { return (double)this[@"coefficientUseOfEquipment"]; }
        }

        [ConfigurationProperty(@"operationTime", IsRequired = false, DefaultValue = 12.0)]
        public double OperationTime
        {
            get { return (double)this[@"operationTime"]; }
        }

        [ConfigurationProperty(@"riverAverageDepth", IsRequired = false, DefaultValue = 1.0)]
        public double RiverAverageDepth
        {
            get { return (double)this[@"riverAverageDepth"]; }
        }

        /// <summary>
        /// These three properties hold attribute names for river width, depth and velocity, with
        /// "width", "depth" and "velocity" used when none is configured.
        /// </summary>
        [ConfigurationProperty(@"riverWidthField", IsRequired = false, DefaultValue = "width")]
        public string RiverWidthField
        {
            get { return (string)this[@"riverWidthField"]; }
        }

        [ConfigurationProperty(@"riverDepthField", IsRequired = false, DefaultValue = "depth")]
        public string RiverDepthField
        {
            get { return (string)this[@"riverDepthField"]; }
        }

        [ConfigurationProperty(@"riverVelocityField", IsRequired = false, DefaultValue = "velocity")]
        public string RiverVelocityField
        {
            get { return (string)this[@"riverVelocityField"]; }
        }

        [ConfigurationProperty(@"settlementLayer", IsRequired = false)]
        public string SettlementLayer
        {
            get { return (string)this[@"settlementLayer"]; }
        }

        [ConfigurationProperty(@"buildingsLayer", IsRequired = false)]
        public string BuildingsLayerName
        {
            get { return (string)this[@"buildingsLayer"]; }
        }

        [ConfigurationProperty(@"buildingSearchTolerance", IsRequired = false, DefaultValue = 100.0)]
        public double BuildingSearchTolerance
        {
            get { return (double)this[@"buildingSearchTolerance"]; }
        }

        [ConfigurationProperty(@"gridStep", IsRequired = false, DefaultValue = 15.0)]
        public double GridStep
        {
            get { return (double)this[@"gridStep"]; }
        }

        /// <summary>
        /// Each entry in this collection is written as a layer child element inside the layers
        /// element.
        /// </summary>
        [ConfigurationProperty("layers", IsDefaultCollection = false, IsRequired = false)]
        [ConfigurationCollection(typeof(ConfigurationElementCollection<SourceElement>), AddItemName = @"layer")]
        public ConfigurationElementCollection<SourceElement> Layers
        {
            get { return (ConfigurationElementCollection<SourceElement>)this[@"layers"]; }
        }

        [ConfigurationProperty("settings", IsDefaultCollection = false, IsRequired = false)]
        [ConfigurationCollection(typeof(ConfigurationElementCollection<SourceElement>), AddItemName = @"setting")]
        public ConfigurationElementCollection<SettingElement> Settings
        {
            get { return (ConfigurationElementCollection<SettingElement>)this[@"settings"]; }
        }

        public void D(System.Xml.XmlReader reader)
        {
            // Passing false for the collection-key flag makes the reader deserialize the whole
            // element rather than only its key, and D gives outside callers a public way to run
            // the protected deserializer.
            DeserializeElement(reader, false);
        }

        public string GetSettingValue(string settingName)
        {
            var value = String.Empty;
            // SingleOrDefault throws InvalidOperationException if two settings share the requested
            // name.
            var setting = Settings.Cast<SettingElement>().SingleOrDefault(s => s.Name == settingName);
            if (setting != null)
            {
                // The value is the inner text of the setting's value XML, so an empty value node
                // gives an empty string.
                value = setting.Value.ValueXml.InnerText;
            }
            else
            {
                // A missing setting throws ArgumentNullException, with the requested name as the
                // parameter name, so the empty starting value is never returned for an absent
                // setting.
                throw new ArgumentNullException(settingName);
            }
            return value;
        }

        public string GetSourceFieldName(string layerName, string key)
        {
            // The layer and the mapping are each found with SingleOrDefault, so a duplicate layer
            // name or duplicate mapping key throws InvalidOperationException.
            var layer = Layers.Cast<SourceElement>().SingleOrDefault(p => p.Name == layerName);
            var mapping = layer == null ? null :
                layer.Mappings.Cast<MappingElement>().SingleOrDefault(m => m.Key == key);
            // The requested key doubles as the fallback field name. For layer "rivers" and key
            // "width", a mapping whose Source is "W" gives "W", while a missing layer or mapping
            // gives "width".
            return mapping == null ? key : mapping.Source;
        }
    }
}
