/*
 * Gives typed, read-only access to per-task settings held in the application configuration, with
 * one ConfigurationElement subclass for each modelling task. Each property has a
 * ConfigurationProperty attribute that names an XML attribute key. Its getter reads the base
 * indexer under that same key and casts the boxed result to the declared type.
 * System.Configuration fills these values when the section loads and uses the attribute's
 * DefaultValue when a key is absent. A key marked IsRequired makes loading fail instead of
 * producing an empty property. No class adds setters, and only RiverOilPollutionTaskElement also
 * keeps a shared static copy taken from the common settings.
 */
using System;
using System.Configuration;

namespace Cylevo.CS3.Configurations.Tasks
{
    /// <summary>
    /// Settings for the water pollution task: layer names, attribute field names, two search
    /// distances, provider type names with an init string, and emergency zone settings. Only
    /// riverLayerName is required, so a water pollution element without it fails at load time
    /// rather than returning a missing name.
    /// </summary>
    public class WaterPollutionTaskElement : ConfigurationElement
    {
        [ConfigurationProperty("riverLayerName", IsRequired = true)]
        public string RiverLayerName
        {
            get { return (String)this["riverLayerName"]; }
        }

        [ConfigurationProperty("settlementLayerName", IsRequired = false)]
        public string SettlementLayerName
        {
            get { return (String)this["settlementLayerName"]; }
        }

        /// <summary>
        /// The cast unboxes, so it works only because the stored value is an Int32. The default
        /// 1000 is an int literal to match. Config text with a fractional part, such as 250.5,
        /// fails Int32 conversion when the section loads.
        /// </summary>
        [ConfigurationProperty("searchTolerance", IsRequired = false, DefaultValue = 1000)]
        public Int32 SearchTolerance
        {
            get { return (Int32)this["searchTolerance"]; }
        }

        /// <summary>
        /// This key has no DefaultValue and nothing here checks that it names an existing layer.
        /// The text is returned exactly as written.
        /// </summary>
        [ConfigurationProperty("waterGaugesLayerName", IsRequired = false)]
        public string WaterGaugesLayerName
        {
            get { return (String)this["waterGaugesLayerName"]; }
        }

        /// <summary>
        /// The width, velocity and depth keys hold field names, not measurements. Their defaults
        /// are lowercase literals, so a data set whose fields are spelled differently must set all
        /// three keys explicitly.
        /// </summary>
        [ConfigurationProperty("widthFieldName", IsRequired = false, DefaultValue = "width")]
        public string WidthFieldName
        {
            get { return (String)this["widthFieldName"]; }
        }

        [ConfigurationProperty("velocityFieldName", IsRequired = false, DefaultValue = "velocity")]
        public string VelocityFieldName
        {
            get { return (String)this["velocityFieldName"]; }
        }

        [ConfigurationProperty("depthFieldName", IsRequired = false, DefaultValue = "depth")]
        public string DepthFieldName
        {
            get { return (String)this["depthFieldName"]; }
        }

        /// <summary>
        /// Unlike SearchTolerance, this tolerance is a Double. The default is written as 100.0d so
        /// that it is boxed as Double and the unboxing cast succeeds. Fractional config values are
        /// accepted here.
        /// </summary>
        [ConfigurationProperty("searchWaterGaugesTolerance", IsRequired = false, DefaultValue = 100.0d)]
        public Double SearchWaterGaugesTolerance
        {
            get { return (Double)this["searchWaterGaugesTolerance"]; }
        }

        /// <summary>
        /// Holds an assembly-qualified type name in the "Namespace.Type, Assembly" form that
        /// Type.GetType accepts. The getter only returns text and loads nothing, so a misspelt type
        /// or assembly is not detected when the configuration loads.
        /// </summary>
        [ConfigurationProperty("factorsProviderType", IsRequired = false, DefaultValue = "Cylevo.CS3.Provider.WaterSourcePollution.Factors.XmlFactorProvider, Cylevo.CS3.Engine.WaterSourcePollution")]
        public string FactorsProviderType
        {
            get { return (String)this["factorsProviderType"]; }
        }

        /// <summary>
        /// The default names a closed generic type. The backtick count 1 must match the single type
        /// argument, which is itself assembly-qualified inside the double brackets, before the
        /// outer assembly name.
        /// </summary>
        [ConfigurationProperty("substanceProviderType", IsRequired = false, DefaultValue = "Cylevo.CS3.Model.Common.XmlProvider`1[[Cylevo.CS3.Model.WaterSourcePollution.ChemicalAgent, Cylevo.CS3.Model.WaterSourcePollution]], Cylevo.CS3.Model.Common")]
        public string SubstanceProviderType
        {
            get { return (String)this["substanceProviderType"]; }
        }

        /// <summary>
        /// Works together with SubstanceProviderType. The default is a bare file name, returned
        /// exactly as written with no path resolution at this point.
        /// </summary>
        [ConfigurationProperty("substanceProviderInitString", IsRequired = false, DefaultValue = "WaterPollutionSubstances.xml")]
        public string SubstanceProviderInitString
        {
            get { return (String)this["substanceProviderInitString"]; }
        }

        [ConfigurationProperty("geoProviderType", IsRequired = false, DefaultValue = "Cylevo.CS3.Provider.WaterSourcePollution.Geo.InterMap.InterMapGeoProvider, Cylevo.CS3.Provider.WaterSourcePollution.Geo.InterMap")]
        public string GeoProviderType
        {
            get { return (String)this["geoProviderType"]; }
        }

        /// <summary>
        /// A Double with no validator attached, so zero or negative radii load unchanged.
        /// </summary>
        [ConfigurationProperty("emergencyZoneRadius", IsRequired = false, DefaultValue = 100.0d)]
        public Double EmergencyZoneRadius
        {
            get { return (Double)this["emergencyZoneRadius"]; }
        }

        /// <summary>
        /// Returned as one raw string with no splitting or trimming here. Any list format inside it
        /// is not checked when the configuration loads.
        /// </summary>
        [ConfigurationProperty("layersDeterminingEmergency", IsRequired = false, DefaultValue = "")]
        public string LayersDeterminingEmergency
        {
            get { return (string)this["layersDeterminingEmergency"]; }
        }
    }

    /// <summary>
    /// Holds only the provider type name and its init string for the gas-steam mix task. Both are
    /// optional and have defaults in the same forms used by the other tasks' agent providers.
    /// </summary>
    public class GasSteamMix3TaskElement : ConfigurationElement
    {
        [ConfigurationProperty("agentProviderType", IsRequired = false, DefaultValue = "Cylevo.CS3.Model.Common.XmlProvider`1[[Cylevo.CS3.Model.Explosion.GasSteamMix3.Substance, Cylevo.CS3.Model.Explosion.GasSteamMix3]], Cylevo.CS3.Model.Common")]
        public string AgentProviderType
        {
            get { return (String)this["agentProviderType"]; }
        }

        /// <summary>
        /// Works together with AgentProviderType above. Each task element has its own init-string
        /// key, so changing one task's file name does not affect another.
        /// </summary>
        [ConfigurationProperty("agentProviderInitString", IsRequired = false, DefaultValue = "Substances.xml")]
        public string AgentProviderInitString
        {
            get { return (String)this["agentProviderInitString"]; }
        }
    }

    /// <summary>
    /// Settings for this task: a layer name and a key column header, a grouping field, a root name,
    /// and two file names. Every key is optional, and only the two file-name keys have no
    /// DefaultValue.
    /// </summary>
    public class MinenergoTaskElement : ConfigurationElement
    {
        [ConfigurationProperty("munitipalityLayerName", IsRequired = false, DefaultValue = "МО")]
        public string MunitipalityLayerName
        {
            get { return (String)this["munitipalityLayerName"]; }
        }

        [ConfigurationProperty("keyColumnHeaderName", IsRequired = false, DefaultValue = "ОКАТО")]
        public string KeyColumnHeaderName
        {
            get { return (String)this["keyColumnHeaderName"]; }
        }

        /// <summary>
        /// This key and reportTemplateFileName declare no DefaultValue. If either is omitted, the
        /// property returns whatever System.Configuration supplies for a string property with no
        /// default, never a usable file name.
        /// </summary>
        [ConfigurationProperty("regionInfoFileName", IsRequired = false)]
        public string RegionInfoFileName
        {
            get { return (String)this["regionInfoFileName"]; }
        }

        /// <summary>
        /// The key is spelled groupFiledName and the XML attribute must match that spelling.
        /// Renaming the property would not change the key that is read.
        /// </summary>
        [ConfigurationProperty("groupFiledName", IsRequired = false, DefaultValue = "REGION_FIELD_NAME")]
        public string GroupFiledName
        {
            get { return (String)this["groupFiledName"]; }
        }

        /// <summary>
        /// The C# name RootName differs from the key rootFiledName. Configuration text must use the
        /// key spelling, and renaming the property alone leaves the file format unchanged.
        /// </summary>
        [ConfigurationProperty("rootFiledName", IsRequired = false, DefaultValue = "Россия")]
        public string RootName
        {
            get { return (String)this["rootFiledName"]; }
        }

        [ConfigurationProperty("reportTemplateFileName", IsRequired = false)]
        public string ReportTemplateFileName
        {
            get { return (string)this["reportTemplateFileName"]; }
        }
    }

    /// <summary>
    /// Settings for the river oil pollution task: two grid paths, two river layer names, a default
    /// current speed and a step value. This is the only element in the file with a static Instance
    /// accessor, so callers can reach it without walking the settings tree themselves.
    /// </summary>
    public class RiverOilPollutionTaskElement : ConfigurationElement
    {
        /// <summary>
        /// Shared by all instances of this class. It holds the element obtained through
        /// CommonSettings the first time Instance finds one.
        /// </summary>
        private static RiverOilPollutionTaskElement _Instance;

        public static RiverOilPollutionTaskElement Instance
        {
            get
            {
                // A null lookup result is not stored, so the lookup runs again on each access
                // until it returns an element. Once an element is stored, that same object is
                // returned even if CommonSettings later exposes a different one.
                if (_Instance == null)
                {
                    _Instance = CommonSettings.Instance.TaskSettings.RiverOilPollutionTask;
                }
                return _Instance;
            }
        }

        /// <summary>
        /// No IsRequired or DefaultValue is given, and the attribute's IsRequired defaults to
        /// false. The X and Y grid paths are independent keys, and nothing here checks that both
        /// are set together.
        /// </summary>
        [ConfigurationProperty("currentXGridPath")]
        public string CurrentXGridPath
        {
            get { return (String)this["currentXGridPath"]; }
        }

        [ConfigurationProperty("currentYGridPath")]
        public string CurrentYGridPath
        {
            get { return (String)this["currentYGridPath"]; }
        }

        /// <summary>
        /// The line layer and polygon layer names are separate keys with separate default literals.
        /// Overriding one leaves the other at its default.
        /// </summary>
        [ConfigurationProperty("riverLineLayerName", DefaultValue = "Реки")]
        public string RiverLineLayerName
        {
            get { return (String)this["riverLineLayerName"]; }
        }


        [ConfigurationProperty("riverPolygonLayerName", DefaultValue = "Реки площадные")]
        public string RiverPolygonLayerName
        {
            get { return (String)this["riverPolygonLayerName"]; }
        }

        /// <summary>
        /// A Double with default 1.0d. No range validator is attached, so zero or negative speeds
        /// load unchanged.
        /// </summary>
        [ConfigurationProperty("defaultCurrentSpeed", DefaultValue = 1.0d)]
        public Double DefaultCurrentSpeed
        {
            get { return (Double)this["defaultCurrentSpeed"]; }
        }

        /// <summary>
        /// A Double with default 30.0d. As with the other numeric keys here, no unit or bound is
        /// enforced by this class.
        /// </summary>
        [ConfigurationProperty("step", DefaultValue = 30.0d)]
        public Double Step
        {
            get { return (Double)this["step"]; }
        }
    }

    /// <summary>
    /// Settings for the solid explosion task: an epsilon value plus the agent provider type and its
    /// init string, all optional.
    /// </summary>
    public class SolidExplosionTaskElement : ConfigurationElement
    {
        /// <summary>
        /// The default 0.1 is a double literal, which matches the Double cast in the getter. No
        /// validator bounds it, so 0 or a negative value is returned as given.
        /// </summary>
        [ConfigurationProperty("epsilon", IsRequired = false, DefaultValue = 0.1)]
        public Double Epsilon
        {
            get { return (Double)this["epsilon"]; }
        }

        [ConfigurationProperty("agentProviderType", IsRequired = false, DefaultValue = "Cylevo.CS3.Model.Common.XmlProvider`1[[Cylevo.CS3.Model.Explosion.SolidExplosive.ChemicalAgent, Cylevo.CS3.Model.Explosion.SolidExplosive]], Cylevo.CS3.Model.Common")]
        public string AgentProviderType
        {
            get { return (String)this["agentProviderType"]; }
        }

        /// <summary>
        /// Works together with AgentProviderType. The default file name differs from the ones used
        /// by the other tasks' agent providers, so each task reads its own agent list.
        /// </summary>
        [ConfigurationProperty("agentProviderInitString", IsRequired = false, DefaultValue = "SolidExplosiveAgents.xml")]
        public string AgentProviderInitString
        {
            get { return (String)this["agentProviderInitString"]; }
        }
    }

    /// <summary>
    /// Three optional layer names for the warning zone task. Two of them default to non-empty
    /// literals.
    /// </summary>
    public class WarningZoneTaskElement : ConfigurationElement
    {
        /// <summary>
        /// Uses the same key and default as MinenergoTaskElement.MunitipalityLayerName. The two are
        /// separate elements, so each task's value is set independently.
        /// </summary>
        [ConfigurationProperty("munitipalityLayerName", IsRequired = false, DefaultValue = "МО")]
        public string MunitipalityLayerName
        {
            get { return (String)this["munitipalityLayerName"]; }
        }

        /// <summary>
        /// The key is pooLayerName in that exact casing. XML attribute names are case-sensitive, so
        /// "POOLayerName" in configuration text would not be read into this property.
        /// </summary>
        [ConfigurationProperty("pooLayerName", IsRequired = false, DefaultValue = "ПОО")]
        public string POOLayerName
        {
            get { return (String)this["pooLayerName"]; }
        }

        [ConfigurationProperty("emergencyEvacuationZoneLayerName", IsRequired = false, DefaultValue = "")]
        public string EmergencyEvacuationZoneLayerName
        {
            get { return (string)this["emergencyEvacuationZoneLayerName"]; }
        }
    }

    /// <summary>
    /// Settings for the accident zone population task: field names for reading objects and
    /// buildings, options for estimating child counts and density-based population, a
    /// residential-flag mapping, and an inclusion switch. Apart from objectsInZoneLayerName and the
    /// isResidental mapping, every key has a default.
    /// </summary>
    public class AccidentZonePopulationTaskElement : ConfigurationElement
    {
        /// <summary>
        /// This is the only plain string key in this element without a DefaultValue. An omitted
        /// value cannot be told apart here from one that was set deliberately.
        /// </summary>
        [ConfigurationProperty("objectsInZoneLayerName", IsRequired = false)]
        public string ObjectsInZoneLayerName
        {
            get { return (String)this["objectsInZoneLayerName"]; }
        }

        /// <summary>
        /// The id, name, address, object type and population field keys all default to literals
        /// spelled like the property name without the FieldName suffix. A data source that uses
        /// other field names must override each one.
        /// </summary>
        [ConfigurationProperty("idFieldName", IsRequired = false, DefaultValue = "Id")]
        public string IdFieldName
        {
            get { return (String)this["idFieldName"]; }
        }

        [ConfigurationProperty("nameFieldName", IsRequired = false, DefaultValue = "Name")]
        public string NameFieldName
        {
            get { return (String)this["nameFieldName"]; }
        }

        [ConfigurationProperty("addressFieldName", IsRequired = false, DefaultValue = "Address")]
        public string AddressFieldName
        {
            get { return (String)this["addressFieldName"]; }
        }

        [ConfigurationProperty("objectTypeFieldName", IsRequired = false, DefaultValue = "ObjectType")]
        public string ObjectTypeFieldName
        {
            get { return (String)this["objectTypeFieldName"]; }
        }

        [ConfigurationProperty("populationFieldName", IsRequired = false, DefaultValue = "Population")]
        public string PopulationFieldName
        {
            get { return (String)this["populationFieldName"]; }
        }

        /// <summary>
        /// Поле населённого пункта: 0 — не считать население по домам (пусто — считать)
        /// </summary>
        [ConfigurationProperty("useBuildingFieldName", IsRequired = false, DefaultValue = "UseBuilding")]
        public string UseBuildingFieldName
        {
            get { return (String)this["useBuildingFieldName"]; }
        }

        /// <summary>
        /// Поле численности детей (пусто — по доле <see cref="ChildPercent"/>)
        /// </summary>
        [ConfigurationProperty("childPopulationField", IsRequired = false, DefaultValue = "")]
        public string ChildPopulationField
        {
            // The default for this key is blank. Any choice between this field and ChildPercent is
            // not made in this class; the getter only returns the text.
            get { return (String)this["childPopulationField"]; }
        }

        /// <summary>
        /// Доля детей в населении (0...1)
        /// </summary>
        [ConfigurationProperty("childPercent", IsRequired = false, DefaultValue = 0.2)]
        public Double ChildPercent
        {
            // The default 0.2 is a fifth, so 1000 people correspond to 200 children under the
            // share rule described above. The 0...1 range is not enforced, so a percentage written
            // as 20 loads unchanged.
            get { return (Double)this["childPercent"]; }
        }

        /// <summary>
        /// Считать население домов без данных по плотности населения
        /// </summary>
        [ConfigurationProperty("calcPopulationFromDensity", IsRequired = false, DefaultValue = false)]
        public bool CalcPopulationFromDensity
        {
            // Off by default, so the density, area and level field keys below take effect only if
            // this is set to true in configuration.
            get { return (bool)this["calcPopulationFromDensity"]; }
        }

        /// <summary>
        /// The density, full-area and building-level field keys are ordinary strings with literal
        /// defaults. None of them is checked against any layer when the configuration loads.
        /// </summary>
        [ConfigurationProperty("populationDensityField", IsRequired = false, DefaultValue = "PopulationDensity")]
        public string PopulationDensityField
        {
            get { return (String)this["populationDensityField"]; }
        }

        [ConfigurationProperty("fullAreaField", IsRequired = false, DefaultValue = "FullArea")]
        public string FullAreaField
        {
            get { return (String)this["fullAreaField"]; }
        }

        /// <summary>
        /// Defaults to "Level", the same literal as FreshetTaskElement.BuildingTypeFieldName. They
        /// are separate keys, so changing one does not change the other.
        /// </summary>
        [ConfigurationProperty("buildingLevelField", IsRequired = false, DefaultValue = "Level")]
        public string BuildingLevelField
        {
            get { return (String)this["buildingLevelField"]; }
        }

        /// <summary>
        /// Признак жилого дома: поле и сопоставление значений (жилой — 1)
        /// </summary>
        [ConfigurationProperty("isResidental", IsRequired = false)]
        public PropertyMapping IsResidental
        {
            // A nested PropertyMapping element rather than an attribute. The getter casts the
            // indexer's result to that type, so the element's own structure and keys come from
            // PropertyMapping.
            get { return (PropertyMapping)this["isResidental"]; }
        }

        [ConfigurationProperty("includeLayerObjectsInAffectedAddresserObjects", IsRequired = false, DefaultValue = false)]
        public bool IncludeLayerObjectsInAffectedAddresserObjects
        {
            // Off by default. The key name is spelled exactly as written, so configuration text
            // must match it character for character.
            get { return (bool)this["includeLayerObjectsInAffectedAddresserObjects"]; }
        }
    }

    /// <summary>
    /// Settings for this task: four layer names, four population protection fractions, a required
    /// agricultural work period, neutralizer truck figures, a population provider type name, and
    /// the chemical agent provider settings. It is the only element in the file whose required keys
    /// are dates.
    /// </summary>
    public class AhovRd90TaskElement : ConfigurationElement
    {
        [ConfigurationProperty("settelmentLayer", IsRequired = false)]
        public string SettelmentLayer
        {
            // The key is settelmentLayer, while BuildingsLayerName reads the key buildingsLayer
            // without the Name suffix. The property names and key names do not correspond
            // one-to-one.
            get { return (String)this["settelmentLayer"]; }
        }

        [ConfigurationProperty("buildingsLayer", IsRequired = false)]
        public string BuildingsLayerName
        {
            get { return (String)this["buildingsLayer"]; }
        }

        [ConfigurationProperty("townLayer", IsRequired = false)]
        public string TownLayer
        {
            get { return (String)this["townLayer"]; }
        }

        [ConfigurationProperty("townQuartersLayer", IsRequired = false)]
        public string TownQuartersLayer
        {
            get { return (String)this["townQuartersLayer"]; }
        }

        [ConfigurationProperty("townPopulationWithGasMask", IsRequired = false, DefaultValue = 0.0)]
        public Double TownPopulationWithGasMask
        {
            // The four protection values are Doubles defaulting to 0.0. No validator limits them
            // to a fraction range, so any number in the configuration is returned as written.
            get { return (Double)this["townPopulationWithGasMask"]; }
        }

        [ConfigurationProperty("ruralPopulationWithGasMask", IsRequired = false, DefaultValue = 0.0)]
        public Double RuralPopulationWithGasMask
        {
            get { return (Double)this["ruralPopulationWithGasMask"]; }
        }

        [ConfigurationProperty("shelterForTownPopulation", IsRequired = false, DefaultValue = 0.0)]
        public Double ShelterForTownPopulation
        {
            get { return (Double)this["shelterForTownPopulation"]; }
        }

        [ConfigurationProperty("shelterForRuralPopulation", IsRequired = false, DefaultValue = 0.0)]
        public Double ShelterForRuralPopulation
        {
            get { return (Double)this["shelterForRuralPopulation"]; }
        }

        [ConfigurationProperty("beginningOfAgriculturalWork", IsRequired = true)]
        public DateTime BeginningOfAgriculturalWork
        {
            // Both date keys are required, so loading fails if either is absent.
            // Convert.ToDateTime returns a value that is already a DateTime unchanged.
            get { return Convert.ToDateTime(this["beginningOfAgriculturalWork"]); }
        }

        [ConfigurationProperty("endOfAgriculturalWork", IsRequired = true)]
        public DateTime EndOfAgriculturalWork
        {
            // Nothing in this class compares the two dates. An end earlier than the beginning
            // loads without error.
            get { return Convert.ToDateTime(this["endOfAgriculturalWork"]); }
        }

        [ConfigurationProperty("truckWithNeutralizerTravelTime", IsRequired = false, DefaultValue = 60)]
        public int TruckWithNeutralizerTravelTime
        {
            // The travel, filling and work times are int with int defaults of 60, 30 and 10.
            // Config text such as 7.5 therefore fails conversion when the section loads. By
            // contrast, TruckWithNeutralizerVolume is a Double and accepts fractional values such
            // as its default 2.5.
            get { return (int)this["truckWithNeutralizerTravelTime"]; }
        }

        [ConfigurationProperty("truckWithNeutralizerFillingTime", IsRequired = false, DefaultValue = 30)]
        public int TruckWithNeutralizerFillingTime
        {
            get { return (int)this["truckWithNeutralizerFillingTime"]; }
        }

        [ConfigurationProperty("truckWithNeutralizerWorkTime", IsRequired = false, DefaultValue = 10)]
        public int TruckWithNeutralizerWorkTime
        {
            get { return (int)this["truckWithNeutralizerWorkTime"]; }
        }

        [ConfigurationProperty("truckWithNeutralizerVolume", IsRequired = false, DefaultValue = 2.5)]
        public double TruckWithNeutralizerVolume
        {
            get { return (Double)this["truckWithNeutralizerVolume"]; }
        }

        [ConfigurationProperty("populationProvider", IsRequired = false, DefaultValue = "Cylevo.CS3.Provider.Population.PopulationProvider, Cylevo.CS3.Provider.Population")]
        public string PopulationProvider
        {
            // Although the key lacks the Type suffix, it holds an assembly-qualified type name in
            // the same "Namespace.Type, Assembly" form as the other provider keys.
            get { return (String)this["populationProvider"]; }
        }

        [ConfigurationProperty("timeToEliminate", IsRequired = false, DefaultValue = 30)]
        public int TimeToEliminate
        {
            // An int with default 30. Like the truck times, it rejects fractional text when the
            // configuration loads.
            get { return (int)this["timeToEliminate"]; }
        }

        // ChemicalAgentProvider
        [ConfigurationProperty("agentProviderType", IsRequired = false, DefaultValue = "Cylevo.CS3.Model.Common.XmlProvider`1[[Cylevo.CS3.Model.AhovRd90.ChemicalAgent, Cylevo.CS3.Model.AhovRd90]], Cylevo.CS3.Model.Common")]
        public string AgentProviderType
        {
            get { return (String)this["agentProviderType"]; }
        }

        [ConfigurationProperty("agentProviderInitString", IsRequired = false, DefaultValue = "ChemicalAgents.xml")]
        public string AgentProviderInitString
        {
            // Works together with AgentProviderType just above. Together they select this task's
            // chemical agent source, independently of the other tasks.
            get { return (String)this["agentProviderInitString"]; }
        }

    }
    /// <summary>
    /// Settings for the forest fire task: two distances, two switches controlling the calculation
    /// extent and grid, two layer names, and two display switches. Every key is optional.
    /// </summary>
    public class ForestFireTaskElement : ConfigurationElement
    {
        [ConfigurationProperty("evacuationZoneRadius", IsRequired = false, DefaultValue = 500.0)]
        public double EvacuationZoneRadius
        {
            // The default 500.0 is a double literal, so it matches the Double cast without
            // conversion.
            get { return (Double)this["evacuationZoneRadius"]; }
        }

        [ConfigurationProperty("calculationDistance", IsRequired = false, DefaultValue = 100000.0)]
        public double CalculationDistance
        {
            // Uses the same key name as FreshetTaskElement.CalculationDistance but a different
            // default. They are separate elements, so neither value affects the other.
            get { return (Double)this["calculationDistance"]; }
        }

        [ConfigurationProperty("isLimitByReliefExtent", IsRequired = false, DefaultValue = true)]
        public bool IsLimitByReliefExtent
        {
            get { return (Boolean)this["isLimitByReliefExtent"]; }
        }

        [ConfigurationProperty("useForestGrid", IsRequired = false, DefaultValue = false)]
        public bool UseForestGrid
        {
            get { return (bool)this["useForestGrid"]; }
        }

        [ConfigurationProperty("settelmentLayer", IsRequired = false)]
        public string SettelmentLayer
        {
            // The same key spellings as in AhovRd90TaskElement, settelmentLayer and
            // buildingsLayer, set here for this task only.
            get { return (String)this["settelmentLayer"]; }
        }

        [ConfigurationProperty("buildingsLayer", IsRequired = false)]
        public string BuildingsLayerName
        {
            get { return (String)this["buildingsLayer"]; }
        }

        [ConfigurationProperty("showEvacuationZone", IsRequired = false, DefaultValue = false)]
        public bool ShowEvacuationZone
        {
            // The two display switches have opposite defaults. With no configuration, the fire
            // zone is flagged on and the evacuation zone is flagged off.
            get { return (bool)this["showEvacuationZone"]; }
        }

        [ConfigurationProperty("showFireZone", IsRequired = false, DefaultValue = true)]
        public bool ShowFireZone
        {
            get { return (bool)this["showFireZone"]; }
        }
    }

    /// <summary>
    /// Settings for the explosion task: two required layer names, a weather query interval, shifts
    /// per day, and a text list of monthly average temperatures.
    /// </summary>
    public class ExplosionTaskElement : ConfigurationElement
    {
        /// <summary>
        /// Both layer-name keys are required, so an explosion element that omits either fails at
        /// load time.
        /// </summary>
        [ConfigurationProperty("settlementLayerName", IsRequired = true)]
        public string SettlementLayerName
        {
            get { return (String)this["settlementLayerName"]; }
        }

        [ConfigurationProperty("buildingsLayerName", IsRequired = true)]
        public string BuildingsLayerName
        {
            get { return (String)this["buildingsLayerName"]; }
        }

        [ConfigurationProperty("weatherQueryInterval", IsRequired = false, DefaultValue = 3)]
        public int WeatherQueryInterval
        {
            get { return (int)this["weatherQueryInterval"]; }
        }

        /// <summary>
        /// An int with no DefaultValue, unlike WeatherQueryInterval above. An omitted key gives
        /// whatever System.Configuration supplies for an int property without a default.
        /// </summary>
        [ConfigurationProperty("shiftsPerDay", IsRequired = false)]
        public int ShiftsPerDay
        {
            get { return (int)this["shiftsPerDay"]; }
        }

        [ConfigurationProperty("monthAverageTemperature", IsRequired = false, DefaultValue = "-15, -10, -5, 0, 5, 10, 15, 10, 5, 0, -5, -10")]
        public string MonthAverageTemperature
        {
            // Returned as raw text without parsing. The default holds twelve comma-separated
            // values, and nothing here checks the count or the number format.
            get { return (String)this["monthAverageTemperature"]; }
        }
    }

    /// <summary>
    /// Settings for the freshet task, grouped into layer names, search and buffer distances,
    /// evacuation and reconnaissance timings, transport figures, flood interpolation options, and a
    /// region of dam-related keys. Every key is optional.
    /// </summary>
    public class FreshetTaskElement : ConfigurationElement
    {
        /// <summary>
        /// БСВ или ВСВ?
        /// </summary>
        [ConfigurationProperty("isBalticSystem", IsRequired = false, DefaultValue = true)]
        public bool IsBalticSystem
        {
            get { return (bool)this["isBalticSystem"]; }
        }

        /// <summary>
        /// Максимальная высота подтопления при прогнозировании обстановки при разливах рек.
        /// </summary>
        [ConfigurationProperty("maxFloodLevel", IsRequired = false, DefaultValue = 10.0d)]
        public Double MaxFloodLevel
        {
            // A Double with default 10.0d. Only the type is enforced; no upper or lower bound is
            // applied to the configured value.
            get { return (Double)this["maxFloodLevel"]; }
        }

        /// <summary>
        /// Дистанция оценки трансграничного затопления в метрах
        /// </summary>
        [ConfigurationProperty("calculationDistance", IsRequired = false, DefaultValue = 30000d)]
        public double CalculationDistance
        {
            get { return (Double)this["calculationDistance"]; }
        }

        [ConfigurationProperty("settlementLayerName", IsRequired = false)]
        public string SettlementLayerName
        {
            // None of the layer-name keys from here to roadsLayerName has a default. Each one must
            // be configured wherever its layer is needed.
            get { return (String)this["settlementLayerName"]; }
        }

        // Model`s Names
        [ConfigurationProperty("settlementPolygonLayerName", IsRequired = false)]
        public string SettlementPolygonLayerName
        {
            get { return (String)this["settlementPolygonLayerName"]; }
        }

        [ConfigurationProperty("riverLayerName", IsRequired = false)]
        public string RiverLayerName
        {
            get { return (String)this["riverLayerName"]; }
        }

        [ConfigurationProperty("townLayerName", IsRequired = false)]
        public string TownLayerName
        {
            get { return (String)this["townLayerName"]; }
        }

        [ConfigurationProperty("evacuationPointsLayerName", IsRequired = false)]
        public string EvacuationPointsLayerName
        {
            get { return (String)this["evacuationPointsLayerName"]; }
        }

        [ConfigurationProperty("buildingsLayerName", IsRequired = false)]
        public string BuildingsLayerName
        {
            get { return (String)this["buildingsLayerName"]; }
        }

        [ConfigurationProperty("townQuartersLayerName", IsRequired = false)]
        public string TownQuartersLayerName
        {
            get { return (String)this["townQuartersLayerName"]; }
        }

        [ConfigurationProperty("roadsLayerName", IsRequired = false)]
        public string RoadsLayerName
        {
            get { return (String)this["roadsLayerName"]; }
        }

        // Accuracy of definition
        [ConfigurationProperty("searchTolerance", IsRequired = false, DefaultValue = 1000)]
        public Int32 SearchTolerance
        {
            // The search tolerance and the two buffers are Int32 with int defaults of 1000, 10000
            // and 20000. Fractional text for any of them fails conversion at load time.
            get { return (Int32)this["searchTolerance"]; }
        }

        [ConfigurationProperty("evacuationPointBuffer", IsRequired = false, DefaultValue = 10000)]
        public Int32 EvacuationPointBuffer
        {
            get { return (Int32)this["evacuationPointBuffer"]; }
        }

        [ConfigurationProperty("roadsBuffer", IsRequired = false, DefaultValue = 20000)]
        public Int32 RoadsBuffer
        {
            get { return (Int32)this["roadsBuffer"]; }
        }

        // Calculatin parameters
        [ConfigurationProperty("evacuationTime", IsRequired = false, DefaultValue = 240)]
        public Int32 EvacuationTime
        {
            // The timing keys are all Int32 with int defaults: 240 for evacuation and 24 for each
            // of the three research and reconnaissance times.
            get { return (Int32)this["evacuationTime"]; }
        }

        [ConfigurationProperty("researchOnWaterTime", IsRequired = false, DefaultValue = 24)]
        public Int32 ResearchOnWaterTime
        {
            get { return (Int32)this["researchOnWaterTime"]; }
        }

        [ConfigurationProperty("researchOnWaterForRiverTime", IsRequired = false, DefaultValue = 24)]
        public Int32 ResearchOnWaterForRiverTime
        {
            get { return (Int32)this["researchOnWaterForRiverTime"]; }
        }

        [ConfigurationProperty("floatingCraftSpeed", IsRequired = false, DefaultValue = 150)]
        public Int32 FloatingCraftSpeed
        {
            // The floating craft and bus keys are parallel triples of speed, capacity and boarding
            // time. Their defaults are 150, 10 and 5 for craft and 500, 40 and 5 for buses.
            get { return (Int32)this["floatingCraftSpeed"]; }
        }

        [ConfigurationProperty("floatingCraftCapacity", IsRequired = false, DefaultValue = 10)]
        public Int32 FloatingCraftCapacity
        {
            get { return (Int32)this["floatingCraftCapacity"]; }
        }

        [ConfigurationProperty("floatingCraftBoardingTime", IsRequired = false, DefaultValue = 5)]
        public Int32 FloatingCraftBoardingTime
        {
            get { return (Int32)this["floatingCraftBoardingTime"]; }
        }

        [ConfigurationProperty("busSpeed", IsRequired = false, DefaultValue = 500)]
        public Int32 BusSpeed
        {
            get { return (Int32)this["busSpeed"]; }
        }

        [ConfigurationProperty("busCapacity", IsRequired = false, DefaultValue = 40)]
        public Int32 BusCapacity
        {
            get { return (Int32)this["busCapacity"]; }
        }

        [ConfigurationProperty("busBoardingTime", IsRequired = false, DefaultValue = 5)]
        public Int32 BusBoardingTime
        {
            get { return (Int32)this["busBoardingTime"]; }
        }

        [ConfigurationProperty("aerialReconnaissanceTime", IsRequired = false, DefaultValue = 24)]
        public Int32 AerialReconnaissanceTime
        {
            get { return (Int32)this["aerialReconnaissanceTime"]; }
        }

        [ConfigurationProperty("buildingTypeFieldName", IsRequired = false, DefaultValue = "Level")]
        public string BuildingTypeFieldName
        {
            get { return (String)this["buildingTypeFieldName"]; }
        }

        [ConfigurationProperty("roughnessProviderType", IsRequired = false, DefaultValue = "Cylevo.CS3.Provider.Flood.Freshet.Xml.XmlRoughnessFactorProvider, Cylevo.CS3.Provider.Flood.Freshet.Xml")]
        public string RoughnessProviderType
        {
            // The default is an assembly-qualified type name in the same form as the other
            // provider keys. It is read as text and not resolved in this class.
            get { return (String)this["roughnessProviderType"]; }
        }

        [ConfigurationProperty("isInterpolateFloodPoints", IsRequired = false, DefaultValue = "true")]
        public bool IsInterpolateFloodPoints
        {
            get { return (bool)this["isInterpolateFloodPoints"]; }
        }

        [ConfigurationProperty("isCorrectRiverLevelByTopology", IsRequired = false, DefaultValue = "true")]
        public bool IsCorrectRiverLevelByTopology
        {
            get { return (bool)this["isCorrectRiverLevelByTopology"]; }
        }

        /// <summary>
        /// Количество точек подтопления
        /// </summary>
        [ConfigurationProperty("floodInterpolationHeightStep", IsRequired = false, DefaultValue = 0.25)]
        public Double FloodInterpolationHeightStep
        {
            get { return (Double)this["floodInterpolationHeightStep"]; }
        }

        /// <summary>
        /// Радиус сглаживания сетки глубин подтопления
        /// </summary>
        [ConfigurationProperty("floodGridSmoothRadius", IsRequired = false, DefaultValue = 0d)]
        public Double FloodGridSmoothRadius
        {
            // The default of zero leaves the smoothing radius at zero unless configured. As a
            // Double, it accepts fractional values.
            get { return (Double)this["floodGridSmoothRadius"]; }
        }

        /// <summary>
        /// Максимальный размер разрыва реки
        /// </summary>
        [ConfigurationProperty("floodInterpolationRiverConnectionTolerance", IsRequired = false, DefaultValue = 500.0d)]
        public Double FloodInterpolationRiverConnectionTolerance
        {
            // The default 500.0d and the search tolerance below, 5000.0, are both Doubles. No rule
            // here requires one to be smaller than the other.
            get { return (Double)this["floodInterpolationRiverConnectionTolerance"]; }
        }

        /// <summary>
        /// Дистанция поиска точки реки для расчетов на основе топологии объектов
        /// </summary>
        [ConfigurationProperty("floodInterpolationRiverSearchTolerance", IsRequired = false, DefaultValue = 5000.0)]
        public Double FloodInterpolationRiverSearchTolerance
        {
            get { return (Double)this["floodInterpolationRiverSearchTolerance"]; }
        }

        #region Damn Reserch Fields
        [ConfigurationProperty("damLayerName", IsRequired = false)]
        public string DamLayerName
        {
            // The dam, gauge, tolerance and emergency-layer keys repeat names used in
            // WaterPollutionTaskElement. Because they belong to a separate element, each task's
            // values are set independently.
            get { return (String)this["damLayerName"]; }
        }

        [ConfigurationProperty("waterGaugesLayerName", IsRequired = false)]
        public string WaterGaugesLayerName
        {
            get { return (String)this["waterGaugesLayerName"]; }
        }

        [ConfigurationProperty("searchWaterGaugesTolerance", IsRequired = false, DefaultValue = 100.0d)]
        public Double SearchWaterGaugesTolerance
        {
            get { return (Double)this["searchWaterGaugesTolerance"]; }
        }

        [ConfigurationProperty("criticalWaterLayer", IsRequired = false, DefaultValue = 0d)]
        public Double CriticalWaterLayer
        {
            // A Double with default 0d, returned as configured with no range check.
            get { return (Double)this["criticalWaterLayer"]; }
        }

        [ConfigurationProperty("layersDeterminingEmergency", IsRequired = false, DefaultValue = "")]
        public string LayersDeterminingEmergency
        {
            get { return (string)this["layersDeterminingEmergency"]; }
        } 
        #endregion

    }
}
