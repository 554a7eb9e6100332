/*
 * Adapts a Proj4Net coordinate transform to the GeoTransform contract used by the rest of the
 * library. Each Transform overload copies X and Y into pooled Coordinate objects, passes them to
 * the Proj4Net transform, and reads the result back into a new PointD. The coordinate systems are
 * only stored so that SourceCS and DestinationCS can report them, and the transform arrives ready
 * to use through the constructor. Every Init overload, IsInit and TransformChain throw
 * NotSupportedException, so callers cannot use the initialise-then-use sequence with this class.
 */
using System;
using System.Collections.Concurrent;

using GeoAPI.Geometries;
using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap
{
	class Proj4NetGeoTransform : GeoTransform
	{
		private Proj4Net.ICoordinateTransform _CoordinateTransform;

		private CoordinateSystem _SourceCS;
		private CoordinateSystem _DestinationCS;

		/// <summary>
		/// Static and thread-safe, so one pool serves every instance. Each call takes two
		/// coordinates and returns them when it finishes, and allocates new ones only when the bag
		/// is empty. If the Proj4Net call throws, the taken coordinates are not returned, and later
		/// calls allocate replacements.
		/// </summary>
		static ConcurrentBag<Coordinate> _CoordinatePool = new ConcurrentBag<Coordinate>();
		
		public Proj4NetGeoTransform(Proj4Net.ICoordinateTransform coordinateTransform, CoordinateSystem sourceCS, CoordinateSystem destinationCS)
		{
			_CoordinateTransform = coordinateTransform;

			_SourceCS = sourceCS;
			_DestinationCS = destinationCS;
		}

		public override Cylevo.InterMap.Geometry.PointD Transform(Cylevo.InterMap.Geometry.PointD pointFrom)
		{
			Coordinate sourceCoordinate = null, destinationCoordinate = null;
			if (!_CoordinatePool.TryTake(out sourceCoordinate))
				sourceCoordinate = new Coordinate();
			if (!_CoordinatePool.TryTake(out destinationCoordinate))
				destinationCoordinate = new Coordinate();

			sourceCoordinate.X = pointFrom.X;
			sourceCoordinate.Y = pointFrom.Y;

			_CoordinateTransform.Transform(sourceCoordinate, destinationCoordinate);
			// The result is copied into a new PointD before the coordinates go back to the pool,
			// because another caller may take and overwrite them right after they are added.
			var result = new PointD(destinationCoordinate.X, destinationCoordinate.Y);

			_CoordinatePool.Add(sourceCoordinate);
			_CoordinatePool.Add(destinationCoordinate);

			return result;
		}

		public override void Transform(Cylevo.InterMap.Geometry.PointD[] points, int start = 0, int size = -1)
		{
			Coordinate sourceCoordinate, destinationCoordinate;
			// One pair of coordinates is reused for the whole range, so a large array costs two
			// pool operations rather than two per point.
			if (!_CoordinatePool.TryTake(out sourceCoordinate))
				sourceCoordinate = new Coordinate();
			if (!_CoordinatePool.TryTake(out destinationCoordinate))
				destinationCoordinate = new Coordinate();

			if (size == -1)
				size = points.Length - start;

			// Processes points[start] through points[start + size - 1] in place; a size of -1
			// means every point from start to the end of the array.
			int max = start + size;
			for (int i = start; i < max; i++)
			{
				var p = points[i];
				sourceCoordinate.X = p.X;
				sourceCoordinate.Y = p.Y;

				_CoordinateTransform.Transform(sourceCoordinate, destinationCoordinate);

				// Results overwrite the input array slot by slot, and points outside the range are
				// left unchanged.
				points[i] = new PointD(destinationCoordinate.X, destinationCoordinate.Y);
			}

			_CoordinatePool.Add(sourceCoordinate);
			_CoordinatePool.Add(destinationCoordinate);
		}

		public override DatumTransformParameters[] TransformChain
		{
			get { throw new NotSupportedException(); }
		}

		public override CoordinateSystem SourceCS
		{
			get { return _SourceCS; }
		}

		public override CoordinateSystem DestinationCS
		{
			get { return _DestinationCS; }
		}

		public override void Init(int fromCode, int toCode, int transformCode1, int transformCode2)
		{ throw new NotSupportedException("Использован устаревший метод GeoTransform.Init()"); }
		
		public override void Init(int fromCode, int toCode, int transformCode)
		{ throw new NotSupportedException("Использован устаревший метод GeoTransform.Init()"); }
		
		public override void Init(int fromCode, int toCode)
		{ throw new NotSupportedException("Использован устаревший метод GeoTransform.Init()"); }
		
		public override void Init(SpatialObject from, SpatialObject to)
		{ throw new NotSupportedException("Использован устаревший метод GeoTransform.Init()"); }
		
		public override void Init(SpatialObject from, SpatialObject to, DatumTransformParameters[] chain)
		{
			throw new NotSupportedException("Использован устаревший метод GeoTransform.Init()");
		}

		public override void Transform(double inX, double inY, out double outX, out double outY)
		{
			// Delegates to the single-point overload, so it uses the same pooled coordinates.
			var pOut = Transform(new PointD(inX, inY));

			outX = pOut.X;
			outY = pOut.Y;
		}

		public override bool IsInit
		{
			get { throw new NotSupportedException("Использовано устаревшее свойство GeoTransform.IsInit"); }
		}
	}
}
