/*
 * Strips small parts from polygon and polyline primitives in place. Polyline parts are measured by
 * their open length. Polygon parts are measured by a thickness taken from the part's signed area
 * and closed perimeter, so only parts with positive signed area can be removed. Both loops can be
 * told to keep the last remaining part.
 */
using System;
using System.Drawing;
using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap.Implementation
{
	internal static class ComponentOperations
	{
		public static void RemoveSmallComponentsFromPolygon(Primitive polygon, double thiscknessThreshold, bool isAllowRemoveLastPart)
		{
			if (polygon.GeometryType != GeometryType.Polygon)
			{
				throw new ArgumentException("polygon");
			}
			int i = 0;
			// After RemovePart the next part shifts into index i, so i advances only when nothing
			// was removed.
			while (i < polygon.Count)
			{
				if (!isAllowRemoveLastPart && polygon.Count == 1)
				{
					break;
				}
				double thickness = _GetPolygonComponentThickness(polygon[i]);
				if (thickness > 0 && thickness <= thiscknessThreshold)
				{
					polygon.RemovePart(i);
					continue;
				}
				i++;
			}
		}

		public static void RemoveSmallPartsFromPolyline(Primitive polyline, double lengthThreshold, bool isAllowRemoveLastPart)
		{
			if (polyline.GeometryType != GeometryType.Polyline)
			{
				throw new ArgumentException("polyline");
			}
			int i = 0;
			while (i < polyline.Count)
			{
				if (!isAllowRemoveLastPart && polyline.Count == 1)
				{
					break;
				}
				double length = _GetPartPerimeter(polyline[i], isClosed: false);
				if (length <= lengthThreshold)
				{
					polyline.RemovePart(i);
					continue;
				}
				i++;
			}
		}

		/// <summary>
		/// Возвращает периметр части.
		/// </summary>
		/// <param name="part">Часть.</param>
		/// <param name="isClosed">
		/// Если true, то последняя точка будет соединена с первой.
		/// Если false, то периметр расчитывается по ломаной линии без замыкания.
		/// </param>
		/// <returns>Периметр.</returns>
		static double _GetPartPerimeter(Part part, bool isClosed)
		{
			double perimeter = 0;
			PointF previousPoint = part[0];
			for (int i = 1; i < part.Count; i++)
			{
				var previous = previousPoint;
				previousPoint = part[i];
				double dx = previousPoint.X - previous.X;
				double dy = previousPoint.Y - previous.Y;
				perimeter += Math.Sqrt(dx * dx + dy * dy);
			}

			if (isClosed)
			{
				var previous = previousPoint;
				previousPoint = part[0];
				double dx = previousPoint.X - previous.X;
				double dy = previousPoint.Y - previous.Y;
				perimeter += Math.Sqrt(dx * dx + dy * dy);
			}

			return perimeter;
		}

		/// <summary>
		/// Solves pi*x^2 - P*x + A = 0 for the smaller root x and returns 2x, signed like the area.
		/// For a circle of radius r the double root is x = r, so the thickness equals the diameter.
		/// A 10x10 square (A=100, P=40) gives x about 3.42 and a thickness of about 6.83.
		/// </summary>
		static double _GetPolygonComponentThickness(Part polygonPart)
		{
			const double pi = Math.PI;
			double area = _GetPartArea(polygonPart);
			int sign;
			if (area > 0)
			{
				sign = +1;
			}
			else
			{
				area = -area;
				sign = -1;
			}
			double perimeter = _GetPartPerimeter(polygonPart, true);
			double x0;
			double x1;
			// When the discriminant is negative, the radius of a circle with the same area is used
			// instead.
			if (!_TrySolveQuadric(pi, -perimeter, area, out x0, out x1))
			{
				x0 = Math.Sqrt(area / pi);
			}
			return sign * x0 * 2;
		}

		/// <summary>
		/// Возвращает площадь закрытой области, ограниченной частью полигона.
		/// </summary>
		/// <param name="part">Часть полигона.</param>
		/// <returns>Площадь со знаком, зависящим от направления обхода.</returns>
		static double _GetPartArea(Part part)
		{
			double sum = 0;

			PointF[] points = part.Points;
			var pnw = points[0];
			var pw = points[1];

			// Sums cross products over a fan anchored at the first point, so the sign follows the
			// winding direction.
			for (int i = 2; i < points.Length; i++)
			{
				var pt = points[i];
				var v = (pt.X - pnw.X)*(pt.Y - pw.Y) - (pt.Y - pnw.Y)*(pt.X - pw.X);
				sum += v;

				pw = pt;
			}

			return sum*0.5;
		}

		static bool _TrySolveQuadric(double a, double b, double c, out double x1, out double x2)
		{
			if (a == 0f)
			{
				throw new ArgumentException();
			}
			double d = b * b - 4 * a * c;
			if (d < 0)
			{
				x1 = x2 = Double.NaN;
				return false;
			}
			var q = Math.Sqrt(d);
			double a2 = 1d / a;
			// Because a > 0, x1 is the smaller root, which is the one the thickness code uses.
			x1 = (-b - q) * 0.5 * a2;
			x2 = (-b + q) * 0.5 * a2;
			return true;
		}
	}
}
