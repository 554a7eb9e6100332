/*
 * Tracks the loaded area as one polygon in a fixed coordinate system, grown by rectangle unions,
 * so a cache can find which part of a view still needs data. SetLoadedGeometry adds a rectangle,
 * IsNeedToLoad tests containment, the two Get methods split a rectangle against the polygon, and
 * Reset empties it.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap
{
	[Serializable]
	public class GeometryMaskCacheInfo : ICacheInfo, ISerializable
	{
		const int MIN_POINTS_TO_MAKE_CONVEX_HULL = 20;

		private Primitive _LoadedGeometry;

		public SpatialObject CoordSystem { get; }

		#region Constructors

		public GeometryMaskCacheInfo(SpatialObject coordSystem)
		{
			if(coordSystem == null)
				throw new ArgumentNullException("coordSystem");
			_LoadedGeometry = new Primitive(GeometryType.Polygon);
			CoordSystem = coordSystem;
		}

		#endregion

		#region ICacheInfo members

		public bool IsNeedToLoad(double xmin, double ymin, double xmax, double ymax, SpatialObject coodrinateSystem)
		{
			if(coodrinateSystem == null)
				throw new ArgumentNullException("coodrinateSystem");
			// Corners are reordered so swapped bounds still work; the extent carries the caller's
			// coordinate system code.
			var ext = new ExtentD(Math.Min(xmin, xmax), Math.Min(ymin, ymax), Math.Max(xmin, xmax), Math.Max(ymin, ymax), coodrinateSystem.Code);
			return !_LoadedGeometry.Contains(ext);
		}

		#endregion

		public void Reset()
		{
			_LoadedGeometry = new Primitive(GeometryType.Polygon);
		}

		/// <summary>
		///		Возвращает невыгруженную геометрию заданной области.
		/// </summary>
		/// <param name="extent">Область, для которой определяется невыгруженная геометрия.</param>
		/// <returns>Невыгруженная геометрия.</returns>
		public Primitive GetNotLoadedGeometry(ExtentD extent)
		{
			// The cast to ExtentF narrows the bounds to single precision; the rectangle uses
			// CoordSystem's code.
			var geometry = PrimitiveFactory.Rectangle(CoordSystem.Code, (ExtentF)extent, GeometryType.Polygon);
			if(_LoadedGeometry.IsEmpty)
				return geometry;
			geometry = PrimitiveOp.Substruction(geometry, _LoadedGeometry);
			// At 20 or more points across all parts the difference is replaced by its convex hull,
			// which covers all of it and may include loaded area.
			if(geometry.Sum(part => part.Count) >= MIN_POINTS_TO_MAKE_CONVEX_HULL)
				geometry = PrimitiveOp.ConvexHull(geometry);
			return geometry;
		}

		/// <summary>
		///		Возвращает выгруженную геометрию заданной области.
		/// </summary>
		/// <param name="extent">Область, для которой определяется выгруженная геометрия.</param>
		/// <returns>Выгруженная геометрия.</returns>
		public Primitive GetLoadedGeometry(ExtentD extent)
		{
			var geometry = PrimitiveFactory.Rectangle(CoordSystem.Code, (ExtentF)extent, GeometryType.Polygon);
			if(_LoadedGeometry.IsEmpty)
				return PrimitiveFactory.EmptyPolygon(0);
			return PrimitiveOp.Intersection(geometry, _LoadedGeometry);
		}

		public void SetLoadedGeometry(ExtentD extent)
		{
			var geometry = PrimitiveFactory.Rectangle(CoordSystem.Code, (ExtentF)extent, GeometryType.Polygon);
			// While nothing is loaded the rectangle becomes the polygon directly, skipping a union
			// with an empty shape.
			if(_LoadedGeometry.IsEmpty)
				_LoadedGeometry = geometry;
			else
				_LoadedGeometry = PrimitiveOp.Union(_LoadedGeometry, geometry);
		}

		#region Serialization and Deserialization

		/// <summary>
		/// Restores the coordinate system from its stored integer code and the polygon, under the
		/// keys GetObjectData writes.
		/// </summary>
		protected GeometryMaskCacheInfo(SerializationInfo info, StreamingContext ctx)
		{
			CoordSystem = CoordinateSystem.FromCode((int)info.GetValue("CoordSystem", typeof(int)));
			_LoadedGeometry = (Primitive)info.GetValue("LoadedGeometry", typeof(Primitive));
		}

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("CoordSystem", CoordSystem.Code, typeof(int));
			info.AddValue("LoadedGeometry", _LoadedGeometry, typeof(Primitive));
		}

		#endregion
	}
}
