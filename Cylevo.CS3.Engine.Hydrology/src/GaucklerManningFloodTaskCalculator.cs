/*
 * Runs a flood task end to end. It loads reservoirs, river lines and cross sections from the geo
 * service and builds the downstream river network from each flow measurement point. It keeps only
 * cross sections that are steep enough and have both bank isolines well above the water. Each
 * measurement's value goes to the nearest downstream cross section, and flows are accumulated
 * through the section graph. GaucklerManningFloodCalculator then fills levels and depths into the
 * states, which become the task result. Layer names, tolerance, coordinate system and slope units
 * take their defaults from CommonSettings when the object is created.
 */
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Model.Hydrology;
using Cylevo.CS3.Provider.Geo.InterMap;
using Cylevo.InterMap;
using Cylevo.InterMap.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cylevo.CS3.Engine.Hydrology
{
    public class GaucklerManningFloodTaskCalculator
    {
        public string ReservoirsLayerName { get; set; } = CommonSettings.Instance.TaskSettings.GaucklerManningFloodTask.ReservoirsLayerName;

        public string RiverLineLayerName { get; set; } = CommonSettings.Instance.TaskSettings.GaucklerManningFloodTask.RiverLineLayerName;

        public string RiverCrossSectionsLayerName { get; set; } = CommonSettings.Instance.TaskSettings.GaucklerManningFloodTask.RiverCrossSectionsLayerName;

        public double RiverCrossSectionSearchTolerance { get; set; } = CommonSettings.Instance.TaskSettings.GaucklerManningFloodTask.RiverCrossSectionSearchTolerance;

        public int CoordinateSystemCode { get; set; } = CommonSettings.Instance.DefaultCS;

        public SlopeUnits SlopeUnits { get; set; } = ParseEnum(CommonSettings.Instance.TaskSettings.GaucklerManningFloodTask.SlopeUnits, SlopeUnits.IntegerPerMill);

        /// <summary>
        /// The parse ignores case; any string that Enum.TryParse rejects, including null, yields
        /// defaultValue.
        /// </summary>
        static T ParseEnum<T>(string str, T defaultValue) where T : struct
        {
            if (Enum.TryParse(str, true, out T enumValue))
                return enumValue;

            return defaultValue;
        }

        #region Methods

        public GaucklerManningFloodTask Calculate(GaucklerManningFloodTask task)
        {
            //Получение данных
            var _geoService = new InterMapGeoService();

            var _reservoirs = _geoService.GetObjects(ReservoirsLayerName, ExtentF.Empty, CoordinateSystemCode);
            var _riverLines = _geoService.GetObjects(RiverLineLayerName, ExtentF.Empty, CoordinateSystemCode);

            var _flowNetCalculator = new RiverFlowNetCalculator { CoordinateSystemCode = CoordinateSystemCode, RiverLayerName = RiverLineLayerName, IsSplitStartSegment = true };

            var _fullFlowNetSegments = new List<RiverNetSegment>();
            var _measurePoints = new Dictionary<NumericMeasurementInPoint, PointD>();

            foreach (var _measurementInPoint in task.InputData.FlowMeasurements)
            {
                var _measureCoordinates = _measurementInPoint.Point;

                // Measurements in another coordinate system are transformed, so the network search
                // and the nearest-joint lookup work in one system.
                if (_measurementInPoint.CoordinateSystemCode != CoordinateSystemCode)
                    _measureCoordinates = GeoTransform.FromCodes(_measurementInPoint.CoordinateSystemCode, CoordinateSystemCode).Transform(_measurementInPoint.Point);
                // Keyed by the measurement so the second loop reuses the transformed point.
                _measurePoints[_measurementInPoint] = _measureCoordinates;

                // Builds the downstream net from the point; joints whose OutflowSegments is null
                // are dropped before flattening.
                var _flowNetSegments = _flowNetCalculator.CalculateRiverOutflowNet(_measureCoordinates, _geoService).
                    Where(joint => joint.OutflowSegments != null).
                    SelectMany(joint => joint.OutflowSegments).
                    ToArray();

                _flowNetSegments = RiverFlowNetOperations.Cut(_flowNetSegments, _reservoirs.Select(reservoir => reservoir.Geometry));

                _fullFlowNetSegments.AddRange(_flowNetSegments);

                RiverFlowNetOperations.CheckIntegrity(_flowNetSegments);
            }

            // The per-measurement nets are merged into one net, which is cut by the reservoir
            // outlines again.
            var _flowNet = RiverFlowNetOperations.Union(_fullFlowNetSegments);

            _flowNet = RiverFlowNetOperations.Cut(_flowNet, _reservoirs.Select(reservoir => reservoir.Geometry));

            var _riverCrossSectionProvider = new RiverCrossSectionProvider
            {
                RiverCrossSectionsLayerName = RiverCrossSectionsLayerName,
                RiverCrossSectionSearchTolerance = RiverCrossSectionSearchTolerance,
                CoordinateSystemCode = CoordinateSystemCode,
                SlopeUnits = SlopeUnits
            };

            var _riverCrossSections = _geoService.GetObjects(RiverCrossSectionsLayerName, ExtentF.Empty, CoordinateSystemCode);

            // The isoline conditions keep the bank heights passed to the flood-width calculation
            // above zero, which that calculation requires; sections with a slope at or below 0.01
            // are also dropped.
            var _acceptableRiverCrossSections = _riverCrossSectionProvider.FromMapObjects(_riverCrossSections).
                Where(crossSection =>
                    (crossSection.Slope > 0.01) &&
                    (crossSection.LeftIsolineLevel > crossSection.Level + 1) &&
                    (crossSection.RightIsolineLevel > crossSection.Level + 1
                    )
                ).
                ToArray();

            var _graphCalculator = new RiverCrossSectionGraphCalculator();

            _acceptableRiverCrossSections = _graphCalculator.CalculateGraph(_acceptableRiverCrossSections, _flowNet, _riverLines);

            // Each state starts with only its section; Flow is set below for measured sections.
            var _riverCrossSectionStates = _acceptableRiverCrossSections.Select(crossSection => new RiverCrossSectionState { RiverCrossSection = crossSection }).
                ToArray();

            foreach (var _measurementInPoint in task.InputData.FlowMeasurements)
            {
                var _nearestRiverNetJoint = RiverFlowNetOperations.GetNearestJoint(_flowNet, _measurePoints[_measurementInPoint]);

                var _nearestCrossSection = RiverCrossSectionOperations.GetNearestDownstreamCrossSection(_acceptableRiverCrossSections, _flowNet, _nearestRiverNetJoint);

                // First throws InvalidOperationException if the nearest section has no state; when
                // several measurements map to one section, the last one's value remains.
                _riverCrossSectionStates.First(state => state.RiverCrossSection == _nearestCrossSection).Flow = _measurementInPoint.Value;
            }

            RiverCrossSectionOperations.AccumulateFlow(_riverCrossSectionStates);

            var _floodLevelCalculator = new GaucklerManningFloodCalculator();

            // Levels, depths and flows are written into the same state objects that go into the
            // result; a state whose Flow is still null is computed as zero flow.
            _floodLevelCalculator.CalculateFlood(_riverCrossSectionStates);

            task.Result = new GaucklerManningFloodResult
            {
                DateTime = task.InputData.DateTime,
                RiverCrossSectionStates = _riverCrossSectionStates
            };
            // The task object passed in is modified and returned.
            task.IsResult = true;

            return task;
        }

        #endregion
    }
}
