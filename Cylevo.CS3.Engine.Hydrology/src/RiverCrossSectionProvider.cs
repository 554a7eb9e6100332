/*
 * Turns map point objects into RiverCrossSection values, reading each numeric attribute from the
 * object's semantics under a configurable field name. ForRiverNet queries the cross-section layer
 * within the net's envelope grown by the search tolerance. It then attaches each point to the
 * nearest segment within that tolerance and recomputes its offset along the net. FromMapObjects
 * only reads attributes. Both go through _AssignCharacteristics, which converts slope to promille
 * and parses text numbers written with either decimal separator.
 */
using Cylevo.CS3.Engine.Common.Services;
using Cylevo.CS3.Model.Hydrology;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Geometry.Utilities;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Cylevo.CS3.Engine.Hydrology
{
    public class RiverCrossSectionProvider
    {
        /// <summary>
        /// Passed to the layer query and to line splitting in ForRiverNet.
        /// </summary>
        public int CoordinateSystemCode { get; set; }

        public string RiverCrossSectionsLayerName { get; set; }

        /// <summary>
        /// Objects farther than the tolerance from every segment are dropped, and any non-point
        /// object aborts the whole call with an exception.
        /// </summary>
        public RiverCrossSection[] ForRiverNet(IEnumerable<RiverNetSegment> riverNetSegments, IGeoService geoService)
        {
            // A local copy is made so the sort works on a list rather than on the caller's
            // sequence.
            var localNetSegments = riverNetSegments.ToList();

            // Sorting happens before any joint offset is read below.
            RiverNetTopologicalSorter.Instance.Sort(localNetSegments);

            // calculate query extents
            ExtentD netEnvelope = ExtentD.Union(localNetSegments.Select((RiverNetSegment segment) => segment.Geometry.Extent));
            // Inflating by the tolerance keeps points just outside the net's bounding box that are
            // still within matching distance of a segment.
            netEnvelope.Inflate((float)RiverCrossSectionSearchTolerance);

            // find crossSections
            var mapObjects = geoService.GetObjects(RiverCrossSectionsLayerName, netEnvelope.ToExtent(), CoordinateSystemCode, null);
            var results = new List<RiverCrossSection>();

            foreach (var mapObject in mapObjects)
            {
                if (mapObject.Geometry.GeometryType != GeometryType.Point)
                {
                    throw new Exception("Тип геометрии створа должен быть точечным");
                }

                // try find segment for this mapObject
                PointF crossSectionLocation = mapObject.Geometry[0][0];
                // The running minimum starts at the tolerance and only a strictly smaller distance
                // replaces it. Ties therefore keep the segment met first, and a distance equal to
                // the tolerance does not match.
                double tolerance = RiverCrossSectionSearchTolerance;
                RiverNetSegment minDistanceSegment = null;
                foreach (RiverNetSegment localNetSegment in localNetSegments)
                {
                    double distance = GeoOp.Distance(localNetSegment.Geometry, (PointD)crossSectionLocation);

                    if (distance < tolerance)
                    {
                        tolerance = distance;
                        minDistanceSegment = localNetSegment;
                    }
                }

                if (minDistanceSegment != null)
                {
                    // convert to RiverCrossSection
                    var  crossSection = new RiverCrossSection();
                    // This also sets Offset from the semantics, but the computed value below
                    // replaces it.
                    _AssignCharacteristics(crossSection, mapObject);

                    // assign river segment to cross section
                    crossSection.Segment = minDistanceSegment;

                    // set offset
                    var startJoint = minDistanceSegment.Start;
                    SplitLineResult splitLineResult = GeoOp.SplitLine(minDistanceSegment.Geometry, (PointD)crossSectionLocation, CoordinateSystemCode, true);
                    // The head part's length is added to the start joint's offset. Example: a
                    // start joint offset of 1000 and a head 250 long give 1250.
                    crossSection.Offset = startJoint.Offset + GeoOp.Length(splitLineResult.Head);
                    results.Add(crossSection);
                }
            }

            // Sorts by offset so results run along the net.
            return results.OrderBy((RiverCrossSection crossSection) => crossSection.Offset).ToArray();
        }


        /// <summary>
        /// Reads attributes only: Segment stays unset and Offset comes solely from the semantics.
        /// </summary>
        public RiverCrossSection[] FromMapObjects(IEnumerable<MapObject> mapObjects)
        {
            return mapObjects.Select((MapObject mapObject) =>
            {
                var crossSection = new RiverCrossSection();
                _AssignCharacteristics(crossSection, mapObject);
                return crossSection;
            }).ToArray();
        }

        private void _AssignCharacteristics(RiverCrossSection crossSection, MapObject mapObject)
        {
            var semantics = mapObject.Semantics;
            // The location is the first point of the first part; unlike ForRiverNet, the geometry
            // type is not checked here.
            crossSection.Location = (PointD)mapObject.Geometry[0][0];
            crossSection.CoordinateSystemCode = mapObject.Geometry.CoordinateSystemCode;

            crossSection.Offset = _TryGetNumericValue(semantics, OffsetFieldName);
            crossSection.Azimuth = _TryGetNumericValue(semantics, AzimuthFieldName);
            crossSection.Flow = _TryGetNumericValue(semantics, FlowFieldName);
            crossSection.SectionArea = _TryGetNumericValue(semantics, SectionAreaFieldName);
            crossSection.WettedPerimeter = _TryGetNumericValue(semantics, WettedPerimeterFieldName);
            crossSection.Velocity = _TryGetNumericValue(semantics, VelocityFieldName);
            crossSection.Width = _TryGetNumericValue(semantics, RiverWidthFieldName);
            crossSection.LeftCoastDistance = _TryGetNumericValue(semantics, LeftCoastDistanceFieldName);
            crossSection.RightCoastDistance = _TryGetNumericValue(semantics, RightCoastDistanceFieldName);
            // Level falls back to zero when absent or unparsable; every other attribute stays
            // null.
            crossSection.Level = _TryGetNumericValue(semantics, LevelFieldName) ?? 0D;
            crossSection.MaxDepth = _TryGetNumericValue(semantics, MaxDepthFieldName);
            crossSection.AverageDepth = _TryGetNumericValue(semantics, AverageDepthFieldName);
            crossSection.Temperature = _TryGetNumericValue(semantics, TemperatureFieldName);
            crossSection.LeftIsolineDistance = _TryGetNumericValue(semantics, LeftIsolineDistanceFieldName);
            crossSection.LeftIsolineLevel = _TryGetNumericValue(semantics, LeftIsolineLevelFieldName);
            crossSection.RightIsolineDistance = _TryGetNumericValue(semantics, RightIsolineDistanceFieldName);
            crossSection.RightIsolineLevel = _TryGetNumericValue(semantics, RightIsolineLevelFieldName);
            crossSection.Roughness = _TryGetNumericValue(semantics, RoughnessFieldName);
            crossSection.LeftCoastRoughness = _TryGetNumericValue(semantics, LeftCoastRoughnessFieldName);
            crossSection.RightCoastRoughness = _TryGetNumericValue(semantics, RightCoastRoughnessFieldName);

            double? slope = _TryGetNumericValue(semantics, SlopeFieldName);

            // Without a slope value, Slope is not assigned.
            if (slope != null) // convert slope to promille
            {
                crossSection.Slope = _SlopeToPromille((double)slope, SlopeUnits);
            }
        }

        /// <summary>
        /// Examples: Fraction 0.002 gives 2, Percent 0.5 gives 5, Degree 1 gives about 17.46 (1000
        /// × tan 1°), and Promille passes through unchanged. An undefined enum value throws.
        /// </summary>
        private double _SlopeToPromille(double slope, SlopeUnits slopeUnits)
        {
            switch (slopeUnits)
            {
                case SlopeUnits.Fraction:
                    return 1000D * slope;
                case SlopeUnits.Degree:
                    return 1000D * Math.Tan(slope * Math.PI / 180.0);
                case SlopeUnits.Radian:
                    return 1000D * Math.Tan(slope);
                case SlopeUnits.Percent:
                    return 10D * slope;
                case SlopeUnits.Promille:
                    return slope;
                default:
                    throw new ArgumentException("Недопустимое значение параметра slopeUnits", "slopeUnits");
            }
        }

        /// <summary>
        /// A null field name returns null, so setting a name property to null disables that
        /// attribute.
        /// </summary>
        private double? _TryGetNumericValue(IMapObjectSemantics semantics, string fieldName)
        {
            if (fieldName == null)
            {
                return null;
            }

            // attempt try get as double
            if (semantics.TryGetValue(fieldName, out double number))
            {
                return number;
            }

            // Reached when the value is not directly readable as a double, such as text or another
            // value type.
            var objValue = semantics.TryGetValue(fieldName);
            if (objValue == null)
            {
                return null;
            }

            var str = objValue as string;
            if (str != null)
            {
                // Commas become points before invariant parsing, so "1,5" reads as 1.5. Text with
                // both a thousands comma and a decimal point, such as "1,234.5", becomes "1.234.5"
                // and yields null.
                str = str.Replace(',', '.');
                if (double.TryParse(str, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out number))
                {
                    return number;
                }

                return null;
            }

            try
            {
                return Convert.ToDouble(objValue);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Each name property selects the semantic field read for one attribute, and it defaults to
        /// that attribute's own name.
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

        public string LevelFieldName { get; set; } = "Level";

        public string AverageDepthFieldName { get; set; } = "AverageDepth";

        public string MaxDepthFieldName { get; set; } = "MaxDepth";

        public string SlopeFieldName { get; set; } = "Slope";

        /// <summary>
        /// The unit the stored slope is in; the default Promille leaves values unchanged.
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

        /// <summary>
        /// Used both to grow the query envelope and as the exclusive upper bound on
        /// point-to-segment distance when matching.
        /// </summary>
        public double RiverCrossSectionSearchTolerance { get; set; } = 100.0;
    }
}
