using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using Cylevo.InterMap.Geometry.Exceptions;

namespace Cylevo.InterMap.Geometry
{
	/// <summary>
	/// Static class with methods for constructing primitives of various forms.
	/// Contains methods for construction points, polylines, polygons, circles, rings, sectors
	/// and other primitives.
	/// </summary>
	public static class PrimitiveFactory
	{
		#region Fields
		/// <summary>
		/// √2 precomputed for _CalcCircleN, which turns an accuracy into an angular step.
		/// </summary>
		private static readonly double SQRT2 = Math.Sqrt(2);

		/// <summary>
		/// Upper bound in radians on the angular step used for ovals, and also the initial step of
		/// every quarter.
		/// </summary>
		private const float MAX_OVAL_ANGLE_STEP = 0.2f;

		/// <summary>
		/// Default accuracy of circle and oval geometry generation.
		/// </summary>
		public const float DefaultCircleAccuracy = 0.01f;

		/// <summary>
		/// Minimal allowed accuracy of circle and oval geometry generation.
		/// </summary>
		public const float MinCircleAccuracy = 0.0001f;

		/// <summary>
		/// Maximal allowed accuracy of circle and oval geometry generation.
		/// </summary>
		public const float MaxCircleAccuracy = 0.1f;
		#endregion Fields

		#region Properties
		/// <summary>
		/// Maximal line or polygon segment length.
		/// </summary>
		/// <remarks>
		/// This constant is used by sector construction method.
		/// It specifies maximal length of the segment in generated primitive.
		/// </remarks>
		public static double MaxSegmentLength
		{
			// This is a mutable static shared by all callers; changing it affects every later
			// sector built in the process. A value of 0 or below would make nR zero or negative in
			// Sector.
			get;
			set;
		} = 10000.0;

		#endregion Properties

		#region Methods
		/// <summary>
		/// Copy an array of integer coordinates to an array of real coordinates
		/// </summary>
		/// <param name="points">4-byte integer coordinates</param>
		/// <returns>Array of 4-byte real coordinates</returns>
		private static PointF[] _ToPointFArray(Point[] points)
		{
			// Each integer coordinate converts to float exactly for magnitudes up to 2^24.
			PointF[] dest = new PointF[points.Length];
			for (int i = 0; i < dest.Length; i++)
				dest[i] = points[i];

			return dest;
		}

		/// <summary>
		/// Copy an array of 8-byte real coordinates to an array of 4-byte real coordinates
		/// </summary>
		/// <param name="points">8-byte real coordinates</param>
		/// <returns>Array of 4-byte real coordinates</returns>
		private static PointF[] _ToPointFArray(PointD[] points)
		{
			// Narrowing from double to float loses precision beyond about 7 significant digits,
			// which can matter for large projected coordinates.
			PointF[] dest = new PointF[points.Length];
			for (int i = 0; i < dest.Length; i++)
				dest[i] = (PointF)points[i];

			return dest;
		}

		/// <summary>
		/// Copy coordinates from an enumerator to an array.
		/// </summary>
		/// <param name="points">8-byte real coordinates</param>
		/// <returns>Array of 4-byte real coordinates</returns>
		private static PointF[] _ToPointFArray(IEnumerable<PointD> points)
		{
			// Enumerates the source once; a lazy sequence is materialized here.
			return points.Select((PointD pointD) => pointD.ToPointF()).ToArray();
		}

		/// <summary>
		/// Creates a point primitive with no parts; 0 means no coordinate system is specified.
		/// </summary>
		public static Primitive EmptyPoint(int coordinateSystem = 0)
		{
			return new Primitive(GeometryType.Point, coordinateSystem);
		}

		public static Primitive EmptyPolyline(int coordinateSystem = 0)
		{
			return new Primitive(GeometryType.Polyline, coordinateSystem);
		}

		public static Primitive EmptyPolygon(int coordinateSystem = 0)
		{
			return new Primitive(GeometryType.Polygon, coordinateSystem);
		}

		/// <summary>
		/// Create the point primitive with single coordinate pair.
		/// </summary>
		/// <param name="point">Single point.</param>
		/// <returns>Primitive containing single point.</returns>
		public static Primitive Point(PointF point)
		{
			Primitive result = new Primitive(GeometryType.Point);
			result.AddPart(new Part(point));
			return result;
		}

		/// <summary>
		/// Create the point primitive with single coordinate pair.
		/// </summary>
		/// <param name="point">Single point.</param>
		/// <returns>Primitive containing single point.</returns>
		public static Primitive Point(Point point)
		{
			return Point((PointF)point);
		}

		/// <summary>
		/// Create the point primitive with single coordinate pair.
		/// </summary>
		/// <param name="point">Single point.</param>
		/// <returns>Primitive containing single point.</returns>
		public static Primitive Point(PointD point)
		{
			Primitive result = new Primitive(GeometryType.Point);
			result.AddPart(new Part((PointF)point));
			return result;
		}

		/// <summary>
		/// Create the point primitive with single coordinate pair.
		/// </summary>
		/// <param name="x">X-ordinate of the point.</param>
		/// <param name="y">Y-ordinate of the point.</param>
		/// <returns>Primitive containing single point.</returns>
		public static Primitive Point(float x, float y)
		{
			return Point(new PointF(x, y));
		}

		/// <summary>
		/// Create the point primitive with multiple coordinate pairs.
		/// </summary>
		/// <param name="points">Points.</param>
		/// <returns>Primitive containing multiple points.</returns>
		public static Primitive Points(params PointF[] points)
		{
			Primitive result = new Primitive(GeometryType.Point);
			for (int i = 0; i < points.Length; i++)
				result.AddPart(new Part(points[i]));
			return result;
		}

		/// <summary>
		/// Create the point primitive with multiple coordinate pairs.
		/// </summary>
		/// <param name="points">Points.</param>
		/// <returns>Primitive containing multiple points.</returns>
		public static Primitive Points(params Point[] points)
		{
			Primitive result = new Primitive(GeometryType.Point);
			for (int i = 0; i < points.Length; i++)
				result.AddPart(new Part(points[i].X, points[i].Y));
			return result;
		}

		/// <summary>
		/// Create the point primitive with multiple coordinate pairs.
		/// </summary>
		/// <param name="points">Points.</param>
		/// <returns>Primitive containing multiple points.</returns>
		public static Primitive Points(params PointD[] points)
		{
			Primitive result = new Primitive(GeometryType.Point);
			for (int i = 0; i < points.Length; i++)
				result.AddPart(new Part((PointF)points[i]));
			return result;
		}

		/// <summary>
		/// Create the point primitive with multiple coordinate pairs.
		/// </summary>
		/// <param name="points">Points.</param>
		/// <returns>Primitive containing multiple points.</returns>
		public static Primitive Points(IEnumerable<PointD> points)
		{
			Primitive result = new Primitive(GeometryType.Point);
			foreach (PointD point in points)
				result.AddPart(new Part((PointF)point));
			return result;
		}

		/// <summary>
		/// Create the polyline primitive.
		/// </summary>
		/// <param name="points">Points of the polyline.</param>
		/// <returns>Polyline primitive composed of the specified points.</returns>
		public static Primitive Polyline(params PointF[] points)
		{
			// The caller's array is cloned so that later edits to it cannot change the primitive;
			// a params array may be the caller's own variable.
			PointF[] tempPoints = (PointF[])points.Clone();
			Primitive result = new Primitive(GeometryType.Polyline);
			result.AddPart(tempPoints);
			return result;
		}

		/// <summary>
		/// Create the polyline primitive.
		/// </summary>
		/// <param name="points">Points of the polyline.</param>
		/// <returns>Polyline primitive composed of the specified points.</returns>
		public static Primitive Polyline(params Point[] points)
		{
			PointF[] pointsF = _ToPointFArray(points);

			Primitive result = new Primitive(GeometryType.Polyline);
			result.AddPart(pointsF);

			return result;
		}

		/// <summary>
		/// Create the polyline primitive.
		/// </summary>
		/// <param name="points">Points of the polyline.</param>
		/// <returns>Polyline primitive composed of the specified points.</returns>
		public static Primitive Polyline(params PointD[] points)
		{
			PointF[] pointsF = _ToPointFArray(points);

			Primitive result = new Primitive(GeometryType.Polyline);
			result.AddPart(pointsF);
			return result;
		}

		/// <summary>
		/// Create the polyline primitive.
		/// </summary>
		/// <param name="points">Points of the polyline.</param>
		/// <returns>Polyline primitive composed of the specified points.</returns>
		public static Primitive Polyline(IEnumerable<PointD> points)
		{
			#pragma warning disable 0168
			// This conversion's result is never read; the original sequence is passed to AddPart
			// below, so the enumerable is enumerated twice.
			PointF[] pointsF = _ToPointFArray(points);
			#pragma warning restore 0168

			Primitive result = new Primitive(GeometryType.Polyline);
			result.AddPart(points);
			return result;
		}

		/// <summary>
		/// Create the polygon primitive.
		/// </summary>
		/// <param name="points">Points of the polygon.</param>
		/// <returns>Polygon primitive composed of the specified points.</returns>
		public static Primitive Polygon(params PointF[] points)
		{
			PointF[] tempPoints = (PointF[])points.Clone();

			Primitive result = new Primitive(GeometryType.Polygon);
			result.AddPart(new Part(tempPoints));
			return result;
		}

		/// <summary>
		/// Create the polygon primitive.
		/// </summary>
		/// <param name="points">Points of the polygon.</param>
		/// <returns>Polygon primitive composed of the specified points.</returns>
		public static Primitive Polygon(params Point[] points)
		{
			PointF[] pointsF = _ToPointFArray(points);

			Primitive result = new Primitive(GeometryType.Polygon);
			result.AddPart(new Part(pointsF));

			return result;
		}

		/// <summary>
		/// Create the polygon primitive.
		/// </summary>
		/// <param name="points">Points of the polygon.</param>
		/// <returns>Polygon primitive composed of the specified points.</returns>
		public static Primitive Polygon(params PointD[] points)
		{
			PointF[] pointsF = _ToPointFArray(points);

			Primitive result = new Primitive(GeometryType.Polygon);
			result.AddPart(new Part(pointsF));

			return result;
		}

		/// <summary>
		/// Create the polygon primitive.
		/// </summary>
		/// <param name="points">Points of the polygon.</param>
		/// <returns>Polygon primitive composed of the specified points.</returns>
		public static Primitive Polygon(IEnumerable<PointD> points)
		{
			PointF[] pointsF = _ToPointFArray(points);

			Primitive result = new Primitive(GeometryType.Polygon);
			result.AddPart(new Part(pointsF));
			return result;
		}

		/// <summary>
		/// Create the polygon primitive.
		/// </summary>
		/// <param name="rings">Rings of the polygon, all rings except the first one are holes.</param>
		/// <returns>Polygon primitive composed of the specified rings.</returns>
		public static Primitive Polygon(params PointF[][] rings)
		{
			return Polygon((IEnumerable<PointF[]>)rings);
		}

		/// <summary>
		/// Create the polygon primitive.
		/// </summary>
		/// <param name="rings">Rings of the polygon, all rings except the first one are holes.</param>
		/// <returns>Polygon primitive composed of the specified rings.</returns>
		public static Primitive Polygon(IEnumerable<PointF[]> rings)
		{
			// The first ring is the outline and any further rings are holes; each array is added
			// as its own part in the given order.
			Primitive result = new Primitive(GeometryType.Polygon);
			foreach (PointF[] ring in rings)
				result.AddPart(ring);
			return result;
		}

		/// <summary>
		/// Create the circle primitive.
		/// </summary>
		/// <param name="center">Circle center.</param>
		/// <param name="radius">Circle radius.</param>
		/// <param name="accuracy">Accuracy of the circle geometry generation.</param>
		/// <param name="geometryType">Geometry type of the primitive to be created.
		/// Must be either GeometryType.Polygon or GeometryType.Polyline. Other values
		/// generate ArgumentException.
		/// </param>
		/// <returns>Circle primitive with given center, radius, and accuracy.</returns>
		public static Primitive Circle(PointF center, float radius, float accuracy,
			GeometryType geometryType = GeometryType.Polygon)
		{
			// Accuracy is bounded to [0.0001, 0.1], which caps the vertex count: at 0.0001 a full
			// circle gets ceil(6.2832 / 0.01414) = 445 vertices, and at 0.1 it gets ceil(6.2832 /
			// 0.4472) = 15.
			if (accuracy < MinCircleAccuracy || accuracy > MaxCircleAccuracy)
				throw new ArgumentOutOfRangeException("accuracy");
			if (radius <= 0.0)
				throw new ArgumentOutOfRangeException("radius");

			int n = _CalcCircleN(accuracy);
			// Angular step between consecutive vertices, 2π/n, so the n vertices are spaced evenly
			// and the last one stops one step short of the start.
			double sweepAngle = 2 * Math.PI / n;
			PointF[] points = null;
			if (geometryType == GeometryType.Polygon)
			{
				points = new PointF[n];
				for (int i = 0; i < n; i++)
				{
					double angle = i * sweepAngle;
					points[i] = new PointF(
						(float)(center.X + Math.Cos(angle) * radius),
						(float)(center.Y + Math.Sin(angle) * radius)
					);
				}
			}
			else if (geometryType == GeometryType.Polyline)
			{
				// The polyline form needs one extra slot so that it can repeat the first vertex
				// and close the outline; the polygon form stores only the n distinct vertices.
				points = new PointF[n + 1];
				for (int i = 0; i < n; i++)
				{
					double angle = i * sweepAngle;
					points[i] = new PointF(
						(float)(center.X + Math.Cos(angle) * radius),
						(float)(center.Y + Math.Sin(angle) * radius)
					);
				}
				// Closing vertex. It is copied from the first point rather than computed at angle
				// 2π, so that float rounding of cos and sin cannot leave a small gap at the seam.
				points[n] = points[0];
			}
			else
				throw new ArgumentException(
					"Тип геометрии примитива должен быть GeometryType.Polygon или GeometryType.Polyline.",
					"geometryType");

			Primitive result = new Primitive(geometryType);
			result.AddPart(new Part(points));
			return result;
		}

		/// <summary>
		/// Create the circle primitive. Circle approximation is generated
		/// with the default accuracy.
		/// </summary>
		/// <param name="center">Circle center.</param>
		/// <param name="radius">Circle radius.</param>
		/// <param name="geometryType">Geometry type of the primitive to be created.
		/// Must be either GeometryType.Polygon or GeometryType.Polyline. Other values
		/// generate ArgumentException.
		/// </param>
		/// <returns>Circle primitive with given center, radius, and accuracy.</returns>
		public static Primitive Circle(PointF center, float radius,
			GeometryType geometryType = GeometryType.Polygon)
		{
			return Circle(center, radius, DefaultCircleAccuracy, geometryType);
		}

		/// <summary>
		/// Create the circle primitive.
		/// </summary>
		/// <param name="centerX">Circle center X-ordinate.</param>
		/// <param name="centerY">Circle center Y-ordinate.</param>
		/// <param name="radius">Circle radius.</param>
		/// <param name="accuracy">Accuracy of the circle geometry generation.</param>
		/// <param name="geometryType">Geometry type of the primitive to be created.
		/// Must be either GeometryType.Polygon or GeometryType.Polyline. Other values
		/// generate ArgumentException.
		/// </param>
		/// <returns>Circle primitive with given center, radius, and accuracy.</returns>
		public static Primitive Circle(float centerX, float centerY, float radius, float accuracy,
			GeometryType geometryType = GeometryType.Polygon)
		{
			return Circle(new PointF(centerX, centerY), radius, accuracy, geometryType);
		}

		/// <summary>
		/// Create the circle primitive. Circle approximation is generated
		/// with the default accuracy.
		/// </summary>
		/// <param name="centerX">Circle center X-ordinate.</param>
		/// <param name="centerY">Circle center Y-ordinate.</param>
		/// <param name="radius">Circle radius.</param>
		/// <param name="geometryType">Geometry type of the primitive to be created.
		/// Must be either GeometryType.Polygon or GeometryType.Polyline. Other values
		/// generate ArgumentException.
		/// </param>
		/// <returns>Circle primitive with given center, radius, and accuracy.</returns>
		public static Primitive Circle(float centerX, float centerY, float radius,
			GeometryType geometryType = GeometryType.Polygon)
		{
			return Circle(new PointF(centerX, centerY), radius, geometryType);
		}

		/// <summary>
		/// Create the rectangle primitive.
		/// </summary>
		/// <param name="extent">Boundary extent of the rectangle primitive.</param>
		/// <param name="geometryType">Geometry type of the primitive to be created.
		/// Must be either GeometryType.Polygon or GeometryType.Polyline. Other values
		/// generate ArgumentException.
		/// </param>
		/// <returns>Rectangle primitive.</returns>
		public static Primitive Rectangle(ExtentF extent,
			GeometryType geometryType = GeometryType.Polygon)
		{
			return Rectangle((ExtentD)extent, geometryType);
		}

		/// <summary>
		/// Create the rectangle primitive.
		/// </summary>
		/// <param name="extent">Boundary extent of the rectangle primitive.</param>
		/// <param name="geometryType">Geometry type of the primitive to be created.
		/// Must be either GeometryType.Polygon or GeometryType.Polyline. Other values
		/// generate ArgumentException.
		/// </param>
		/// <returns>Rectangle primitive.</returns>
		public static Primitive Rectangle(ExtentD extent, GeometryType geometryType = GeometryType.Polygon)
		{
			PointF[] points = null;
			if (geometryType == GeometryType.Polygon)
			{
				// An empty extent yields an empty primitive with no part. It carries coordinate
				// system 0, not the extent's code.
				if (extent.IsEmpty)
					return PrimitiveFactory.EmptyPolygon();

				// Corners run min-min, max-min, max-max, min-max, which is counterclockwise when Y
				// grows upward.
				points = new PointF[4];
				points[0] = new PointF((float)extent.XMin, (float)extent.YMin);
				points[1] = new PointF((float)extent.XMax, (float)extent.YMin);
				points[2] = new PointF((float)extent.XMax, (float)extent.YMax);
				points[3] = new PointF((float)extent.XMin, (float)extent.YMax);
			}
			else if (geometryType == GeometryType.Polyline)
			{
				if (extent.IsEmpty)
					return PrimitiveFactory.EmptyPolyline();

				points = new PointF[5];
				points[0] = new PointF((float)extent.XMin, (float)extent.YMin);
				points[1] = new PointF((float)extent.XMax, (float)extent.YMin);
				points[2] = new PointF((float)extent.XMax, (float)extent.YMax);
				points[3] = new PointF((float)extent.XMin, (float)extent.YMax);
				points[4] = points[0];
			}
			else
				throw new ArgumentException(
					"Тип геометрии примитива должен быть GeometryType.Polygon или GeometryType.Polyline.",
					"geometryType");

			// The extent's coordinate system tags the result, so converting a rectangle through
			// ExtentF and then ExtentD keeps its code.
			Primitive result = new Primitive(geometryType, extent.CoordinateSystemCode);
			result.AddPart(new Part(points));
			return result;
		}

		/// <summary>
		/// Create the rectangle primitive.
		/// </summary>
		/// <param name="rectangle">Boundary rectangle of the rectangle primitive.</param>
		/// <param name="geometryType">Geometry type of the primitive to be created.
		/// Must be either GeometryType.Polygon or GeometryType.Polyline. Other values
		/// generate ArgumentException.
		/// </param>
		/// <returns>Rectangle primitive.</returns>
		public static Primitive Rectangle(RectangleF rectangle,
			GeometryType geometryType = GeometryType.Polygon)
		{
			return Rectangle((ExtentF)rectangle, geometryType);
		}

		/// <summary>
		/// Create the rectangle primitive.
		/// </summary>
		/// <param name="rectangle">Boundary rectangle of the rectangle primitive.</param>
		/// <param name="geometryType">Geometry type of the primitive to be created.
		/// Must be either GeometryType.Polygon or GeometryType.Polyline. Other values
		/// generate ArgumentException.
		/// </param>
		/// <returns>Rectangle primitive.</returns>
		public static Primitive Rectangle(Rectangle rectangle,
			GeometryType geometryType = GeometryType.Polygon)
		{
			return Rectangle((RectangleF)rectangle, geometryType);
		}

		/// <summary>
		/// Create the rectangle primitive.
		/// </summary>
		/// <param name="x">X-ordinate of top left corner of the rectangle.</param>
		/// <param name="y">Y-ordinate of top left corner of the rectangle.</param>
		/// <param name="width">Rectangle width.</param>
		/// <param name="height">Rectangle height.</param>
		/// <param name="geometryType">Geometry type of the primitive to be created.
		/// Must be either GeometryType.Polygon or GeometryType.Polyline. Other values
		/// generate ArgumentException.
		/// </param>
		/// <returns>Rectangle primitive.</returns>
		public static Primitive Rectangle(float x, float y, float width, float height,
			GeometryType geometryType = GeometryType.Polygon)
		{
			return Rectangle(new RectangleF(x, y, width, height), geometryType);
		}

		/// <summary>
		/// Create the oval (ellipse) primitive. Normal to its major axis is not necessarily,
		/// passes through geometric center of the oval.
		/// </summary>
		/// <param name="center">Geometric center of the oval.</param>
		/// <param name="angle">Angle between X-axis of the coordinates and direction to the front of the ellipse,
		/// measured in radians. Absolute direction (forward value means geographical north and
		/// right value means geographical east) corresponds to the zero value of the angle.
		/// </param>
		/// <param name="radFwd">The size of the oval in front direction.</param>
		/// <param name="radBwd">The size of the oval in back direction.</param>
		/// <param name="radLeft">The size of the oval in left direction.</param>
		/// <param name="radRight">The size of the oval in right direction.</param>
		/// <param name="accuracy">Accuracy of the oval geometry generation.</param>
		/// <param name="geometryType">Geometry type of the primitive to be created.
		/// Must be either GeometryType.Polygon or GeometryType.Polyline. Other values
		/// generate ArgumentException.
		/// </param>
		/// <returns>Oval primitive with given center, angle, sizes and accuracy.</returns>
		public static Primitive Oval(PointF center, float angle, float radFwd, float radBwd,
			float radLeft, float radRight, float accuracy,
			GeometryType geometryType = GeometryType.Polyline)
		{
			if (accuracy < MinCircleAccuracy || accuracy > MaxCircleAccuracy)
				throw new ArgumentOutOfRangeException("accuracy");
			if (radFwd <= 0)
				throw new ArgumentOutOfRangeException("radFwd", "Параметр radFwd должен быть положительным");
			if (radBwd <= 0)
				throw new ArgumentOutOfRangeException("radBwd", "Параметр radBwd должен быть положительным");
			if (radLeft <= 0)
				throw new ArgumentOutOfRangeException("radLeft", "Параметр radLeft должен быть положительным");
			if (radRight <= 0)
				throw new ArgumentOutOfRangeException("radRight", "Параметр radRight должен быть положительным");

			List<PointF> points = new List<PointF>();

			float cosAngle = (float)Math.Cos(angle);
			float sinAngle = (float)Math.Sin(angle);

			// Step is adjusted by formula sqrt(accuracy/E), where E is approximation error,
			// which must be less or equal to accuracy. MAX_OVAL_ANGLE_STEP
			// is the step, which guarantee error less or equal to accuracy in
			// the oval with boundary parameters equal to 1.
			float ovalAccuracy = accuracy * 0.5f * Math.Min(radFwd + radBwd, radLeft + radRight);

			// first quarter
			_GenerateOval(points, center.X, center.Y,
				cosAngle, sinAngle, -sinAngle, cosAngle,
				0, (float)Math.PI / 2,
				radFwd, radRight, ovalAccuracy);

			// second quarter
			_GenerateOval(points, center.X, center.Y,
				cosAngle, sinAngle, -sinAngle, cosAngle,
				(float)Math.PI / 2, (float)Math.PI,
				radBwd, radRight, ovalAccuracy);

			// third quarter
			_GenerateOval(points, center.X, center.Y,
				cosAngle, sinAngle, -sinAngle, cosAngle,
				(float)Math.PI, (float)Math.PI + (float)Math.PI / 2,
				radBwd, radLeft, ovalAccuracy);

			// fourth quarter
			_GenerateOval(points, center.X, center.Y,
				cosAngle, sinAngle, -sinAngle, cosAngle,
				(float)Math.PI + (float)Math.PI / 2, 2 * (float)Math.PI,
				radFwd, radLeft, ovalAccuracy);

			// A polyline is closed by repeating the first point; a polygon keeps the points open.
			// Any other type is rejected only after all four quarters have been generated.
			if (geometryType == GeometryType.Polyline)
				points.Add(points[0]);
			else if (geometryType != GeometryType.Polygon)
				throw new ArgumentException("Задан недопустимый тип геометрии примитива", "geometryType");

			Primitive result = new Primitive(geometryType);
			result.AddPart(new Part(points.ToArray()));
			return result;
		}

		/// <summary>
		/// Appends one quarter arc in the range [startAngle, endAngle] with an adaptive step. Its
		/// first point is the start point, and the last point it adds lies just short of endAngle,
		/// at the midpoint of the final gap. The next quarter then adds its own start point, so the
		/// seams between quarters are not duplicated.
		/// </summary>
		private static void _GenerateOval(List<PointF> points, float centerX,
			float centerY, float fwdX, float fwdY, float rightX, float rightY,
			float startAngle, float endAngle, float radX,
			float radY, float accuracy)
		{
			float t = startAngle;
			float d = MAX_OVAL_ANGLE_STEP;
			PointF p1 = _CalcOvalPoint(startAngle, radX, radY);
			points.Add(new PointF(
				centerX + p1.X * fwdX + p1.Y * rightX,
				centerY + p1.X * fwdY + p1.Y * rightY));

			while (true)
			{
				PointF p0 = p1;
				// The midpoint sample B is used only to measure how far the arc bulges from the
				// chord AC; it is never added to the output.
				PointF p05 = _CalcOvalPoint(t + d * 0.5f, radX, radY);
				PointF p2 = _CalcOvalPoint(t + d, radX, radY);

				// use formula E = S/|AC| for calculating geometry approximation error
				// where S - doubled triangle area with vertexes A = p0, B = p05, C = p2
				// and |AC| - length of the [AC] vector
				double S = Math.Abs((p2.X - p05.X) * (p05.Y - p0.Y) -
					(p2.Y - p05.Y) * (p05.X - p0.X));
				double a = Math.Sqrt((p2.X - p0.X) * (p2.X - p0.X) +
					(p2.Y - p0.Y) * (p2.Y - p0.Y));
				// Chord deviation E is the triangle height, 2·area / |AC|. If the three samples
				// are collinear, S is 0 and E is 0, so the ratio below becomes infinite and the
				// step doubles.
				double E = S / a;

				// step is adjusted by formula sqrt(accuracy/E)
				float m = (float)Math.Sqrt(accuracy / E);
				// A factor outside [0.5, 2] only rescales the step and retries from the same t
				// without emitting a point, so every emitted step has an error within a factor of
				// about 4 of the target.
				if (m > 2.0f)
					d *= 2.0f;
				else if (m < 0.5f)
					d *= 0.5f;
				else
				{
					d *= m;
					// The cap keeps the step no larger than MAX_OVAL_ANGLE_STEP (0.2 rad) even on
					// very flat stretches, so each quarter still gets about π/2 / 0.2 ≈ 8 or more
					// points.
					if (d > MAX_OVAL_ANGLE_STEP)
						d = MAX_OVAL_ANGLE_STEP;
					// Rather than leave a sliver step shorter than half a step before endAngle,
					// this ends the quarter by placing a final point midway between t and
					// endAngle.
					if (t + 1.5f * d > endAngle)
					{
						t = (t + endAngle) / 2;
						p1 = _CalcOvalPoint(t, radX, radY);
						points.Add(new PointF(
							centerX + p1.X * fwdX + p1.Y * rightX,
							centerY + p1.X * fwdY + p1.Y * rightY));
						return;
					}
					t += d;
					p1 = _CalcOvalPoint(t, radX, radY);
					points.Add(new PointF(
						centerX + p1.X * fwdX + p1.Y * rightX,
						centerY + p1.X * fwdY + p1.Y * rightY));
				}
			}
		}

		/// <summary>
		/// The accuracy is relative to a unit radius, since the radius never enters the count; a
		/// circle of any size with the same accuracy gets the same number of vertices.
		/// </summary>
		private static int _CalcCircleN(double accuracy, double sweepAngle = 2 * Math.PI)
		{
			// Vertex count for a chord approximation: a chord spanning angle θ on a unit circle
			// deviates from the arc by about θ²/8, so keeping that below the accuracy gives θ ≤
			// sqrt(8·accuracy) = 2·√2·√accuracy; this uses the tighter step √2·√accuracy. Example:
			// the default accuracy 0.01 gives a step of about 0.1414 rad, so a full circle gets
			// ceil(6.2832 / 0.1414) = 45 vertices.
			return (int)Math.Ceiling(sweepAngle / (SQRT2 * Math.Sqrt(accuracy)));
		}

		private static PointF _CalcOvalPoint(float t, float radX, float radY)
		{
			return new PointF((float)Math.Cos(t) * radX, (float)Math.Sin(t) * radY);
		}

		/// <summary>
		/// Create the oval (ellipse) primitive. Normal to its major axis is not necessarily,
		/// passes through geometric center of the oval.
		/// </summary>
		/// <param name="center">Geometric center of the oval.</param>
		/// <param name="angle">Angle between X-axis of the coordinates and direction to the front of the ellipse,
		/// measured in radians. Absolute direction (forward value means geographical north and
		/// right value means geographical east) corresponds to the zero value of the angle.
		/// </param>
		/// <param name="radFwd">The size of the oval in front direction.</param>
		/// <param name="radBwd">The size of the oval in back direction.</param>
		/// <param name="radLeft">The size of the oval in left direction.</param>
		/// <param name="radRight">The size of the oval in right direction.</param>
		/// <param name="geometryType">Geometry type of the primitive to be created.
		/// Must be either GeometryType.Polygon or GeometryType.Polyline. Other values
		/// generate ArgumentException.
		/// </param>
		/// <returns>Oval primitive with given center angle and sizes.</returns>
		public static Primitive Oval(PointF center, float angle,
			float radFwd, float radBwd, float radLeft, float radRight,
			GeometryType geometryType = GeometryType.Polyline)
		{
			return Oval(center, angle, radFwd, radBwd, radLeft, radRight, DefaultCircleAccuracy, geometryType);
		}

		/// <summary>
		/// Create the multipolygon primitive.
		/// </summary>
		/// <param name="rings">Enumerator for individual polygons of the multipolygon primitive.
		/// Each polygon is represented as array of its outline and hole points.</param>
		/// <returns>Multipolygon primitive composed of given polygons.</returns>
		public static Primitive MultiPolygon(IEnumerable<PointF[]> rings)
		{
			// The same construction as Polygon from rings: every array becomes a separate part of
			// a single polygon primitive.
			Primitive result = new Primitive(GeometryType.Polygon);
			foreach (PointF[] ring in rings)
				result.AddPart(ring);
			return result;
		}

		/// <summary>
		/// Create the multipolygon primitive.
		/// </summary>
		/// <param name="rings">Polygons of the multipolygon.</param>
		/// <returns>Multipolygon primitive composed of given polygons.</returns>
		public static Primitive MultiPolygon(params PointF[][] rings)
		{
			return MultiPolygon((IEnumerable<PointF[]>)rings);
		}

		/// <summary>
		/// Create the multipolygon primitive.
		/// </summary>
		/// <param name="rings">Enumerator for individual polygons of the multipolygon primitive.
		/// Each polygon is represented as array of its outline and hole points.</param>
		/// <returns>Multipolygon primitive composed of given polygons.</returns>
		public static Primitive MultiPolygon(IEnumerable<PointD[]> rings)
		{
			Primitive result = new Primitive(GeometryType.Polygon);
			foreach (PointD[] ring in rings)
				result.AddPart(ring);
			return result;
		}

		/// <summary>
		/// Create the multipolygon primitive.
		/// </summary>
		/// <param name="rings">Polygons of the multipolygon.</param>
		/// <returns>Multipolygon primitive composed of given polygons.</returns>
		public static Primitive MultiPolygon(params PointD[][] rings)
		{
			return MultiPolygon((IEnumerable<PointD[]>)rings);
		}

		/// <summary>
		/// Create the multipolyline primitive.
		/// </summary>
		/// <param name="lineStrings">Enumerator for individual polylines of the multiline primitive.
		/// Each polyline is represented as array of its points.</param>
		/// <returns>Multipolyline primitive composed of given polylines.</returns>
		public static Primitive MultiLineString(IEnumerable<PointD[]> lineStrings)
		{
			Primitive result = new Primitive(GeometryType.Polyline);
			foreach (PointD[] lineString in lineStrings)
				result.AddPart(lineString);
			return result;
		}

		/// <summary>
		/// Create the multipolyline primitive.
		/// </summary>
		/// <param name="lineStrings">Polylines of the multipolyline.</param>
		/// <returns>Multipolyline primitive composed of given polylines.</returns>
		public static Primitive MultiLineString(params PointD[][] lineStrings)
		{
			return MultiLineString((IEnumerable<PointD[]>)lineStrings);
		}

		/// <summary>
		/// Create the multipolyline primitive.
		/// </summary>
		/// <param name="lineStrings">Enumerator for individual polylines of the multiline primitive.
		/// Each polyline is represented as array of its points.</param>
		/// <returns>Multipolyline primitive composed of given polylines.</returns>
		public static Primitive MultiLineString(IEnumerable<PointF[]> lineStrings)
		{
			Primitive result = new Primitive(GeometryType.Polyline);
			foreach (PointF[] lineString in lineStrings)
				result.AddPart(lineString);
			return result;
		}

		/// <summary>
		/// Create the multipolyline primitive.
		/// </summary>
		/// <param name="lineStrings">Polylines of the multipolyline.</param>
		/// <returns>Multipolyline primitive composed of given polylines.</returns>
		public static Primitive MultiLineString(params PointF[][] lineStrings)
		{
			return MultiLineString((IEnumerable<PointF[]>)lineStrings);
		}

		/// <summary>
		/// Converts azimuth values to Cartesian coordinates system angle in radians.
		/// </summary>
		/// <param name="azimuth">Azimuth in degrees.</param>
		/// <returns>Angle in radians.</returns>
		private static double _AzimuthToAngle(double azimuth)
		{
			// Azimuth is measured clockwise from north (the +Y axis), while the math angle is
			// measured counterclockwise from +X, so θ = 90° − azimuth. Example: azimuth 0 gives
			// π/2 (north), and azimuth 90 gives 0 (east).
			return (90.0 - azimuth) * Math.PI / 180.0;
		}

		/// <summary>
		/// Create the ring primitive.
		/// </summary>
		/// <param name="center">Ring center.</param>
		/// <param name="bigRadius">Ring external radius (radius of the bigger circle).</param>
		/// <param name="smallRadius">Ring internal radius (radius of the smaller circle).</param>
		/// <param name="accuracy">Accuracy of the geometry generation.</param>
		/// <returns>Ring primitive with specified center, external and internal radii
		/// and accuracy.</returns>
		public static Primitive Ring(PointF center,
			float bigRadius, float smallRadius, float accuracy = DefaultCircleAccuracy)
		{
			return Ring(0, center, bigRadius, smallRadius, accuracy);
		}

		/// <summary>
		/// Create the sector primitive.
		/// </summary>
		/// <param name="center">Sector center.</param>
		/// <param name="radius">Sector radius.</param>
		/// <param name="azimuth">Azimuth of the sector.</param>
		/// <param name="sweepAngle">Angle of view of the sector.</param>
		/// <param name="accuracy">Geometry generation accuracy.</param>
		/// <returns>Sector primitive with given center, radius, azimuth, angle of view and
		/// accuracy.</returns>
		public static Primitive Sector(PointF center, float radius,
			float azimuth, float sweepAngle, float accuracy = DefaultCircleAccuracy)
		{
			return Sector(0, center, radius, azimuth, sweepAngle, accuracy);
		}

		/// <summary>
		/// Create the point primitive with single coordinate pair.
		/// </summary>
		/// <param name="point">Single point.</param>
		/// <returns>Primitive containing single point.</returns>
		public static Primitive Point(int coordinateSystemCode, PointF point)
		{
			Primitive result = new Primitive(GeometryType.Point, coordinateSystemCode);
			result.AddPart(new Part(point));
			return result;
		}

		/// <summary>
		/// Create the point primitive with single coordinate pair.
		/// </summary>
		/// <param name="point">Single point.</param>
		/// <returns>Primitive containing single point.</returns>
		public static Primitive Point(int coordinateSystemCode, Point point)
		{
			return Point(coordinateSystemCode, (PointF)point);
		}

		/// <summary>
		/// Create the point primitive with single coordinate pair.
		/// </summary>
		/// <param name="x">X-ordinate of the point.</param>
		/// <param name="y">Y-ordinate of the point.</param>
		/// <returns>Primitive containing single point.</returns>
		public static Primitive Point(int coordinateSystemCode, float x, float y)
		{
			return Point(coordinateSystemCode, new PointF(x, y));
		}

		/// <summary>
		/// Create the point primitive with multiple coordinate pairs.
		/// </summary>
		/// <param name="points">Points.</param>
		/// <returns>Primitive containing multiple points.</returns>
		public static Primitive Points(int coordinateSystemCode, params PointF[] points)
		{
			Primitive result = new Primitive(GeometryType.Point, coordinateSystemCode);
			for (int i = 0; i < points.Length; i++)
				result.AddPart(new Part(points[i]));
			return result;
		}

		/// <summary>
		/// Create the point primitive with multiple coordinate pairs.
		/// </summary>
		/// <param name="points">Points.</param>
		/// <returns>Primitive containing multiple points.</returns>
		public static Primitive Points(int coordinateSystemCode, params Point[] points)
		{
			Primitive result = new Primitive(GeometryType.Point, coordinateSystemCode);
			for (int i = 0; i < points.Length; i++)
				result.AddPart(new Part(points[i].X, points[i].Y));
			return result;
		}

		/// <summary>
		/// Create the point primitive with multiple coordinate pairs.
		/// </summary>
		/// <param name="points">Points.</param>
		/// <returns>Primitive containing multiple points.</returns>
		public static Primitive Points(int coordinateSystemCode, params PointD[] points)
		{
			Primitive result = new Primitive(GeometryType.Point, coordinateSystemCode);
			for (int i = 0; i < points.Length; i++)
				result.AddPart(new Part((PointF)points[i]));
			return result;
		}

		/// <summary>
		/// Create the point primitive with multiple coordinate pairs.
		/// </summary>
		/// <param name="points">Points.</param>
		/// <returns>Primitive containing multiple points.</returns>
		public static Primitive Points(int coordinateSystemCode, IEnumerable<PointD> points)
		{
			Primitive result = new Primitive(GeometryType.Point, coordinateSystemCode);
			foreach (PointD point in points)
				result.AddPart(new Part((PointF)point));
			return result;
		}

		/// <summary>
		/// Create the polyline primitive.
		/// </summary>
		/// <param name="points">Points of the polyline.</param>
		/// <returns>Polyline primitive composed of the specified points.</returns>
		public static Primitive Polyline(int coordinateSystemCode,
			params PointF[] points)
		{
			PointF[] tempPoints = (PointF[])points.Clone();
			Primitive result = new Primitive(GeometryType.Polyline, coordinateSystemCode);
			result.AddPart(new Part(tempPoints));
			return result;
		}

		/// <summary>
		/// Create the polyline primitive.
		/// </summary>
		/// <param name="points">Points of the polyline.</param>
		/// <returns>Polyline primitive composed of the specified points.</returns>
		public static Primitive Polyline(int coordinateSystemCode,
			params Point[] points)
		{
			PointF[] pointsF = _ToPointFArray(points);

			Primitive result = new Primitive(GeometryType.Polyline, coordinateSystemCode);
			result.AddPart(new Part(pointsF));

			return result;
		}

		/// <summary>
		/// Create the polyline primitive.
		/// </summary>
		/// <param name="points">Points of the polyline.</param>
		/// <returns>Polyline primitive composed of the specified points.</returns>
		public static Primitive Polyline(int coordinateSystemCode,
			params PointD[] points)
		{
			PointF[] pointsF = _ToPointFArray(points);

			Primitive result = new Primitive(GeometryType.Polyline, coordinateSystemCode);
			result.AddPart(new Part(pointsF));
			return result;
		}

		/// <summary>
		/// Create the polyline primitive.
		/// </summary>
		/// <param name="points">Points of the polyline.</param>
		/// <returns>Polyline primitive composed of the specified points.</returns>
		public static Primitive Polyline(int coordinateSystemCode, IEnumerable<PointD> points)
		{
			PointF[] pointsF = _ToPointFArray(points);

			Primitive result = new Primitive(GeometryType.Polyline, coordinateSystemCode);
			result.AddPart(new Part(pointsF));
			return result;
		}

		/// <summary>
		/// Create the polygon primitive.
		/// </summary>
		/// <param name="points">Points of the polygon.</param>
		/// <returns>Polygon primitive composed of the specified points.</returns>
		public static Primitive Polygon(int coordinateSystemCode, params PointF[] points)
		{
			PointF[] tempPoints = (PointF[])points.Clone();

			Primitive result = new Primitive(GeometryType.Polygon, coordinateSystemCode);
			result.AddPart(new Part(tempPoints));
			return result;
		}

		/// <summary>
		/// Create the polygon primitive.
		/// </summary>
		/// <param name="points">Points of the polygon.</param>
		/// <returns>Polygon primitive composed of the specified points.</returns>
		public static Primitive Polygon(int coordinateSystemCode, params Point[] points)
		{
			PointF[] pointsF = _ToPointFArray(points);

			Primitive result = new Primitive(GeometryType.Polygon, coordinateSystemCode);
			result.AddPart(new Part(pointsF));

			return result;
		}

		/// <summary>
		/// Create the polygon primitive.
		/// </summary>
		/// <param name="points">Points of the polygon.</param>
		/// <returns>Polygon primitive composed of the specified points.</returns>
		public static Primitive Polygon(int coordinateSystemCode, params PointD[] points)
		{
			PointF[] pointsF = _ToPointFArray(points);

			Primitive result = new Primitive(GeometryType.Polygon, coordinateSystemCode);
			result.AddPart(new Part(pointsF));

			return result;
		}

		/// <summary>
		/// Create the polygon primitive.
		/// </summary>
		/// <param name="points">Points of the polygon.</param>
		/// <returns>Polygon primitive composed of the specified points.</returns>
		public static Primitive Polygon(int coordinateSystemCode, IEnumerable<PointD> points)
		{
			PointF[] pointsF = _ToPointFArray(points);

			Primitive result = new Primitive(GeometryType.Polygon, coordinateSystemCode);
			result.AddPart(new Part(pointsF));
			return result;
		}

		/// <summary>
		/// Create the polygon primitive.
		/// </summary>
		/// <param name="rings">Rings of the polygon, all rings except the first one are holes.</param>
		/// <returns>Polygon primitive composed of the specified rings.</returns>
		public static Primitive Polygon(int coordinateSystemCode, params PointF[][] rings)
		{
			return Polygon(coordinateSystemCode, (IEnumerable<PointF[]>)rings);
		}

		/// <summary>
		/// Create the polygon primitive.
		/// </summary>
		/// <param name="rings">Rings of the polygon, all rings except the first one are holes.</param>
		/// <returns>Polygon primitive composed of the specified rings.</returns>
		public static Primitive Polygon(int coordinateSystemCode, IEnumerable<PointF[]> rings)
		{
			Primitive result = new Primitive(GeometryType.Polygon, coordinateSystemCode);
			foreach (PointF[] ring in rings)
				result.AddPart(ring);
			return result;
		}

		/// <summary>
		/// Create the circle primitive.
		/// </summary>
		/// <param name="center">Circle center.</param>
		/// <param name="radius">Circle radius.</param>
		/// <param name="accuracy">Accuracy of the circle geometry generation.</param>
		/// <param name="geometryType">Geometry type of the primitive to be created.
		/// Must be either GeometryType.Polygon or GeometryType.Polyline. Other values
		/// generate ArgumentException.
		/// </param>
		/// <returns>Circle primitive with given center, radius, and accuracy.</returns>
		public static Primitive Circle(int coordinateSystemCode, PointF center, float radius,
			float accuracy, GeometryType geometryType = GeometryType.Polygon)
		{
			// The same validation and point generation as the overload without a coordinate system
			// code; only the code stamped on the result differs.
			if (accuracy < MinCircleAccuracy || accuracy > MaxCircleAccuracy)
				throw new ArgumentOutOfRangeException("accuracy");
			if (radius <= 0.0)
				throw new ArgumentOutOfRangeException("radius");

			int n = _CalcCircleN(accuracy);
			double sweepAngle = 2 * Math.PI / n;
			PointF[] points = null;
			if (geometryType == GeometryType.Polygon)
			{
				points = new PointF[n];
				for (int i = 0; i < n; i++)
				{
					double angle = i * sweepAngle;
					points[i] = new PointF(
						(float)(center.X + Math.Cos(angle) * radius),
						(float)(center.Y + Math.Sin(angle) * radius)
					);
				}
			}
			else if (geometryType == GeometryType.Polyline)
			{
				points = new PointF[n + 1];
				for (int i = 0; i < n; i++)
				{
					double angle = i * sweepAngle;
					points[i] = new PointF(
						(float)(center.X + Math.Cos(angle) * radius),
						(float)(center.Y + Math.Sin(angle) * radius)
					);
				}
				points[n] = points[0];
			}
			else
				throw new ArgumentException(
					"Тип геометрии примитива должен быть GeometryType.Polygon или GeometryType.Polyline.",
					"geometryType");

			Primitive result = new Primitive(geometryType, coordinateSystemCode);
			result.AddPart(new Part(points));
			return result;
		}

		/// <summary>
		/// Create the circle primitive. Circle approximation is generated
		/// with the default accuracy.
		/// </summary>
		/// <param name="center">Circle center.</param>
		/// <param name="radius">Circle radius.</param>
		/// <param name="geometryType">Geometry type of the primitive to be created.
		/// Must be either GeometryType.Polygon or GeometryType.Polyline. Other values
		/// generate ArgumentException.
		/// </param>
		/// <returns>Circle primitive with given center, radius, and accuracy.</returns>
		public static Primitive Circle(int coordinateSystemCode, PointF center, float radius,
			GeometryType geometryType = GeometryType.Polygon)
		{
			return Circle(coordinateSystemCode, center, radius, DefaultCircleAccuracy, geometryType);
		}

		/// <summary>
		/// Create the circle primitive.
		/// </summary>
		/// <param name="centerX">Circle center X-ordinate.</param>
		/// <param name="centerY">Circle center Y-ordinate.</param>
		/// <param name="radius">Circle radius.</param>
		/// <param name="accuracy">Accuracy of the circle geometry generation.</param>
		/// <param name="geometryType">Geometry type of the primitive to be created.
		/// Must be either GeometryType.Polygon or GeometryType.Polyline. Other values
		/// generate ArgumentException.
		/// </param>
		/// <returns>Circle primitive with given center, radius, and accuracy.</returns>
		public static Primitive Circle(int coordinateSystemCode, float centerX, float centerY,
			float radius, float accuracy, GeometryType geometryType = GeometryType.Polygon)
		{
			return Circle(coordinateSystemCode, new PointF(centerX, centerY), radius, accuracy, geometryType);
		}

		/// <summary>
		/// Create the circle primitive. Circle approximation is generated
		/// with the default accuracy.
		/// </summary>
		/// <param name="centerX">Circle center X-ordinate.</param>
		/// <param name="centerY">Circle center Y-ordinate.</param>
		/// <param name="radius">Circle radius.</param>
		/// <param name="geometryType">Geometry type of the primitive to be created.
		/// Must be either GeometryType.Polygon or GeometryType.Polyline. Other values
		/// generate ArgumentException.
		/// </param>
		/// <returns>Circle primitive with given center, radius, and accuracy.</returns>
		public static Primitive Circle(int coordinateSystemCode, float centerX, float centerY,
			float radius, GeometryType geometryType = GeometryType.Polygon)
		{
			return Circle(coordinateSystemCode, new PointF(centerX, centerY), radius, geometryType);
		}

		/// <summary>
		/// Create the rectangle primitive.
		/// </summary>
		/// <param name="extent">Boundary extent of the rectangle primitive.</param>
		/// <param name="geometryType">Geometry type of the primitive to be created.
		/// Must be either GeometryType.Polygon or GeometryType.Polyline. Other values
		/// generate ArgumentException.
		/// </param>
		/// <returns>Rectangle primitive.</returns>
		public static Primitive Rectangle(int coordinateSystemCode, ExtentF extent,
			GeometryType geometryType = GeometryType.Polygon)
		{
			// Coordinate system code 0 is treated as unspecified, so it is compatible with any
			// other. A conflict is raised only when both codes are nonzero and they differ.
			if (coordinateSystemCode != extent.CoordinateSystemCode &&
				coordinateSystemCode != 0 &&
				extent.CoordinateSystemCode != 0)
				throw new IncompatibleCoordinateSystemsException();

			// Unlike the ExtentD overload, this one does not return an empty primitive for an
			// empty extent; it builds the corners from the extent's raw bounds.
			PointF[] points = null;
			if (geometryType == GeometryType.Polygon)
			{
				points = new PointF[4];
				points[0] = new PointF(extent.XMin, extent.YMin);
				points[1] = new PointF(extent.XMax, extent.YMin);
				points[2] = new PointF(extent.XMax, extent.YMax);
				points[3] = new PointF(extent.XMin, extent.YMax);
			}
			else if (geometryType == GeometryType.Polyline)
			{
				points = new PointF[5];
				points[0] = new PointF(extent.XMin, extent.YMin);
				points[1] = new PointF(extent.XMax, extent.YMin);
				points[2] = new PointF(extent.XMax, extent.YMax);
				points[3] = new PointF(extent.XMin, extent.YMax);
				points[4] = points[0];
			}
			else
				throw new ArgumentException(
					"Тип геометрии примитива должен быть GeometryType.Polygon или GeometryType.Polyline.",
					"geometryType");

			Primitive result = new Primitive(geometryType, coordinateSystemCode);
			result.AddPart(new Part(points));
			return result;
		}

		/// <summary>
		/// Create the rectangle primitive.
		/// </summary>
		/// <param name="rectangle">Boundary rectangle of the rectangle primitive.</param>
		/// <param name="geometryType">Geometry type of the primitive to be created.
		/// Must be either GeometryType.Polygon or GeometryType.Polyline. Other values
		/// generate ArgumentException.
		/// </param>
		/// <returns>Rectangle primitive.</returns>
		public static Primitive Rectangle(int coordinateSystemCode, RectangleF rectangle,
			GeometryType geometryType = GeometryType.Polygon)
		{
			return Rectangle(coordinateSystemCode, (ExtentF)rectangle, geometryType);
		}

		/// <summary>
		/// Create the rectangle primitive.
		/// </summary>
		/// <param name="rectangle">Boundary rectangle of the rectangle primitive.</param>
		/// <param name="geometryType">Geometry type of the primitive to be created.
		/// Must be either GeometryType.Polygon or GeometryType.Polyline. Other values
		/// generate ArgumentException.
		/// </param>
		/// <returns>Rectangle primitive.</returns>
		public static Primitive Rectangle(int coordinateSystemCode, Rectangle rectangle,
			GeometryType geometryType = GeometryType.Polygon)
		{
			return Rectangle(coordinateSystemCode, (RectangleF)rectangle, geometryType);
		}

		/// <summary>
		/// Create the rectangle primitive.
		/// </summary>
		/// <param name="x">X-ordinate of top left corner of the rectangle.</param>
		/// <param name="y">Y-ordinate of top left corner of the rectangle.</param>
		/// <param name="width">Rectangle width.</param>
		/// <param name="height">Rectangle height.</param>
		/// <param name="geometryType">Geometry type of the primitive to be created.
		/// Must be either GeometryType.Polygon or GeometryType.Polyline. Other values
		/// generate ArgumentException.
		/// </param>
		/// <returns>Rectangle primitive.</returns>
		public static Primitive Rectangle(int coordinateSystemCode, float x, float y,
			float width, float height, GeometryType geometryType = GeometryType.Polygon)
		{
			return Rectangle(coordinateSystemCode, new RectangleF(x, y, width, height), geometryType);
		}

		/// <summary>
		/// Create the oval (ellipse) primitive. Normal to its major axis is not necessarily,
		/// passes through geometric center of the oval.
		/// </summary>
		/// <param name="center">Geometric center of the oval.</param>
		/// <param name="angle">Angle between X-axis of the coordinates and direction to the front of the ellipse,
		/// measured in radians. Absolute direction (forward value means geographical north and
		/// right value means geographical east) corresponds to the zero value of the angle.
		/// </param>
		/// <param name="radFwd">The size of the oval in front direction.</param>
		/// <param name="radBwd">The size of the oval in back direction.</param>
		/// <param name="radLeft">The size of the oval in left direction.</param>
		/// <param name="radRight">The size of the oval in right direction.</param>
		/// <param name="accuracy">Accuracy of the oval geometry generation.</param>
		/// <param name="geometryType">Geometry type of the primitive to be created.
		/// Must be either GeometryType.Polygon or GeometryType.Polyline. Other values
		/// generate ArgumentException.
		/// </param>
		/// <returns>Oval primitive with given center, angle, sizes and accuracy.</returns>
		public static Primitive Oval(int coordinateSystemCode, PointF center, float angle,
			float radFwd, float radBwd,	float radLeft, float radRight, float accuracy,
			GeometryType geometryType = GeometryType.Polyline)
		{
			// The same generation as the Oval overload without a code, except that the result
			// carries coordinateSystemCode.
			if (accuracy < MinCircleAccuracy || accuracy > MaxCircleAccuracy)
				throw new ArgumentOutOfRangeException("accuracy");
			if (radFwd <= 0)
				throw new ArgumentOutOfRangeException("radFwd", "Параметр radFwd должен быть положительным");
			if (radBwd <= 0)
				throw new ArgumentOutOfRangeException("radBwd", "Параметр radBwd должен быть положительным");
			if (radLeft <= 0)
				throw new ArgumentOutOfRangeException("radLeft", "Параметр radLeft должен быть положительным");
			if (radRight <= 0)
				throw new ArgumentOutOfRangeException("radRight", "Параметр radRight должен быть положительным");

			List<PointF> points = new List<PointF>();

			float cosAngle = (float)Math.Cos(angle);
			float sinAngle = (float)Math.Sin(angle);

			// Step is adjusted by formula sqrt(accuracy/E), where E is approximation error,
			// which must be less or equal to accuracy. MAX_OVAL_ANGLE_STEP
			// is the step, which guarantee error less or equal to accuracy in
			// the oval with boundary parameters equal to 1.
			float ovalAccuracy = accuracy * 0.5f * Math.Min(radFwd + radBwd, radLeft + radRight);

			// first quarter
			_GenerateOval(points, center.X, center.Y,
				cosAngle, sinAngle, -sinAngle, cosAngle,
				0, (float)Math.PI / 2,
				radFwd, radRight, ovalAccuracy);

			// second quarter
			_GenerateOval(points, center.X, center.Y,
				cosAngle, sinAngle, -sinAngle, cosAngle,
				(float)Math.PI / 2, (float)Math.PI,
				radBwd, radRight, ovalAccuracy);

			// third quarter
			_GenerateOval(points, center.X, center.Y,
				cosAngle, sinAngle, -sinAngle, cosAngle,
				(float)Math.PI, (float)Math.PI + (float)Math.PI / 2,
				radBwd, radLeft, ovalAccuracy);

			// fourth quarter
			_GenerateOval(points, center.X, center.Y,
				cosAngle, sinAngle, -sinAngle, cosAngle,
				(float)Math.PI + (float)Math.PI / 2, 2 * (float)Math.PI,
				radFwd, radLeft, ovalAccuracy);

			if (geometryType == GeometryType.Polyline)
				points.Add(points[0]);
			else if (geometryType != GeometryType.Polygon)
				throw new ArgumentException("Задан недопустимый тип геометрии примитива", "geometryType");

			Primitive result = new Primitive(geometryType, coordinateSystemCode);
			result.AddPart(new Part(points.ToArray()));
			return result;
		}

		/// <summary>
		/// Create the oval (ellipse) primitive. Normal to its major axis is not necessarily,
		/// passes through geometric center of the oval.
		/// </summary>
		/// <param name="center">Geometric center of the oval.</param>
		/// <param name="angle">Angle between X-axis of the coordinates and direction to the front of the ellipse,
		/// measured in radians. Absolute direction (forward value means geographical north and
		/// right value means geographical east) corresponds to the zero value of the angle.
		/// </param>
		/// <param name="radFwd">The size of the oval in front direction.</param>
		/// <param name="radBwd">The size of the oval in back direction.</param>
		/// <param name="radLeft">The size of the oval in left direction.</param>
		/// <param name="radRight">The size of the oval in right direction.</param>
		/// <param name="geometryType">Geometry type of the primitive to be created.
		/// Must be either GeometryType.Polygon or GeometryType.Polyline. Other values
		/// generate ArgumentException.
		/// </param>
		/// <returns>Oval primitive with given center angle and sizes.</returns>
		public static Primitive Oval(int coordinateSystemCode, PointF center, float angle,
			float radFwd, float radBwd, float radLeft, float radRight,
			GeometryType geometryType = GeometryType.Polyline)
		{
			return Oval(coordinateSystemCode, center, angle, radFwd, radBwd, radLeft,
				radRight, DefaultCircleAccuracy, geometryType);
		}

		/// <summary>
		/// Create the multipolygon primitive.
		/// </summary>
		/// <param name="rings">Enumerator for individual polygons of the multipolygon primitive.
		/// Each polygon is represented as array of its outline and hole points.</param>
		/// <returns>Multipolygon primitive composed of given polygons.</returns>
		public static Primitive MultiPolygon(int coordinateSystemCode, IEnumerable<PointF[]> rings)
		{
			Primitive result = new Primitive(GeometryType.Polygon, coordinateSystemCode);
			foreach (PointF[] ring in rings)
				result.AddPart(ring);
			return result;
		}

		/// <summary>
		/// Create the multipolygon primitive.
		/// </summary>
		/// <param name="rings">Polygons of the multipolygon.</param>
		/// <returns>Multipolygon primitive composed of given polygons.</returns>
		public static Primitive MultiPolygon(int coordinateSystemCode, params PointF[][] rings)
		{
			return MultiPolygon(coordinateSystemCode, (IEnumerable<PointF[]>)rings);
		}

		/// <summary>
		/// Create the multipolygon primitive.
		/// </summary>
		/// <param name="rings">Enumerator for individual polygons of the multipolygon primitive.
		/// Each polygon is represented as array of its outline and hole points.</param>
		/// <returns>Multipolygon primitive composed of given polygons.</returns>
		public static Primitive MultiPolygon(int coordinateSystemCode, IEnumerable<PointD[]> rings)
		{
			Primitive result = new Primitive(GeometryType.Polygon, coordinateSystemCode);
			foreach (PointD[] ring in rings)
				result.AddPart(ring);
			return result;
		}

		/// <summary>
		/// Create the multipolygon primitive.
		/// </summary>
		/// <param name="rings">Polygons of the multipolygon.</param>
		/// <returns>Multipolygon primitive composed of given polygons.</returns>
		public static Primitive MultiPolygon(int coordinateSystemCode, params PointD[][] rings)
		{
			return MultiPolygon(coordinateSystemCode, (IEnumerable<PointD[]>)rings);
		}

		/// <summary>
		/// Create the multipolyline primitive.
		/// </summary>
		/// <param name="lineStrings">Enumerator for individual polylines of the multiline primitive.
		/// Each polyline is represented as array of its points.</param>
		/// <returns>Multipolyline primitive composed of given polylines.</returns>
		public static Primitive MultiLineString(int coordinateSystemCode,
			IEnumerable<PointD[]> lineStrings)
		{
			Primitive result = new Primitive(GeometryType.Polyline, coordinateSystemCode);
			foreach (PointD[] lineString in lineStrings)
				result.AddPart(lineString);
			return result;
		}

		/// <summary>
		/// Create the multipolyline primitive.
		/// </summary>
		/// <param name="lineStrings">Polylines of the multipolyline.</param>
		/// <returns>Multipolyline primitive composed of given polylines.</returns>
		public static Primitive MultiLineString(int coordinateSystemCode,
			params PointD[][] lineStrings)
		{
			return MultiLineString(coordinateSystemCode, (IEnumerable<PointD[]>)lineStrings);
		}

		/// <summary>
		/// Create the multipolyline primitive.
		/// </summary>
		/// <param name="lineStrings">Enumerator for individual polylines of the multiline primitive.
		/// Each polyline is represented as array of its points.</param>
		/// <returns>Multipolyline primitive composed of given polylines.</returns>
		public static Primitive MultiLineString(int coordinateSystemCode,
			IEnumerable<PointF[]> lineStrings)
		{
			Primitive result = new Primitive(GeometryType.Polyline, coordinateSystemCode);
			foreach (PointF[] lineString in lineStrings)
				result.AddPart(lineString);
			return result;
		}

		/// <summary>
		/// Create the multipolyline primitive.
		/// </summary>
		/// <param name="lineStrings">Polylines of the multipolyline.</param>
		/// <returns>Multipolyline primitive composed of given polylines.</returns>
		public static Primitive MultiLineString(int coordinateSystemCode,
			params PointF[][] lineStrings)
		{
			return MultiLineString(coordinateSystemCode, (IEnumerable<PointF[]>)lineStrings);
		}

		/// <summary>
		/// Create the ring primitive.
		/// </summary>
		/// <param name="center">Ring center.</param>
		/// <param name="bigRadius">Ring external radius (radius of the bigger circle).</param>
		/// <param name="smallRadius">Ring internal radius (radius of the smaller circle).</param>
		/// <param name="accuracy">Accuracy of the geometry generation.</param>
		/// <returns>Ring primitive with specified center, external and internal radii
		/// and accuracy.</returns>
		public static Primitive Ring(int coordinateSystemCode, PointF center,
			float bigRadius, float smallRadius, float accuracy = DefaultCircleAccuracy)
		{
			if (smallRadius < 0)
				throw new ArgumentOutOfRangeException("smallRadius");
			if (bigRadius <= 0)
				throw new ArgumentOutOfRangeException("bigRadius");

			// A zero inner radius degenerates into a filled disk, so no hole is cut. The check
			// must come after the range checks, since a negative value would otherwise slip
			// through into the swap.
			if (smallRadius == 0)
				return Circle(coordinateSystemCode, center, bigRadius, accuracy);
			// Swapped radii are tolerated by recursing with the larger one first. After the swap
			// the new small radius is the old big one, and that was already checked to be
			// positive.
			if (smallRadius > bigRadius)
				return Ring(coordinateSystemCode, center, smallRadius, bigRadius, accuracy);

			// The inner circle gets a coarser relative accuracy in proportion to
			// bigRadius/smallRadius, which keeps its absolute error about equal to the outer
			// circle's. It is capped at MaxCircleAccuracy so that Circle does not reject it.
			// Example: radii 10 and 2 at 0.01 give 0.05; radii 100 and 1 would give 1.0, which is
			// clamped to 0.1.
			float smallAccuracy = accuracy * bigRadius / smallRadius;
			if (smallAccuracy > MaxCircleAccuracy)
				smallAccuracy = MaxCircleAccuracy;
			// With the inner circle lying fully inside the outer one, their symmetric difference
			// is the annulus: the outer disk with the inner disk as a hole.
			return PrimitiveOp.SymmetricDifference(
				Circle(coordinateSystemCode, center, smallRadius, smallAccuracy),
				Circle(coordinateSystemCode, center, bigRadius, accuracy));
		}

		/// <summary>
		/// Create the sector primitive.
		/// </summary>
		/// <param name="center">Sector center.</param>
		/// <param name="radius">Sector radius.</param>
		/// <param name="azimuth">Azimuth of the sector.</param>
		/// <param name="sweepAngle">Angle of view of the sector.</param>
		/// <param name="accuracy">Geometry generation accuracy.</param>
		/// <returns>Sector primitive with given center, radius, azimuth, angle of view and
		/// accuracy.</returns>
		public static Primitive Sector(int coordinateSystemCode, PointF center, float radius,
			float azimuth, float sweepAngle, float accuracy = DefaultCircleAccuracy)
		{
			if (radius <= 0)
				throw new ArgumentOutOfRangeException("radius");
			// The sweep is in degrees and must lie in (0, 360]. A full 360° turn is handed to
			// Circle, because otherwise both straight edges would coincide and the shape would
			// collapse onto itself.
			if (sweepAngle <= 0 || sweepAngle > 360.0)
				throw new ArgumentOutOfRangeException("sweepAngle");

			if (sweepAngle == 360.0)
				return Circle(coordinateSystemCode, center, radius, accuracy);

			// The part starts at the center, so the sector outline runs from the center out along
			// the start edge, around the arc, and back along the stop edge.
			Primitive result = new Primitive(GeometryType.Polygon, coordinateSystemCode);
			Part part = new Part();
			part.AddPoint(center);
			// Degrees to radians. The sector is centered on the azimuth, so each edge lies half
			// the sweep away from it.
			double swAngleR = sweepAngle * Math.PI / 180.0;
			double angleStart = _AzimuthToAngle(azimuth) - 0.5 * swAngleR;
			double angleStop = _AzimuthToAngle(azimuth) + 0.5 * swAngleR;
			// The vertex count scales with the sweep, so a narrow sector gets fewer arc points at
			// the same accuracy. Example: a 90° sweep at accuracy 0.01 gives ceil(1.5708 / 0.1414)
			// = 12.
			int n = _CalcCircleN(accuracy, swAngleR);
			double coordSweepAngle = swAngleR / n;
			// Number of pieces each straight radius is split into, so that no radial segment is
			// longer than MaxSegmentLength. Example: radius 25000 with the default 10000 gives nR
			// = 3 and dR ≈ 8333.3, which adds intermediate points at 8333.3 and 16666.7.
			int nR = (int)Math.Ceiling(radius / MaxSegmentLength);
			double dR = radius / nR;
			// Outward along the start edge: this starts at 1 and stops before nR, because the
			// center is already added and the arc loop itself adds the point at the full radius.
			for (int i = 1; i < nR; i++)
			{
				double r = i * dR;
				part.AddPoint(
					(float)(center.X + Math.Cos(angleStart) * r),
					(float)(center.Y + Math.Sin(angleStart) * r)
				);
			}
			// Arc points from angleStart forward in n steps. The point at angleStop is not
			// produced here; the return loop adds it first, at i = nR, where r equals the radius.
			for (int i = 0; i < n; i++)
			{
				double angle = angleStart + i * coordSweepAngle;
				part.AddPoint(
					(float)(center.X + Math.Cos(angle) * radius),
					(float)(center.Y + Math.Sin(angle) * radius)
				);
			}
			// Back toward the center along the stop edge, from the full radius down to dR. The
			// center is not repeated because the part began with it, so the ring stays open-ended
			// just as the Circle polygon form does.
			for (int i = nR; i >= 1; i--)
			{
				double r = i * dR;
				part.AddPoint(
					(float)(center.X + Math.Cos(angleStop) * r),
					(float)(center.Y + Math.Sin(angleStop) * r)
				);
			}

			result.AddPart(part);
			return result;
		}
		#endregion Methods
	}
}
