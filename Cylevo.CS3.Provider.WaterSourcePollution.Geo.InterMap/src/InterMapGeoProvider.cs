/*
 * Converts points and primitives between a configurable projection coordinate system and other
 * systems, and searches map layers for a river and the water gauges near it. Every conversion
 * overload goes through the inherited Transform, with ProjectionCoordSystem as the target or the
 * source. SearchWaterGauges buffers the river geometry, collects gauge objects from the configured
 * layer inside that buffer, and appends caller-supplied gauges that also fall inside it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Cylevo.CS3.Configurations;
using Cylevo.CS3.Model.WaterSourcePollution;
using Cylevo.InterMap.Geometry;
using System.Diagnostics;
using Cylevo.CS3.Provider.Geo.InterMap;

namespace Cylevo.CS3.Provider.WaterSourcePollution.Geo.InterMap
{
	public class InterMapGeoProvider : InterMapGeoService, IGeoProvider
	{
		public InterMapGeoProvider()
		{
			// Starts from the configured default system; conversions read whatever value the
			// property holds when they are called.
			ProjectionCoordSystem = _settings.DefaultCS;
		}

		#region publics

		public PointF ConvertFromProjection(PointF point, int toCoordSystemCode)
		{
			// Widens to PointD for the transform and narrows the result back to float precision.
			return ConvertFromProjection(new PointD(point.X, point.Y), toCoordSystemCode).ToPointF();
		}

		public PointD ConvertFromProjection(PointD point, int toCoordSystemCode)
		{
			return Transform(point, ProjectionCoordSystem, toCoordSystemCode);
		}

		public Primitive ConvertFromProjection(Primitive primitive, int toCoordSystemCode)
		{
			return Transform(primitive, ProjectionCoordSystem, toCoordSystemCode);
		}

		public PointF ConvertToProjection(PointF point, int fromCoordSystemCode)
		{
			return ConvertToProjection(new PointD(point.X, point.Y), fromCoordSystemCode).ToPointF();
		}

		public PointD ConvertToProjection(PointD point, int fromCoordSystemCode)
		{
			return Transform(point, fromCoordSystemCode, ProjectionCoordSystem);
		}

		public Primitive ConvertToProjection(Primitive primitive, int fromCoordSystemCode)
		{
			return Transform(primitive, fromCoordSystemCode, ProjectionCoordSystem);
		}

		public Task<Primitive> SearchRiver(PointF point)
		{
			var searchPoint = point;
			// The search runs on a thread-pool thread, and the tolerance and river layer name are
			// read from settings only when the task executes.
			return Task.Run(() =>
				UnionLines(searchPoint, (float) CommonSettings.Instance.TaskSettings.WaterPollutionTask.SearchTolerance,
					new[] { CommonSettings.Instance.TaskSettings.WaterPollutionTask.RiverLayerName })
			);
		}

		public WaterGauge[] SearchWaterGauges(Primitive riverPrimitive,
			ICollection<WaterGauge> additionalWaterGauges = null)
		{
			// An empty layer name only logs a warning, and the search still goes ahead.
			if (String.IsNullOrEmpty(CommonSettings.Instance.TaskSettings.WaterPollutionTask.WaterGaugesLayerName))
				Trace.TraceWarning(
					"Не указан слой со створами (WaterPollutionTask.WaterGaugesLayerName).");

			var buffer = PrimitiveOp.Buffer(riverPrimitive, (float) CommonSettings.Instance.TaskSettings.WaterPollutionTask.SearchWaterGaugesTolerance, PrimitiveOp.BufferHighQuality);

			var waterGauges =
				(from o in GetObjects(CommonSettings.Instance.TaskSettings.WaterPollutionTask.WaterGaugesLayerName, buffer)
					select new WaterGauge
					{
						// Takes the first point of the first geometry part, X as longitude and Y
						// as latitude, in the layer's coordinate system; missing width, velocity
						// and depth become 20, 1 and 5.
						Latitude = o.Geometry.First().Points[0].Y,
						Longitude = o.Geometry.First().Points[0].X,
						CoordSystemCode = o.Geometry.CoordinateSystemCode,
						Width = o.Semantics.TryGetValue(CommonSettings.Instance.TaskSettings.WaterPollutionTask.WidthFieldName, 20.0),
						Velocity = o.Semantics.TryGetValue(CommonSettings.Instance.TaskSettings.WaterPollutionTask.VelocityFieldName, 1.0),
						Depth = o.Semantics.TryGetValue(CommonSettings.Instance.TaskSettings.WaterPollutionTask.DepthFieldName, 5.0)
					}).ToList();

			if (additionalWaterGauges != null)
			{
				// Kept gauges retain their original coordinates, because the projection conversion
				// serves only the inside-buffer test.
				waterGauges.AddRange(
					additionalWaterGauges.Where(
						additionalWaterGauge =>
							PrimitiveOp.IsPointInside(
								ConvertToProjection(
									new PointF((float) additionalWaterGauge.Longitude, (float) additionalWaterGauge.Latitude), additionalWaterGauge.CoordSystemCode),
								buffer, true)));
			}

			return waterGauges.ToArray();
		}

		#endregion

		public int ProjectionCoordSystem { get; set; }
	}
}
