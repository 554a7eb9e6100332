/*
 * Derives the axis directions of a Proj4Net projection, either by EPSG code or from a parsed
 * reference system. It uses the same rule as Proj4NetProjectedCoordinateSystem.
 */
using Proj4Net;
using System;

namespace Cylevo.InterMap
{
	class Proj4NetAxes
	{
		public static readonly Proj4NetAxes Instance = new Proj4NetAxes();

		/// <summary>
		/// Parses "EPSG:" plus the code through the shared factory, so an unknown code fails in
		/// Proj4Net before any axis is chosen.
		/// </summary>
		public Tuple<GeoAxis, GeoAxis> GetProjectionAxes(int epsg)
		{
			CoordinateReferenceSystemFactory factory = CoordinateSystem.CoordinateReferenceSystemFactory;
			string crsName = "EPSG:" + epsg;
			CoordinateReferenceSystem crs = factory.CreateFromName(crsName);

			return GetProjectionAxes(crs);
		}

		/// <summary>
		/// Transverse Mercator gives X pointing north, or south in the southern hemisphere, and Y
		/// pointing east. Every other projection gives X east and Y north.
		/// </summary>
		public Tuple<GeoAxis, GeoAxis> GetProjectionAxes(CoordinateReferenceSystem crs)
		{
			var projection = crs.Projection;
			if (projection is Proj4Net.Projection.TransverseMercatorProjection)
			{
				GeoAxis xAxis;
				if (projection.SouthernHemisphere)
				{
					xAxis = GeoAxis.South;
				}
				else
				{
					xAxis = GeoAxis.North;
				}
				GeoAxis yAxis = GeoAxis.East;
				return new Tuple<GeoAxis, GeoAxis>(xAxis, yAxis);
			}
			else
			{
				GeoAxis xAxis = GeoAxis.East;
				GeoAxis yAxis = GeoAxis.North;
				return new Tuple<GeoAxis, GeoAxis>(xAxis, yAxis);
			}
		}
	}
}
