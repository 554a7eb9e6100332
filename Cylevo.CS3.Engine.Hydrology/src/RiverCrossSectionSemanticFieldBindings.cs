/*
 * Holds the semantic field names and slope unit for cross-section attributes, with the same names
 * and defaults as the matching properties of RiverCrossSectionProvider. It has no layer name,
 * coordinate system or search tolerance.
 */
using Cylevo.CS3.Model.Hydrology;

namespace Cylevo.CS3.Engine.Hydrology
{
    public class RiverCrossSectionSemanticFieldBindings
    {
        /// <summary>
        /// RiverCrossSectionProvider reads a null field name as a missing value.
        /// </summary>
        public string OffsetFieldName { get; set; } = "Offset";

        public string AzimuthFieldName { get; set; } = "Azimuth";

        public string FlowFieldName { get; set; } = "Flow";

        public string SectionAreaFieldName { get; set; } = "SectionArea";

        public string WettedPerimeterFieldName { get; set; } = "WettedPerimeter";

        public string VelocityFieldName { get; set; } = "Velocity";

        public string RiverWidthFieldName { get; set; } = "RiverWidth";

        public string LeftCoastDistanceFieldName { get; set; } = "LeftCoastDistance";
    
        public string RightCoastDistanceFieldName { get; set; } = "RightCoastDistance";

        /// <summary>
        /// In the provider, a missing Level becomes zero, while the other attributes stay null.
        /// </summary>
        public string LevelFieldName { get; set; } = "Level";

        public string AverageDepthFieldName { get; set; } = "AverageDepth";

        public string MaxDepthFieldName { get; set; } = "MaxDepth";

        public string SlopeFieldName { get; set; } = "Slope";

        /// <summary>
        /// With Promille, the provider's conversion returns the stored slope unchanged.
        /// </summary>
        public SlopeUnits SlopeUnits { get; set; } = SlopeUnits.Promille;

        public string TemperatureFieldName { get; set; } = "Temperature";

        public string LeftIsolineDistanceFieldName { get; set; } = "LeftIsolineDistance";

        public string LeftIsolineLevelFieldName { get; set; } = "LeftIsolineLevel";

        public string RightIsolineDistanceFieldName { get; set; } = "RightIsolineDistance";

        public string RightIsolineLevelFieldName { get; set; } = "RightIsolineLevel";

        public string RoughnessFieldName { get; set; } = "Roughness";

        public string LeftCoastRoughnessFieldName { get; set; } = "LeftCoastRoughness";

        public string RightCoastRoughnessFieldName { get; set; } = "RightCoastRoughness";
    }
}
